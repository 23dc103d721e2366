/*
 * Grid-based control whose constructor just loads its XAML-declared layout.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

public partial class SettingsLoadFailControl : Grid {
    public SettingsLoadFailControl() {
        InitializeComponent();
    }
}
