/*
 * Copies each password box's typed text into the PasswordHolder in its Tag, and lets the view
 * model write a password back into the first box.
 */
using System.Windows;
using System.Windows.Controls;
using Jaldenex.WPF.Controls;

public partial class AuthorizationPage : ViewModelGrid
{
	internal AuthorizationViewModel ViewModel => (AuthorizationViewModel) DataContext;

	public AuthorizationPage()
	{
		InitializeComponent();
	}

	private void OnPasswordChanged(object sender, RoutedEventArgs e)
	{
		var passwordBox = (PasswordBox) sender;
		var password    = (PasswordHolder) passwordBox.Tag;
		password.Text = passwordBox.Password;
	}

	public void RegisterPasswordSetter()
	{
		// DataContext must already be an AuthorizationViewModel, or this call throws.
		ViewModel.SetPasswordSetter(SetFirstPassword);
	}

	private void SetFirstPassword(string password)
	{
		FirstPasswordBox.Password = password;
	}
}
