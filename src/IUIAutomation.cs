/*
 * Embedded COM interop declaration of the UI Automation entry-point interface. It is declared
 * IUnknown-only, so each member binds by its position in the vtable. The members that are used
 * fetch the root element, find an element from a window handle or a screen point, read the raw
 * tree walker, and create true or property conditions. Those conditions are what
 * IUIAutomationElement.FindFirst and FindAll take as search filters.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[Guid("30CBE57D-D9D0-452A-AB13-7AC5AC4825EE")]
[TypeIdentifier]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IUIAutomation
{
    // Methods that are never called keep their vtable slots, so the called ones stay at their native positions.
    void CompareElements();

    void CompareRuntimeIds();

    /// <summary>
    /// Returns the desktop root element, the usual starting point for FindFirst or FindAll
    /// searches.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    IUIAutomationElement GetRootElement();

    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    IUIAutomationElement ElementFromHandle([In] IntPtr hwnd);

    /// <summary>
    /// The tagPOINT is passed by value and is read in screen coordinates.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    IUIAutomationElement ElementFromPoint([In] tagPOINT pt);

    void GetFocusedElement();

    void GetRootElementBuildCache();

    void ElementFromHandleBuildCache();

    void ElementFromPointBuildCache();

    void GetFocusedElementBuildCache();

    void CreateTreeWalker();

    void get_ControlViewWalker();

    void get_ContentViewWalker();

    /// <summary>
    /// A getter-only property takes exactly one slot, so RawViewWalker sits where the native
    /// get_RawViewWalker does.
    /// </summary>
    IUIAutomationTreeWalker RawViewWalker
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get;
    }

    void get_RawViewCondition();

    void get_ControlViewCondition();

    void get_ContentViewCondition();

    void CreateCacheRequest();

    /// <summary>
    /// Creates a condition that matches every element, so a FindAll with it returns everything in
    /// the chosen scope.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    IUIAutomationCondition CreateTrueCondition();

    void CreateFalseCondition();

    /// <summary>
    /// propertyId is a UI Automation property identifier, and value is marshaled as a VARIANT, so
    /// its boxed type must match that property's type.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Interface)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    IUIAutomationCondition CreatePropertyCondition([In] int propertyId, [In][MarshalAs(UnmanagedType.Struct)] object value);
}
