using System;
using System.Runtime.InteropServices;

/// <summary>
/// user32 calls for finding a window's process and showing or activating windows of other
/// programs.
/// </summary>
internal static class User32
{
    /// <summary>
    /// SW_* values. Minimized and Maximized are what GetWindowPlacement reports; the upper-case
    /// names are the commands passed to ShowWindowAsync.
    /// </summary>
    public enum ShowWindowCommands
    {
        HIDE = 0,
        Minimized = 2,
        Maximized = 3,
        MAXIMIZE = 3,
        SHOW = 5,
        /// <summary>
        /// SW_MINIMIZE: minimizes and activates the next top-level window.
        /// </summary>
        MINIMIZED = 6,
        RESTORE = 9
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public ShowWindowCommands showCmd;
        public MouseWindowInfo.ScreenPoint ptMinPosition;
        public MouseWindowInfo.ScreenPoint ptMaxPosition;
        public MouseWindowInfo.WindowRect rcNormalPosition;
    }

    /// <summary>
    /// Return true to go on with the next child window.
    /// </summary>
    public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

    [DllImport("user32.dll")]
    public static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

    [DllImport("user32.dll", EntryPoint = "GetWindowPlacement", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetWindowPlacementNative(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool ShowWindowAsync(IntPtr hWnd, ShowWindowCommands nCmdShow);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool BringWindowToTop(IntPtr hWnd);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern IntPtr SetActiveWindow(IntPtr hWnd);

    /// <summary>
    /// Id of the process that created the window; 0 when the handle is not a window.
    /// </summary>
    public static int GetProcessId(IntPtr hWnd)
    {
        GetWindowThreadProcessId(hWnd, out uint processId);
        return (int)processId;
    }

    /// <summary>
    /// On failure every field but length stays zero, so showCmd reads as HIDE.
    /// </summary>
    public static WINDOWPLACEMENT GetWindowPlacement(IntPtr hWnd)
    {
        var placement = new WINDOWPLACEMENT();
        placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
        GetWindowPlacementNative(hWnd, ref placement);
        return placement;
    }
}
