using System.Windows;
using System.Windows.Controls;

public partial class NotificationPanel : Grid
{
    /// <summary>
    /// Shows the toasts of the WorkerPool (AppBootstrap.Messenger) with their buttons.
    /// </summary>
    public NotificationPanel()
    {
        InitializeComponent();
        DataContext = AppBootstrap.Messenger;
    }

    private void OnButtonClick(object sender, RoutedEventArgs e)
    {
        ((NotificationAction) ((FrameworkElement) sender).DataContext).Click();
        // A button closes its toast (the Tag holds the toast, the buttons list's DataContext).
        ((IntentRequest) ((FrameworkElement) sender).Tag).Dismiss();
    }
}
