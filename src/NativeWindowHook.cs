using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

/// <summary>
/// Window procedure hook for windows that draw their own frame: a maximized window fills the work
/// area of its monitor instead of covering the taskbar.
/// </summary>
internal static class NativeWindowHook
{
    private const int WM_GETMINMAXINFO = 0x0024;
    private const int MONITOR_DEFAULTTONEAREST = 2;

    [StructLayout(LayoutKind.Sequential)]
    private struct MINMAXINFO
    {
        public MouseWindowInfo.ScreenPoint ptReserved;
        public MouseWindowInfo.ScreenPoint ptMaxSize;
        public MouseWindowInfo.ScreenPoint ptMaxPosition;
        public MouseWindowInfo.ScreenPoint ptMinTrackSize;
        public MouseWindowInfo.ScreenPoint ptMaxTrackSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MONITORINFO
    {
        public int cbSize;
        public MouseWindowInfo.WindowRect rcMonitor;
        public MouseWindowInfo.WindowRect rcWork;
        public uint dwFlags;
    }

    [DllImport("user32.dll")]
    private static extern IntPtr MonitorFromWindow(IntPtr hWnd, int flags);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

    /// <summary>
    /// Hooks the window procedure of a WPF window; call it once the handle exists
    /// (SourceInitialized).
    /// </summary>
    public static void Attach(IntPtr windowHandle)
    {
        HwndSource.FromHwnd(windowHandle)?.AddHook(WindowProc);
    }

    private static IntPtr WindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WM_GETMINMAXINFO)
        {
            SetMaximizedBounds(hWnd, lParam);
        }

        // Not marked handled, so WPF still applies the window's MinWidth/MaxWidth to the track
        // sizes.
        return IntPtr.Zero;
    }

    private static void SetMaximizedBounds(IntPtr hWnd, IntPtr lParam)
    {
        IntPtr monitor = MonitorFromWindow(hWnd, MONITOR_DEFAULTTONEAREST);
        if (monitor == IntPtr.Zero)
        {
            return;
        }

        var info = new MONITORINFO();
        info.cbSize = Marshal.SizeOf(typeof(MONITORINFO));
        if (!GetMonitorInfo(monitor, ref info))
        {
            return;
        }

        var minMax = Marshal.PtrToStructure<MINMAXINFO>(lParam);

        // The maximized position is relative to the monitor, the size is the work area's.
        minMax.ptMaxPosition = new MouseWindowInfo.ScreenPoint(info.rcWork.Left - info.rcMonitor.Left, info.rcWork.Top - info.rcMonitor.Top);
        minMax.ptMaxSize = new MouseWindowInfo.ScreenPoint(info.rcWork.Width, info.rcWork.Height);

        Marshal.StructureToPtr(minMax, lParam, false);
    }
}
