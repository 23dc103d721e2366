/*
 * Selects the text box contents when the mouse enters the panel. Half a second after the mouse
 * leaves, it hides the panel through the main workspace flag, unless the mouse has come back.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Jaldenex.WPF.Controls;

/// <summary>
/// Interaction logic for DonationPanel.xaml
/// </summary>
public partial class DonationPanel
{
    public DonationPanel()
    {
        InitializeComponent();
    }

    protected async override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        await Task.Delay(500);
        if (!IsMouseOver) MainWorkspace.Instance.IsDonationPanelVisible = false;
    }

    void OnMouseEnter(object sender, MouseEventArgs e)
    {
        focusTextBox.Focus();
        focusTextBox.SelectAll();
    }

    void OnPassDonationClick(object sender, MouseEventArgs e)
    {
        focusTextBox.SelectionLength = 0;
    }
}
