using System;
using System.ComponentModel;
using Ixrelio.Common.Enums;

/// <summary>
/// A toast raised through INotifier. It stays for DisplaySeconds; Duration is the time it has been
/// shown, advanced by its WorkerPool, and it expires once Duration reaches DisplaySeconds or it is
/// dismissed.
/// </summary>
internal class Notification : IntentRequest, INotifyPropertyChanged
{
    private string text;
    private NotificationType type;
    private double displaySeconds;
    private double duration;
    private bool isDismissed;

    public Notification(string text, NotificationType type, double displaySeconds, NotificationAction[] buttons)
    {
        this.text = text;
        this.type = type;
        this.displaySeconds = displaySeconds;
        Buttons = buttons ?? new NotificationAction[0];
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public string Text { get { return text; } set { text = value; OnPropertyChanged("Text"); } }

    public NotificationType Type { get { return type; } set { type = value; OnPropertyChanged("Type"); } }

    public double DisplaySeconds { get { return displaySeconds; } set { displaySeconds = value; OnPropertyChanged("DisplaySeconds"); } }

    public double Duration => duration;

    public bool IsExpired => isDismissed || duration >= displaySeconds;

    public NotificationAction[] Buttons { get; }

    public void Dismiss()
    {
        isDismissed = true;
        OnPropertyChanged("IsExpired");
    }

    /// <summary>Adds the time the notification has been on screen since the last call.</summary>
    public void Advance(double seconds)
    {
        duration += seconds;
    }

    private void OnPropertyChanged(string name)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}

/// <summary>A button on a notification: its caption and what a click on it does.</summary>
public abstract class NotificationAction
{
    protected NotificationAction(string text)
    {
        Text = text;
    }

    public string Text { get; }

    public abstract void Click();
}

/// <summary>A notification button that runs an action; a null action only closes the notification.</summary>
public class ActionNotificationButton : NotificationAction
{
    private readonly Action action;

    public ActionNotificationButton(string text, Action action) : base(text)
    {
        this.action = action;
    }

    public override void Click()
    {
        action?.Invoke();
    }
}
