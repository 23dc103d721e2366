using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

public partial class CommandsView : Grid
{
	/// <summary>
	/// Loads the categories and their commands.
	/// </summary>
	public CommandsView()
	{
		InitializeComponent();
	}

	// Category and command rows hand drag and drop to their view model's handlers.
	void OnGripMouseDown(object sender, MouseButtonEventArgs e) => DragDropHandlers.MouseDownAction((FrameworkElement)sender, e);

	void OnGiveFeedback(object sender, GiveFeedbackEventArgs e) => DragDropHandlers.GiveFeedbackAction((FrameworkElement)sender, e);

	void OnCategoryDrop(object sender, DragEventArgs e)
	{
		var element = (FrameworkElement)sender;
		((PackCategoryViewModel)element.DataContext).DragCategory(element, e);
	}

	void OnCommandDrop(object sender, DragEventArgs e)
	{
		var element = (FrameworkElement)sender;
		((CommandViewModel)element.DataContext).DragCommand(element, e);
		// The category row around it would take the same drop again.
		e.Handled = true;
	}
}
