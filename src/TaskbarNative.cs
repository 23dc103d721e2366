using System;
using System.Runtime.InteropServices;

/// <summary>
/// Finds the monitor a window is on and reads that monitor's rectangle in screen pixels; the
/// status window uses it to cover the screen beside the taskbar.
/// </summary>
internal static class TaskbarNative
{
    /// <summary>
    /// Win32 RECT of a monitor, in screen pixels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TaskbarRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>
    /// Filled by ReadMonitorRects: Resolution is the whole monitor rectangle (taskbar included),
    /// WorkArea the part without the taskbar; both null when the monitor could not be read.
    /// </summary>
    public class TaskbarData
    {
        public TaskbarRect? Resolution;
        public TaskbarRect? WorkArea;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MONITORINFO
    {
        public int cbSize;
        public TaskbarRect rcMonitor;
        public TaskbarRect rcWork;
        public uint dwFlags;
    }

    /// <summary>
    /// MonitorFromWindow: the monitor that holds the window, chosen by flags (2 =
    /// MONITOR_DEFAULTTONEAREST, the nearest monitor when the window is on none).
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "MonitorFromWindow")]
    public static extern IntPtr FindWindow(IntPtr hWnd, int flags);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

    /// <summary>
    /// Reads the rectangles of the monitor returned by FindWindow into data.
    /// </summary>
    public static void ReadMonitorRects(IntPtr monitor, TaskbarData data)
    {
        var info = new MONITORINFO();
        info.cbSize = Marshal.SizeOf(typeof(MONITORINFO));

        bool read = GetMonitorInfo(monitor, ref info);
        data.Resolution = read ? info.rcMonitor : (TaskbarRect?)null;
        data.WorkArea = read ? info.rcWork : (TaskbarRect?)null;
    }
}
