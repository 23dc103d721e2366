/*
 * Installs a system-wide low-level keyboard hook and turns key-down and key-up messages, including
 * their system-key forms, into KeyDown and KeyUp events that carry the virtual-key code. The hook
 * stays installed until Dispose or the finalizer unhooks it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using static NativeMethods;

internal class KeyboardHook : IDisposable
{
    public event HookEventHandler KeyDown;
    public event HookEventHandler KeyUp;

    /// <summary>
    /// Held in a field so the delegate handed to native code stays referenced and is not collected
    /// while the hook is installed.
    /// </summary>
    private readonly LowLevelHookProc hook;
    private readonly IntPtr id = IntPtr.Zero;

    public KeyboardHook()
    {
        hook = new LowLevelHookProc(CallBack);

        id = SetHookForCurrentModule(hook);
    }

    ~KeyboardHook()
    {
        Dispose();
    }

    public void Dispose()
    {
        MouseWindowInfo.UnhookWindowsHookEx(id);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private IntPtr CallBack(Int32 nCode, UIntPtr wParam, IntPtr lParam)
    {
        // A negative nCode must go straight on; otherwise lParam points to a KBDLLHOOKSTRUCT whose
        // first 32-bit field is the virtual-key code.
        if (nCode >= 0)
        {
            if (wParam.ToUInt32() == (Int32)KeyMessageType.WM_KEYDOWN || wParam.ToUInt32() == (Int32)KeyMessageType.WM_KEYUP ||
                wParam.ToUInt32() == (Int32)KeyMessageType.WM_SYSKEYDOWN || wParam.ToUInt32() == (Int32)KeyMessageType.WM_SYSKEYUP)
            {
                var eventType = (KeyMessageType)(Int32)wParam.ToUInt32();

                Handle(eventType, Marshal.ReadInt32(lParam));
            }
        }

        // Every call, handled or not, continues the hook chain so other hooks still receive the
        // key.
        return CallNextHookEx(id, nCode, wParam, lParam);
    }

    private void Handle(KeyMessageType e, Int32 vkCode)
    {
        switch (e)
        {
            case KeyMessageType.WM_KEYDOWN:
                KeyDown?.Invoke(this, new KeyHookEventArgs(vkCode, false));
                break;
            case KeyMessageType.WM_SYSKEYDOWN:
                KeyDown?.Invoke(this, new KeyHookEventArgs(vkCode, true));
                break;
            case KeyMessageType.WM_KEYUP:
                KeyUp?.Invoke(this, new KeyHookEventArgs(vkCode, false));
                break;
            case KeyMessageType.WM_SYSKEYUP:
                KeyUp?.Invoke(this, new KeyHookEventArgs(vkCode, true));
                break;
            default:
                break;
        }
    }
}
