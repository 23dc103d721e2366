using Jaldenex.WPF.Controls;
using System.Windows;

/// <summary>
/// Логика взаимодействия для MarketControl.xaml
/// </summary>
public partial class MarketControl : ViewModelScrollViewer
{
    /// <summary>
    /// Has no code-behind logic of its own; behaviour comes from the base class and XAML.
    /// </summary>
    public MarketControl()
    {
        InitializeComponent();
    }
}
