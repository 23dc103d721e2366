/*
 * Embedded COM interop declaration of a UI Automation element, declared IUnknown-only so that its
 * members bind by vtable position. The members that are used search below an element with a
 * TreeScope and a condition built by IUIAutomation, and fetch a pattern object by its identifier.
 * They also read the element's current name, its enabled and offscreen flags, and its bounding
 * rectangle. FindAll results come back as an IUIAutomationElementArray.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[Guid("D22108AA-8AC5-49A5-837B-37BBB3D7591E")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[TypeIdentifier]
public interface IUIAutomationElement
{
    // Methods that are never called keep their vtable slots, so the called ones stay at their native positions.
    void SetFocus();

    void GetRuntimeId();

    /// <summary>
    /// Returns the first element within the given scope that matches the condition, or null if none
    /// matches.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    IUIAutomationElement FindFirst([In] TreeScope scope, [MarshalAs(UnmanagedType.Interface), In] IUIAutomationCondition condition);

    /// <summary>
    /// Returns every match in the scope; read the results through Length and GetElement.
    /// </summary>
    [return: MarshalAs(UnmanagedType.Interface)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    IUIAutomationElementArray FindAll([In] TreeScope scope, [In][MarshalAs(UnmanagedType.Interface)] IUIAutomationCondition condition);

    void FindFirstBuildCache();

    void FindAllBuildCache();

    void BuildUpdatedCache();

    void GetCurrentPropertyValue();

    void GetCurrentPropertyValueEx();

    void GetCachedPropertyValue();

    void GetCachedPropertyValueEx();

    void GetCurrentPatternAs();

    void GetCachedPatternAs();

    /// <summary>
    /// Returns the pattern as a raw IUnknown, which the caller casts, for example to
    /// IUIAutomationLegacyIAccessiblePattern. It returns null when the element does not support
    /// that pattern.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.IUnknown)]
    object GetCurrentPattern([In] int patternId);

    void GetCachedPattern();

    void GetCachedParent();

    void GetCachedChildren();

    void get_CurrentProcessId();

    void get_CurrentControlType();

    void get_CurrentLocalizedControlType();

    /// <summary>
    /// Calls through this IUnknown-only interface are made by slot position, so the DispId values
    /// here do not affect binding.
    /// </summary>
    [DispId(1610678292)]
    string CurrentName
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get;
    }

    void get_CurrentAcceleratorKey();

    void get_CurrentAccessKey();

    void get_CurrentHasKeyboardFocus();

    void get_CurrentIsKeyboardFocusable();

    /// <summary>
    /// Exposed as int because the native type is BOOL: zero means disabled and any nonzero value
    /// means enabled.
    /// </summary>
    [DispId(1610678297)]
    int CurrentIsEnabled
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    void get_CurrentAutomationId();

    void get_CurrentClassName();

    void get_CurrentHelpText();

    void get_CurrentCulture();

    void get_CurrentIsControlElement();

    void get_CurrentIsContentElement();

    void get_CurrentIsPassword();

    void get_CurrentNativeWindowHandle();

    void get_CurrentItemType();

    /// <summary>
    /// Another native BOOL exposed as int; a nonzero value means the element is currently off
    /// screen.
    /// </summary>
    [DispId(1610678307)]
    int CurrentIsOffscreen
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    void get_CurrentOrientation();

    void get_CurrentFrameworkId();

    void get_CurrentIsRequiredForForm();

    void get_CurrentItemStatus();

    /// <summary>
    /// Returned by value in screen coordinates; right and bottom are edges, so width is right minus
    /// left.
    /// </summary>
    [DispId(1610678312)]
    tagRECT CurrentBoundingRectangle
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }
}
