using System.Windows.Controls;

public partial class NotificationPanel : Grid
{
    /// <summary>
    /// Has no code-behind logic; the panel is defined entirely in XAML.
    /// </summary>
    public NotificationPanel()
    {
        InitializeComponent();
    }
}
