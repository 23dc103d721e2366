using System.Windows.Controls;

public partial class CommandsView : Grid
{
	/// <summary>
	/// Only loads the empty XAML grid.
	/// </summary>
	public CommandsView()
	{
		InitializeComponent();
	}
}
