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
        IntPtr monitor = TaskbarNative.FindWindow(hWnd, MONITOR_DEFAULTTONEAREST);
        if (monitor == IntPtr.Zero)
        {
            return;
        }

        var info = new TaskbarNative.TaskbarData();
        TaskbarNative.ReadMonitorRects(monitor, info);
        if (info.WorkArea == null)
        {
            return;
        }

        var minMax = Marshal.PtrToStructure<MINMAXINFO>(lParam);

        // The maximized position is relative to the monitor, the size is the work area's.
        TaskbarNative.TaskbarRect work = info.WorkArea.Value, screen = info.Resolution.Value;
        minMax.ptMaxPosition = new MouseWindowInfo.ScreenPoint(work.Left - screen.Left, work.Top - screen.Top);
        minMax.ptMaxSize = new MouseWindowInfo.ScreenPoint(work.Right - work.Left, work.Bottom - work.Top);

        Marshal.StructureToPtr(minMax, lParam, false);
    }
}
