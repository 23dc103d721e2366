/*
 * Dialog that follows the cursor until it closes and reports a screen point in X and Y. On load,
 * Init stores the window handle and the device scale, then calls UpdatePosition every 10 ms until
 * DialogResult is set. A left click sets DialogResult to true; any other button or Escape sets it
 * to false. With None, X and Y are absolute cursor pixels. With Relative, they are offsets from
 * the foreground window's top-left corner.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Ixrelio.Common;
using Ixrelio.Common.Enums;
using Jaldenex;

public partial class SelectPointOnScreenDialog: Window
{
    readonly MouseMoveTranslation mouseMoveTranslation;

    /// <summary>
    /// Device pixels per device-independent unit, read in Init, used to turn cursor pixels into
    /// window coordinates.
    /// </summary>
    double screenScaleX, screenScaleY;
    IntPtr hWnd;
    
    public SelectPointOnScreenDialog(MouseMoveTranslation mouseMoveTranslation)
    {
        this.mouseMoveTranslation = mouseMoveTranslation;

        InitializeComponent();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            DialogResult = false;
        }

        base.OnKeyDown(e);
    }

    void UpdatePosition()
    {
        MouseWindowInfo.GetCursorPos(out var ptCursor);

        Point p;

        switch (mouseMoveTranslation)
        {
            case MouseMoveTranslation.None:
            default:
            {
                X = ptCursor.x;
                Y = ptCursor.y;

                p = new Point(X / screenScaleX, Y / screenScaleY);
            }
            break;

            case MouseMoveTranslation.Relative:
            {
                var newHWnd = MouseWindowInfo.GetForegroundWindow();

                // While the dialog itself is in the foreground, the update is skipped, so X and Y
                // keep the values measured against the last other window.
                if (newHWnd == hWnd)
                {
                    return;
                }

                MouseWindowInfo.GetWindowRect(newHWnd, out var wr);

                // Example: cursor at (500, 300) over a window whose left is 100 and top is 50
                // gives X = 400, Y = 250.
                X = ptCursor.x - wr.left;
                Y = ptCursor.y - wr.top;

                // The dialog's own position is clamped to the target window's rectangle, while X
                // and Y are not and can fall outside it.
                p = new Point(
                    Math.Min(Math.Max(wr.left, ptCursor.x), wr.right) / screenScaleX,
                    Math.Min(Math.Max(wr.top, ptCursor.y), wr.bottom) / screenScaleY);
            }
            break;
        }

        // Example: scale 1.5 and cursor x of 600 give p.X = 400, so Left = 355.
        Top = p.Y - 45;
        Left = p.X - 45;

        XText.Text = X.ToString();
        YText.Text = Y.ToString();
    }

    public int X { get; set; }
    public int Y { get; set; }

    void OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        DialogResult = e.ChangedButton == MouseButton.Left;
    }

    async void Init(object sender, RoutedEventArgs e)
    {
        hWnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;

        var source = PresentationSource.FromVisual(this);

        if (source?.CompositionTarget != null)
        {
            var m = source.CompositionTarget.TransformToDevice;

            screenScaleX = m.M11;
            screenScaleY = m.M22;
        }

        while (!DialogResult.HasValue)
        {
            await Task.Delay(10);

            UpdatePosition();
        }
    }
}
