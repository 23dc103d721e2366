using System.Collections.Generic;
using System.Windows.Media;

/// <summary>
/// The colour of each listening state, used for the logo and the speech-level meter: blue while
/// waiting for speech, amber while a loud stretch is checked, red while recording, grey when paused.
/// </summary>
internal static class StateBrushes
{
    private static readonly Dictionary<ProgressEventArgs, SolidColorBrush> brushes = new Dictionary<ProgressEventArgs, SolidColorBrush>();

    /// <summary>A frozen brush, so it can be handed from the capture thread to the UI.</summary>
    public static SolidColorBrush GetStateBrush(ProgressEventArgs state)
    {
        lock (brushes)
        {
            if (!brushes.TryGetValue(state, out SolidColorBrush brush))
            {
                brush = new SolidColorBrush(GetStateColor(state));
                brush.Freeze();
                brushes[state] = brush;
            }

            return brush;
        }
    }

    private static Color GetStateColor(ProgressEventArgs state)
    {
        switch (state)
        {
            case ProgressEventArgs.Paused:
                return Color.FromRgb(0x9E, 0x9E, 0x9E);
            case ProgressEventArgs.Preparing:
                return Color.FromRgb(0xFF, 0xA0, 0x00);
            case ProgressEventArgs.Recording:
                return Color.FromRgb(0xE5, 0x39, 0x35);
            default:
                return Color.FromRgb(0x1E, 0x88, 0xE5);
        }
    }
}
