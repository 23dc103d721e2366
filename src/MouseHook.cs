/*
 * Installs a system-wide low-level mouse hook and raises MouseHookReceived for mouse messages,
 * dropping movement, wheel, double-click and keyboard messages. For X-button presses and releases
 * it also reports which X button was used. Dispose or the finalizer removes the hook.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

internal class MouseHook : IDisposable
{
    private const Int32 WH_MOUSE_LL = 14;

    /// <summary>
    /// Keeps the callback delegate referenced while native code may call it; because the field is
    /// static, it holds the delegate of the latest MouseHook created.
    /// </summary>
    private static MouseHookProc hookProc;
    private IntPtr hookId = IntPtr.Zero;

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern IntPtr SetWindowsHookEx(Int32 idHook, MouseHookProc lpfn, IntPtr hMod, UInt32 dwThreadId);

    public event EventHandler<MouseHookEventArgs> MouseHookReceived;

    private readonly NativeMessages[] ignoredMessages = new NativeMessages[]
    {
        NativeMessages.WM_MOUSEMOVE, NativeMessages.WM_MOUSEHWHEEL, NativeMessages.WM_MOUSEWHEEL, NativeMessages.WM_SYSKEYDOWN, NativeMessages.WM_SYSKEYUP,
        NativeMessages.WM_LBUTTONDBLCLK, NativeMessages.WM_RBUTTONDBLCLK, NativeMessages.WM_MBUTTONDBLCLK, NativeMessages.WM_XBUTTONDBLCLK,
        NativeMessages.WM_KEYDOWN, NativeMessages.WM_KEYUP
    };

    public MouseHook()
    {
        hookProc = new MouseHookProc(HookCallback);

        using (var process = Process.GetCurrentProcess())
        using (var module = process.MainModule)
            hookId = SetWindowsHookEx(WH_MOUSE_LL, hookProc, MouseWindowInfo.GetModuleHandle(module.ModuleName), 0);
    }

    ~MouseHook()
    {
        Dispose();
    }

    public void Dispose()
    {
        MouseWindowInfo.UnhookWindowsHookEx(hookId);
    }

    private IntPtr HookCallback(Int32 nCode, IntPtr wParam, IntPtr lParam)
    {
        try
        {
            var message = (NativeMessages)(Int32)wParam;
            var button = MouseButtonType.None;

            if (nCode >= 0 && !ignoredMessages.Contains(message))
            {
                // lParam points to an MSLLHOOKSTRUCT; offset 10 is the high word of mouseData,
                // which identifies the button for X-button messages.
                if (message == NativeMessages.WM_XBUTTONDOWN || message == NativeMessages.WM_XBUTTONUP)
                    button = (MouseButtonType)Marshal.ReadInt16(lParam, 10);

                MouseHookReceived?.Invoke(this, new MouseHookEventArgs { Message = message, MouseButton = button });
            }
        }
        catch { }

        // Exceptions are swallowed above, so the chain is continued even if a subscriber throws.
        return MouseWindowInfo.CallNextHookEx(hookId, nCode, wParam, lParam);
    }

    private delegate IntPtr MouseHookProc(Int32 nCode, IntPtr wParam, IntPtr lParam);
}
