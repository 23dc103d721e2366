/*
 * Defines a ViewModelControl subclass whose visual content is built by InitializeComponent when it
 * is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Jaldenex.WPF.Controls;
using Jaldenex.WPF;

public partial class UserProfileControl : ViewModelControl
{
    public UserProfileControl()
    {
        InitializeComponent();
    }
}
