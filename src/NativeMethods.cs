/*
 * Declares the user32 calls and message constants for a low-level keyboard hook, plus a helper
 * that installs one with the main module's handle.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

internal static class NativeMethods
{
    private const Int32 WH_KEYBOARD_LL = 13;

    public delegate IntPtr LowLevelHookProc(Int32 nCode, UIntPtr wParam, IntPtr lParam);

    public enum KeyMessageType
    {
        WM_KEYDOWN = 0x0100,
        WM_KEYUP = 0x0101,
        WM_SYSKEYUP = 0x0105,
        WM_SYSKEYDOWN = 0x0104
    }

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern IntPtr SetWindowsHookEx(Int32 idHook, LowLevelHookProc lpfn, IntPtr hMod, UInt32 dwThreadId);

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern IntPtr CallNextHookEx(IntPtr hhk, Int32 nCode, UIntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Thread id 0 makes the hook global across desktop threads; SetWindowsHookEx returns
    /// IntPtr.Zero if installation fails.
    /// </summary>
    public static IntPtr SetHookForCurrentModule(LowLevelHookProc proc)
    {
        using (var process = Process.GetCurrentProcess())
        using (var module = process.MainModule)
            return SetWindowsHookEx(WH_KEYBOARD_LL, proc, MouseWindowInfo.GetModuleHandle(module.ModuleName), 0);
    }
}
