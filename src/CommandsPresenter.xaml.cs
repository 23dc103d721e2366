using System.Windows;
using System.Windows.Input;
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

    // The pack rows hand drag and drop to their view model's handlers.
    void OnGripMouseDown(object sender, MouseButtonEventArgs e) => DragDropHandlers.MouseDownAction((FrameworkElement)sender, e);

    void OnGiveFeedback(object sender, GiveFeedbackEventArgs e) => DragDropHandlers.GiveFeedbackAction((FrameworkElement)sender, e);

    void OnPackDrop(object sender, DragEventArgs e)
    {
        var element = (FrameworkElement)sender;
        var pack = (PackViewModel)element.DataContext;
        pack.DragPack(element, e);
        pack.DropPack(element, e);
    }
}
