/*
 * Code-behind for a view that only loads its XAML layout.
 */
using Jaldenex.WPF.Controls;

public partial class QaFueView : ViewModelControl
{
    public QaFueView()
    {
        InitializeComponent();
    }
}
