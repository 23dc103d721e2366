/*
 * Holds an AppLoadState and raises ValueChanged with the new value only when an assignment
 * actually changes it. Only subclasses can assign it.
 */
using System;

public class ValueNotifier
{
    public event EventHandler<AppLoadState> ValueChanged;

    private AppLoadState currentValue;

    public AppLoadState Value
    {
        get
        {
            return currentValue;
        }
        protected set
        {
            if (currentValue == value)
            {
                return;
            }

            currentValue = value;
            this.ValueChanged?.Invoke(this, currentValue);
        }
    }
}
