using System.Windows;

using Jaldenex.WPF.Controls;

/// <summary>
/// Interaction logic for BrowserFue.xaml
/// </summary>
public partial class BrowserFueControl : ViewModelControl
{
    /// <summary>
    /// Holds only the onboarding markup; there is no logic of its own.
    /// </summary>
    public BrowserFueControl()
    {
        InitializeComponent();
    }
}
