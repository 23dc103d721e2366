using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

/// <summary>
/// Interaction logic for UsersOnlineView.xaml
/// </summary>
public partial  class  UsersOnlineView   :  AutoScrollViewer 
{
	public  UsersOnlineView   (  )
	:  base    (  )
	{
		InitializeComponent (  );
	}
}
