/*
 * Code-behind for a settings grid; Enter in a combo box moves focus to the grid itself.
 */
using Jaldenex.WPF.Controls;
using System.Windows.Input;

public partial class SettingsControl : ViewModelGrid
{
    public SettingsControl()
    {
        InitializeComponent();
    }

    void OnComboBoxKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter || e.Key == Key.Return)
        {
            Focus();
        }
    }
}
