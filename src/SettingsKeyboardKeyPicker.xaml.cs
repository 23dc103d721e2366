using System.Windows;
using System.Windows.Controls;
using Jaldenex.WPF;

/// <summary>
/// Логика взаимодействия для SettingsKeyboardKeyPicker.xaml
/// </summary>
public partial class SettingsKeyboardKeyPicker
{
	/// <summary>
	/// The layout lives in the XAML; nothing is wired here.
	/// </summary>
	public SettingsKeyboardKeyPicker()
	{
		InitializeComponent();
	}
}
