/*
 * Shows a small overlay that follows the cursor and, once per second, probes the UI element under
 * it on a worker thread, wraps the overlay around that element's bounds and shows its action and
 * name as a tooltip. The last probed name and action stay in ItemName and ItemAction. Escape, a
 * mouse click on the overlay, a probe failure or closing completes Result; TrySetResult keeps only
 * the first outcome. Unsub detaches the key handler before each deliberate close.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

using Ixrelio.Common.Enums;

using Jaldenex;
using Jaldenex.WPF;

/// <summary>
/// Logika interakcji dla klasy SelectWindowOnScreenDialog.xaml
/// </summary>
public partial class SelectWindowOnScreenDialog : Window
{
    /// <summary>
    /// Completes once: false on Escape, on a failed probe, on a right or middle click or when the
    /// window is closed any other way; true only on a left click on the overlay.
    /// </summary>
    public Task<bool> Result => _tcs.Task;
    private readonly TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();

    /// <summary>
    /// Last polled cursor position; null until the first poll, so the first poll always probes.
    /// </summary>
    private MouseWindowInfo.ScreenPoint? _lastCursor;

    private string _selectedElementName = "";
    private string _selectedElementAction = "";

    public SelectWindowOnScreenDialog()
    {
        InitializeComponent();

        KeyDown += OnKeyDown;
        Closed += (sender, e) => _tcs.TrySetResult(false);
    }
    
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            Unsub();
            _tcs.TrySetResult(false);
            Close();
        }
    }

    /// <summary>
    /// Polls until the window is hidden or closed; each pass waits one second and then probes.
    /// </summary>
    public async void ShowWindowAsync()
    {
        MouseWindowInfo.GetCursorPosition(out MouseWindowInfo.ScreenPoint rec);
        PlaceOver(new Rect(rec.X + 20, rec.Y + 20, 20, 20));
        Show();
        while (IsVisible)
        {
            await System.Threading.Tasks.Task.Delay(1000);
            await Recalc_Async();
        }
    }

    private async Task<bool> Recalc_Async()
    {
        MouseWindowInfo.GetCursorPosition(out MouseWindowInfo.ScreenPoint mouse);
        // An unmoved cursor skips the probe and returns false, so a still pointer costs no
        // automation call.
        if (_lastCursor.HasValue && _lastCursor.Value.X == mouse.X && _lastCursor.Value.Y == mouse.Y) return false;
        _lastCursor = mouse;
        PlaceOver(new Rect(mouse.X + 20, mouse.Y + 20, 20, 20));

        try
        {
            // The probe runs through Task.Run and the result is awaited back here before the
            // window properties are set.
            var firstWindow = await System.Threading.Tasks.Task.Run(() => ElementLocator.ProbeElementAtPoint());

            if (firstWindow == null)
            {
                PlaceOver(new Rect(mouse.X + 20, mouse.Y + 20, 20, 20));
                return false;
            }

            PlaceOver(firstWindow.Bounds);

            ToolTip = (string.IsNullOrWhiteSpace(firstWindow.Action) ? "" : firstWindow.Action + " ") + firstWindow.Name;

            ItemName = firstWindow.Name;
            ItemAction = firstWindow.Action;
        }
        catch (Exception ex)
        {
            // Any exception during the probe is reported as a notification, completes Result with
            // false, closes the window and is then logged.
            AppBootstrap.Messenger.Notify(ResourceExtensions.GetResource("_UIAutomationDllMissing"), NotificationType.Error, 3d, null, false);
            Unsub();
            _tcs.TrySetResult(false);
            Close();

            AppBootstrap.Logger.Log(ex, LogLevel.Normal);
        }
        return true;
    }

    /// <summary>
    /// Bounds arrive in device pixels and are divided by the DPI scale, then grown by 2 units on
    /// each side; at scale 1.5 a left of 300 becomes 198 and a width of 150 becomes 104. Without a
    /// presentation source, the method returns without moving the window.
    /// </summary>
    private void PlaceOver(Rect bounds)
    {
        var source = PresentationSource.FromVisual(this);
        if (source?.CompositionTarget == null)
        {
            return;
        }
        double scaleX = source.CompositionTarget.TransformToDevice.M11;
        double scaleY = source.CompositionTarget.TransformToDevice.M22;
        Top = bounds.Top / scaleY - 2d;
        Left = bounds.Left / scaleX - 2d;
        Width = bounds.Width / scaleX + 4d;
        Height = bounds.Height / scaleY + 4d;
    }

    private void HideForm(object sender, MouseButtonEventArgs e)
    {
        Unsub();
        // Only the left button counts as a selection; right and middle clicks cancel.
        _tcs.TrySetResult(e.ChangedButton == MouseButton.Left);
        Close();
    }

    public string ItemName
    {
        get => _selectedElementName;
        set => _selectedElementName = value;
    }

    public string ItemAction
    {
        get => _selectedElementAction;
        set => _selectedElementAction = value;
    }

    private void Unsub()
    {
        KeyDown -= OnKeyDown;
    }
}
