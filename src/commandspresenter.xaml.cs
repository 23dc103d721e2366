using Jaldenex.WPF.Controls;

/// <summary>
/// Логика взаимодействия для CommandsPresenter.xaml
/// </summary>
public partial class CommandsPresenter : ViewModelControl
{
    /// <summary>
    /// Has no code-behind logic of its own; all behaviour comes from the base class and XAML.
    /// </summary>
    public CommandsPresenter()
    {
        InitializeComponent();
    }
}
