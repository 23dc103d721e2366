/*
 * Embedded COM view of the element list that FindAll returns. Length gives the count, and
 * GetElement takes indices from zero through Length minus one.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[TypeIdentifier]
[Guid("14314595-B4BC-4055-95F2-58F2E42C9855")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
[ComImport]
public interface IUIAutomationElementArray
{
    [DispId(1610678272)]
    int Length
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        get;
    }

    [return: MarshalAs(UnmanagedType.Interface)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    IUIAutomationElement GetElement([In] int index);
}
