using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Mikolaitis.WPF.Controls;
using Mikolaitis.WPF.Converter;
using Mikolaitis.WPF;

public partial class UserProfileControl : ViewModelControl
{
    public UserProfileControl()
    {
        // Creates ProfileItems from the XAML, so nothing may reach it before this call.
        InitializeComponent();
    }
}
