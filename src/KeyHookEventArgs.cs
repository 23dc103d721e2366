/*
 * Carries one keyboard hook event: the raw virtual-key code, its WPF Key conversion, and whether a
 * system-key message produced it.
 */
using System;
using System.Windows.Input;

internal class KeyHookEventArgs : EventArgs
{
    public Int32 VKCode;

    public Key Key;

    public Boolean IsSysKey;

    public KeyHookEventArgs(Int32 VKCode, Boolean isSysKey)
    {
        this.VKCode = VKCode;
        IsSysKey = isSysKey;
        Key = KeyInterop.KeyFromVirtualKey(VKCode);
    }
}
