using System;
using System.Runtime.InteropServices;

/// <summary>
/// user32/kernel32 calls for the cursor, window handles, window styles and low-level hooks.
/// Coordinates are screen pixels.
/// </summary>
internal static class MouseWindowInfo
{
    private const int GWL_STYLE = -16;
    private const int GWL_EXSTYLE = -20;

    private const int WS_SYSMENU = 0x00080000;
    private const int WS_EX_TOOLWINDOW = 0x00000080;
    private const int WS_EX_APPWINDOW = 0x00040000;

    private const int SW_MAXIMIZE = 3;

    private const uint GA_ROOT = 2;

    private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
    private const uint SWP_NOSIZE = 0x0001;
    private const uint SWP_NOMOVE = 0x0002;
    private const uint SWP_NOACTIVATE = 0x0010;

    /// <summary>
    /// Win32 POINT: two ints, x before y. X and Y read the same fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ScreenPoint
    {
        public int x;
        public int y;

        public ScreenPoint(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public int X
        {
            get { return x; }
        }

        public int Y
        {
            get { return y; }
        }
    }

    /// <summary>
    /// Win32 RECT: left, top, right, bottom. Right and bottom are exclusive, so Width is right minus
    /// left.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WindowRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public int Left
        {
            get { return left; }
        }

        public int Top
        {
            get { return top; }
        }

        public int Right
        {
            get { return right; }
        }

        public int Bottom
        {
            get { return bottom; }
        }

        public int Width
        {
            get { return right - left; }
        }

        public int Height
        {
            get { return bottom - top; }
        }
    }

    [DllImport("user32.dll", SetLastError = true)]
    public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool UnhookWindowsHookEx(IntPtr hhk);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr GetModuleHandle(string lpModuleName);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetCursorPos(out ScreenPoint lpPoint);

    public static IntPtr GetForegroundWindow() => User32.GetForegroundWindow();

    public static bool SetForegroundWindow(IntPtr hWnd) => User32.SetForegroundWindow(hWnd);

    public static IntPtr SetActiveWindow(IntPtr hWnd) => User32.SetActiveWindow(hWnd);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetWindowRect(IntPtr hWnd, out WindowRect lpRect);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern int GetWindowLongA(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern int SetWindowLongA(IntPtr hWnd, int nIndex, int dwNewLong);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll")]
    private static extern IntPtr WindowFromPoint(ScreenPoint point);

    [DllImport("user32.dll")]
    private static extern IntPtr GetAncestor(IntPtr hWnd, uint gaFlags);

    /// <summary>
    /// The cursor position; (0, 0) when it cannot be read, for example on a secure desktop.
    /// </summary>
    public static void GetCursorPosition(out ScreenPoint point)
    {
        if (!GetCursorPos(out point))
        {
            point = new ScreenPoint();
        }
    }

    /// <summary>
    /// The top-level window under the cursor, or IntPtr.Zero when there is none (for example when
    /// the cursor position cannot be read).
    /// </summary>
    public static IntPtr GetWindowUnderCursor()
    {
        if (!GetCursorPos(out ScreenPoint point))
        {
            return IntPtr.Zero;
        }

        IntPtr window = WindowFromPoint(point);
        if (window == IntPtr.Zero)
        {
            return IntPtr.Zero;
        }

        return GetAncestor(window, GA_ROOT);
    }

    public static void MaximizeWindow(IntPtr hWnd)
    {
        ShowWindow(hWnd, SW_MAXIMIZE);
    }

    /// <summary>
    /// Clears WS_SYSMENU, which also removes the caption's close, minimize and maximize buttons.
    /// </summary>
    public static void RemoveSystemMenu(IntPtr hWnd)
    {
        SetWindowLongA(hWnd, GWL_STYLE, GetWindowLongA(hWnd, GWL_STYLE) & ~WS_SYSMENU);
    }

    /// <summary>
    /// Puts the window in the topmost band without moving, resizing or activating it.
    /// </summary>
    public static void SetTopAlwaysWindow(IntPtr hWnd)
    {
        SetWindowPos(hWnd, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
    }

    /// <summary>
    /// Makes the window a tool window, so Alt+Tab and the taskbar skip it.
    /// </summary>
    public static void ExcludeFromAltTab(IntPtr hWnd)
    {
        int exStyle = GetWindowLongA(hWnd, GWL_EXSTYLE);
        SetWindowLongA(hWnd, GWL_EXSTYLE, (exStyle | WS_EX_TOOLWINDOW) & ~WS_EX_APPWINDOW);
    }
}
