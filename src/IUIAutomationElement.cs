using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[Guid("D22108AA-8AC5-49A5-837B-37BBB3D7591E")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[TypeIdentifier]
public interface IUIAutomationElement
{
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    IUIAutomationElement FindFirst([In] TreeScope scope, [MarshalAs(UnmanagedType.Interface), In] IUIAutomationCondition condition);

    [return: MarshalAs(UnmanagedType.Interface)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    IUIAutomationElementArray FindAll([In] TreeScope scope, [In][MarshalAs(UnmanagedType.Interface)] IUIAutomationCondition condition);

    /// <summary>
    /// The result comes back as IUnknown; cast it to the interface that matches patternId.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.IUnknown)]
    object GetCurrentPattern([In] int patternId);

    [DispId(1610678292)]
    string CurrentName
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }

    /// <summary>
    /// This is a native BOOL, so treat any nonzero value as true rather than comparing with 1.
    /// </summary>
    [DispId(1610678297)]
    int CurrentIsEnabled
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    [DispId(1610678307)]
    int CurrentIsOffscreen
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    /// <summary>
    /// Width is right minus left: left 10 and right 110 give 100.
    /// </summary>
    [DispId(1610678312)]
    tagRECT CurrentBoundingRectangle
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }
}
