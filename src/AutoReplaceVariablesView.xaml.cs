/*
 * A Grid whose content is built entirely from its XAML markup by InitializeComponent.
 */
using System.Windows.Controls;

public partial class AutoReplaceVariablesView : Grid
{
	public AutoReplaceVariablesView()
	{
		InitializeComponent();
	}
}
