/*
 * Hosts the application's content in RootGrid. A splash view shows first; a workspace panel is
 * inserted beneath it, and then the splash is removed and the panel's idle animation starts. The
 * window also builds its taskbar entry, whose single thumb button runs the view model's pause
 * command and shows its background according to two voice settings. Settings are saved whenever
 * the window is deactivated, and ReloadContent rebuilds the workspace after reloading the theme
 * dictionary.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;

public partial class MainWindow : ShadowWindow
{
    // Properties
    public static ThumbButtonInfo PauseThumbButton { get; private set; }
    /// <summary>
    /// Static icons are replaced each time InitializeTaskbar runs, so the last window built sets
    /// them.
    /// </summary>
    public static DrawingImage PauseIconSmall { get; private set; }
    public static DrawingImage StopIcon { get; private set; }
    public static DrawingImage PauseIconLarge { get; private set; }

    private WorkspacePanel workspacePanel;

    /// <summary>
    /// Non-null only after the constructor assigns DataContext, which is why InitializeTaskbar runs
    /// after that line.
    /// </summary>
    private TaskbarProgressViewModel ViewModel => DataContext as TaskbarProgressViewModel;

    // Constructors
    public MainWindow()
    {
        InitializeComponent();
        DataContext = new TaskbarProgressViewModel();
        // Only the two Alt keys are marked handled; for any other key the handler sets Handled to
        // false.
        KeyDown += (s,e) => e.Handled = (e.Key == Key.LeftAlt || e.Key == Key.RightAlt);

        InitializeTaskbar();
    }

    protected override void OnDeactivated(EventArgs e)
    {
        // Device settings are saved on the UI thread, while global settings are saved on a
        // thread-pool task that deactivation does not wait for.
        AppBootstrap.SettingsRoot.SaveDeviceSettings();
        Task.Run(AppBootstrap.SettingsRoot.SaveGlobalSettings);
        base.OnDeactivated(e);
    }

    internal void ReloadContent()
    {
        RootGrid.Children.Clear();
        // The theme is reloaded before the new WorkspacePanel is created, so the panel is built
        // after the reload.
        Application.Current.Resources.MergedDictionaries.OfType<ThemeDictionary>().First().Load();
        // The replaced workspace's users-online view model (the Community tab's) lets go of the
        // messenger, so the market's button reaches the new one.
        ((UsersOnlineViewModel)MainWorkspace.Instance.Tabs[2].Page.DataContext).CleanUp();
        workspacePanel = new WorkspacePanel();
        // Inserting at index 0 draws the panel beneath later children, so a splash view stays on
        // top until RemoveSplash takes it out.
        RootGrid.Children.Insert(0, workspacePanel);
    }

    public void AddContentPanel()
    {
        workspacePanel = new WorkspacePanel();
        RootGrid.Children.Insert(0, workspacePanel);
    }

    public void RemoveSplash()
    {
        RootGrid.Children.Remove(SplashView);
        // Removing the name from the namescope stops FindName from returning the discarded splash
        // view.
        UnregisterName("SplashView");
        SplashView = null;
        // workspacePanel must already exist here, so AddContentPanel or ReloadContent has to run before
        // this method.
        workspacePanel.StartIdleAnimation();
    }

    public void InitializeTaskbar()
    {
        try
        {
            // The scale multiplies the geometry on both axes, so these icons are drawn at 2, 3 and
            // 30 times the geometry's size.
            PauseIconSmall = CreateIcon(@"svg_Pause", @"br_Background", 1, 2);
            PauseIconLarge = CreateIcon(@"svg_Pause", @"br_Background", 1, 3);
            StopIcon = CreateIcon(@"svg_Stop", @"br_Background", 1, 30);

            PauseThumbButton = new ThumbButtonInfo { Command = ViewModel.PauseCommand, Description = ResourceExtensions.GetResource("_Buttons_Pause"), ImageSource = PauseIconLarge };
            // The thumb button's IsBackgroundVisible follows both voice settings through
            // BoolNoneConverter.
            MultiBinding ColorBinding = new MultiBinding();
            ColorBinding.Bindings.Add(new Binding { Source = ViewModel.Settings, Path = new PropertyPath("IsVoiceDialingEnabled") });
            ColorBinding.Bindings.Add(new Binding { Source = ViewModel.Settings, Path = new PropertyPath("IsVoiceCommandsEnabled") });
            ColorBinding.Converter = ResourceExtensions.GetResource<IMultiValueConverter>("BoolNoneConverter");
            BindingOperations.SetBinding(PauseThumbButton, ThumbButtonInfo.IsBackgroundVisibleProperty, ColorBinding);

            // State and Value are copied once here as plain assignments, so later changes in the
            // view model do not reach the taskbar through this code.
            TaskbarItemInfo = new TaskbarItemInfo
            {
                ProgressState = ViewModel.State,
                ProgressValue = ViewModel.Value,
                ThumbnailClipMargin = new Thickness(4),
                ThumbButtonInfos = new ThumbButtonInfoCollection
                {
                    PauseThumbButton
                }
            };
        }
        catch { }
    }

    /// <summary>
    /// The scale applies to both axes through one ScaleTransform, and the opacity applies to the
    /// whole drawing group.
    /// </summary>
    public static DrawingImage CreateIcon(string geometry, string brush, double opacity = 1, double scale = 3)
    {
        DrawingGroup drawinggroup = new DrawingGroup
        {
            Transform = new ScaleTransform(scale, scale),
            Opacity = opacity
        };
        drawinggroup.Children.Add(new GeometryDrawing { Geometry = ResourceExtensions.GetResource<StreamGeometry>(geometry), Brush = ResourceExtensions.GetResource<SolidColorBrush>(brush) });
        return new DrawingImage { Drawing = drawinggroup };
    }
}
