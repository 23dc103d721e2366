using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

/// <summary>
/// Steps through one view of the automation tree; the element's parent comes from here, since
/// FindFirst and FindAll do not search the parent scope.
/// </summary>
[ComImport]
[Guid("4042C624-389C-4AFC-A630-9DF854A541FC")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[TypeIdentifier]
public interface IUIAutomationTreeWalker
{
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    IUIAutomationElement GetParentElement([In][MarshalAs(UnmanagedType.Interface)] IUIAutomationElement element);
}
