/*
 * Embedded COM interop view of a Task Scheduler settings object that exposes only two flags:
 * whether the task may be started on demand and whether it is enabled. TypeIdentifier lets the
 * runtime treat it as equivalent to the full interop type with the same Guid.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComImport]
[Guid("8FD4711D-2D02-4C8C-87E3-EFF699DE127E")]
[TypeIdentifier]
public interface ITaskSettings
{
    /// <summary>
    /// DispId 3 and DispId 14 identify these properties on the native dispatch interface.
    /// </summary>
    [DispId(3)]
    bool AllowDemandStart
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        [param: In]
        set;
    }
    [DispId(14)]
    bool Enabled
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        get;
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        [param: In]
        set;
    }
}
