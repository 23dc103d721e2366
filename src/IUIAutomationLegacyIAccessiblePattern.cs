/*
 * Embedded COM interop view of the legacy accessibility pattern, obtained by casting the object
 * that IUIAutomationElement.GetCurrentPattern returns. It is declared IUnknown-only, so its
 * members bind by vtable slot. Only three properties are read: the current name, the value and the
 * default action, each marshaled from a BSTR to a string.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[Guid("828055AD-355B-4435-86D5-3B51C14A9B1B")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[TypeIdentifier]
public interface IUIAutomationLegacyIAccessiblePattern
{
    // Methods that are never called keep their vtable slots, so the called ones stay at their native positions.
    void Select();

    void DoDefaultAction();

    void SetValue();

    void get_CurrentChildId();

    [DispId(1610678276)]
    string CurrentName
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }

    [DispId(1610678277)]
    string CurrentValue
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }

    void get_CurrentDescription();

    void get_CurrentRole();

    void get_CurrentState();

    void get_CurrentHelp();

    void get_CurrentKeyboardShortcut();

    void GetCurrentSelection();

    /// <summary>
    /// Gives the default action only as descriptive text; reading it does not perform the action.
    /// </summary>
    [DispId(1610678284)]
    string CurrentDefaultAction
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }
}
