using System.Windows;
using System.Windows.Media;

/// <summary>
/// The application's theme resources (brushes, icons, cursors, converters, styles). Load applies
/// the light or dark palette chosen in the settings; the start (App.LoadResources) calls it, and
/// MainWindow.ReloadContent before it rebuilds the workspace.
/// </summary>
public partial class ThemeDictionary : ResourceDictionary
{
    public ThemeDictionary()
    {
        InitializeComponent();
    }

    public void Load()
    {
        bool isDark = AppBootstrap.SettingsRoot.Main.IsDarkMode;
        this["br_Background"] = new SolidColorBrush(isDark ? Color.FromRgb(0x1E, 0x1E, 0x1E) : Colors.White);
        this["br_Foreground"] = new SolidColorBrush(isDark ? Color.FromRgb(0xEE, 0xEE, 0xEE) : Color.FromRgb(0x22, 0x22, 0x22));
    }
}
