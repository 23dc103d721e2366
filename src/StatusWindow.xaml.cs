/*
 * Provides a single shared, always-on-top overlay window that shows the messenger's notifications
 * over the main window's monitor. Follow ties its existence to the UseStatusWindow setting.
 * Closing is cancelled unless AllowClose is set, and only CloseInstance and Apply change that
 * flag. The window is repositioned on load, when StatusWindowLocation changes, and one second
 * after the main window stops moving. Its bounds are the monitor rectangle minus a margin on the
 * edge where the work area is inset.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

public partial class StatusWindow : Window
{
    /// <summary>
    /// This is the screen edge where GetOrientation infers the work area is cut off.
    /// </summary>
    enum ScreenEdge
    {
        TOP,
        BOTTOM,
        LEFT,
        RIGHT
    }

    /// <summary>
    /// Holds the one shared window, or null when none is open.
    /// </summary>
    public static StatusWindow Instance;
    /// <summary>
    /// The Closing handler cancels every close while this is false.
    /// </summary>
    public static bool AllowClose;

    /// <summary>
    /// Stores the most recently started move delay; Location_Changed compares against it.
    /// </summary>
    Task WaitLocationEventTask;

    public static void EnsureInstance()
    {
        if (Instance != null) return;
        Instance = new StatusWindow();
    }

    /// <summary>
    /// Shows the overlay while the UseStatusWindow setting is on and closes it when it is turned
    /// off. Called once the main window exists, since the overlay follows that window's moves.
    /// </summary>
    internal static void Follow(MainData main)
    {
        main.PropertyChanged += (s, e) =>
        {
            // The setting can change off the UI thread (a command's variable, a typing mode).
            if (e.PropertyName == nameof(MainData.UseStatusWindow))
                AppEnvironment.RunOnUiThread(() => Apply(main.UseStatusWindow));
        };
        // Applies the current value at once, since the handler only sees later changes.
        Apply(main.UseStatusWindow);
    }

    static void Apply(bool useStatusWindow)
    {
        if (useStatusWindow)
        {
            // A window closed earlier through CloseInstance left closing allowed.
            AllowClose = false;
            EnsureInstance();
            Instance.Show();
        }
        else
        {
            CloseInstance();
        }
    }

    public StatusWindow()
    {
        InitializeComponent();
        // The overlay shows the messenger's toasts (a phrase and its progress) over the screen.
        DataContext = ((WorkerPool)AppBootstrap.Messenger).Notifications;

        this.Closing += (s, e) =>
        {
            if (!AllowClose)
                e.Cancel = true;
        };
        this.Loaded += StatusWindow_Loaded;
        // Only CloseInstance removes these two subscriptions.
        AppBootstrap.SettingsRoot.Device.Main.PropertyChanged += Main_PropertyChanged;
        AppEnvironment.MainWindow.LocationChanged += Location_Changed;
    }
    /// <summary>
    /// Debounces moves. Each move replaces the stored task with a new 1000 ms delay, and only the
    /// handler whose delay is still the latest repositions. Example: moves at 0 and 300 ms mean the
    /// first wakes at 1000 ms and sees a newer task, then the second repositions at 1300 ms.
    /// </summary>
    async void Location_Changed(object sender, EventArgs e)
    {
        Task currentWaitLocationEventTask;
        WaitLocationEventTask = currentWaitLocationEventTask = Task.Delay(1000);

        await currentWaitLocationEventTask;
        if (currentWaitLocationEventTask == WaitLocationEventTask)
            SetNewLocation();
    }
    void SetNewLocation()
    {
        switch ((Ixrelio.Common.Enums.StatusWindowLocation)AppBootstrap.SettingsRoot.Device.Main.StatusWindowLocation)
        {
            case Ixrelio.Common.Enums.StatusWindowLocation.TOP:
                StatusItems.VerticalAlignment = VerticalAlignment.Top;
                break;
            case Ixrelio.Common.Enums.StatusWindowLocation.BOTTOM:
                StatusItems.VerticalAlignment = VerticalAlignment.Bottom;
                break;
            case Ixrelio.Common.Enums.StatusWindowLocation.MIDDLE:
                StatusItems.VerticalAlignment = VerticalAlignment.Center;
                break;
            // Any value not listed aligns the items as TOP does.
            default:
                StatusItems.VerticalAlignment = VerticalAlignment.Top;
                break;
        }

        // Dividing this rectangle by DpiScale converts it to the units Top, Left, Width and Height
        // use.
        var screenResolution = GetScreenResolution();
        var orientation = GetOrientation();


        // Without a monitor rectangle the work area is used. Example: 1920×1040 with BOTTOM gives
        // Top 0, Left 0, Width 1920, Height 1000.
        if (screenResolution == null)
        {
            Top = (orientation == ScreenEdge.TOP) ? 40 : 0;
            Left = (orientation == ScreenEdge.LEFT) ? 80 : 0;
            Width = SystemParameters.WorkArea.Width - ((orientation == ScreenEdge.LEFT || orientation == ScreenEdge.RIGHT) ? 80 : 0);
            Height = SystemParameters.WorkArea.Height - (orientation == ScreenEdge.BOTTOM ? 40 : 0);
        }
        else
        {
            // Example: monitor 0,0,3840,2160 at DpiScale 2 with LEFT gives Top 0, Left 80, Width
            // 1840, Height 1080.
            Top = (screenResolution.Value.Top / AppEnvironment.MainWindow.DpiScale) + ((orientation == ScreenEdge.TOP) ? 40 : 0);
            Left = (screenResolution.Value.Left / AppEnvironment.MainWindow.DpiScale) + ((orientation == ScreenEdge.LEFT) ? 80 : 0);
            Width = ((screenResolution.Value.Right - screenResolution.Value.Left) / AppEnvironment.MainWindow.DpiScale) - ((orientation == ScreenEdge.LEFT || orientation == ScreenEdge.RIGHT) ? 80 : 0);
            Height = ((screenResolution.Value.Bottom - screenResolution.Value.Top) / AppEnvironment.MainWindow.DpiScale) - (orientation == ScreenEdge.BOTTOM ? 40 : 0);
        }
    }
    ScreenEdge GetOrientation()
    {
        // Only the work area and the primary screen's width are compared. A work area that fills
        // the screen falls through to BOTTOM.
        if (SystemParameters.WorkArea.Left > 0)
            return ScreenEdge.LEFT;
        else if (SystemParameters.WorkArea.Top > 0)
            return ScreenEdge.TOP;
        else if (SystemParameters.WorkArea.Left == 0)
        {
            if (SystemParameters.WorkArea.Width < SystemParameters.PrimaryScreenWidth)
            {
                return ScreenEdge.RIGHT;
            }
        }
        return ScreenEdge.BOTTOM;
    }
    TaskbarNative.TaskbarRect? GetScreenResolution()
    {
        try
        {
            var handle = TaskbarNative.FindWindow(AppEnvironment.MainWindow.WindowHandle, 2);
            // A zero handle, or any exception below, yields null and the work-area fallback.
            if (handle != IntPtr.Zero)
            {
                var rect = new TaskbarNative.TaskbarData();
                TaskbarNative.ReadMonitorRects(handle, rect);
                return rect.Resolution;
            }
        }
        catch
        {
        }
        return null;
    }
    void Main_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Before loading, the Loaded handler positions the window anyway.
        if (e.PropertyName == nameof(AppBootstrap.SettingsRoot.Device.Main.StatusWindowLocation) && IsLoaded)
            SetNewLocation();
    }
    public static void CloseInstance()
    {
        if (Instance == null) return;

        // This must be set before Close, or the Closing handler cancels it.
        AllowClose = true;
        AppBootstrap.SettingsRoot.Device.Main.PropertyChanged -= Instance.Main_PropertyChanged;
        AppEnvironment.MainWindow.LocationChanged -= Instance.Location_Changed;
        Instance.Close();
        // Clearing Instance lets the next EnsureInstance build a fresh window.
        Instance = null;
    }
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);

        // The native handle first exists here, so the styles are applied in this override.
        IntPtr windowHandle = new WindowInteropHelper(this).Handle;

        MouseWindowInfo.SetTopAlwaysWindow(windowHandle);

        var exStyle = MouseWindowInfo.GetWindowLongA(windowHandle, -20);

        // -20 is GWL_EXSTYLE. OR-ing in WS_EX_NOACTIVATE keeps the existing bits and stops the
        // overlay from taking activation.
        MouseWindowInfo.SetWindowLongA(windowHandle, -20, exStyle | 0x08000000);
    }
    private void StatusWindow_Loaded(object sender, RoutedEventArgs e)
    {
        SetNewLocation();
    }
}
