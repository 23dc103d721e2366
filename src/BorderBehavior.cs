/*
 * Declares an attached boolean that any element can carry, false by default. Styles or templates
 * that read it decide what it does.
 */
using System.Windows;

public class BorderBehavior
{
    public static readonly DependencyProperty AlwaysShowBorderProperty = DependencyProperty.RegisterAttached(
        "AlwaysShowBorder",
        typeof (bool),
        typeof (BorderBehavior),
        new FrameworkPropertyMetadata(false));

    public static bool GetAlwaysShowBorder(DependencyObject d)
    {
        return (bool)d.GetValue(AlwaysShowBorderProperty);
    }

    public static void SetAlwaysShowBorder(DependencyObject d, bool v)
    {
        d.SetValue(AlwaysShowBorderProperty, v);
    }
}
