using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

/// <summary>
/// Interaction logic for InstallDialog.xaml
/// </summary>
public partial  class  ConfirmDialog   :  ShadowWindow 
{
	public  ConfirmDialog   (  )
	:  base    (  )
	{
		InitializeComponent (  );
	}
	/// <summary>
	/// Called when this dialog view is closed via its button.
	/// </summary>
	void   CloseViewClicked   (  Object  sender    ,  RoutedEventArgs  e  )
	{
		this.DialogResult   =   true ;
	}
	protected   override   void   OnPreviewKeyDown   (  KeyEventArgs  e  )
	{
		if(  e.Key   ==   Key.Enter   ||  e.Key   ==   Key.Return  )
			this.DialogResult   =   true ;
		if(  e.Key   ==   Key.Escape  )
			this.DialogResult   =   false ;
		
		base .OnPreviewKeyDown (  e  );
	}
}
