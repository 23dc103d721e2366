using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Writes a memory dump of a running process to a file through dbghelp's MiniDumpWriteDump; the
/// performance watchdog captures the program's memory with it.
/// </summary>
internal static class DumpWriter
{
    [DllImport("dbghelp.dll", SetLastError = true)]
    private static extern bool MiniDumpWriteDump(IntPtr hProcess, int processId, Microsoft.Win32.SafeHandles.SafeFileHandle hFile, int dumpType, IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

    /// <summary>
    /// dumpType is a MINIDUMP_TYPE value, e.g. 2 (MiniDumpWithFullMemory) for the whole memory. An
    /// existing file is replaced; a failed write throws with the system error.
    /// </summary>
    public static void WriteDump(Process process, string path, int dumpType)
    {
        using (var file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
        {
            if (!MiniDumpWriteDump(process.Handle, process.Id, file.SafeFileHandle, dumpType, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero))
                throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }
}
