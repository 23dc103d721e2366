using System.Windows;
using System.Windows.Media;

internal static class PositionHelper
{
    /// <summary>
    /// The cursor position relative to the visual, in WPF units. Before the visual is shown it has
    /// no screen position, and the cursor's screen pixels are returned unchanged.
    /// </summary>
    public static Point GetMousePosition(Visual visual)
    {
        MouseWindowInfo.GetCursorPosition(out MouseWindowInfo.ScreenPoint cursor);
        var screenPoint = new Point(cursor.X, cursor.Y);

        if (PresentationSource.FromVisual(visual) == null)
        {
            return screenPoint;
        }

        return visual.PointFromScreen(screenPoint);
    }
}
