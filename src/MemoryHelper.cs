using System;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Diagnostics;

static class MemoryHelper {

    [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize", SetLastError = true)]
    static extern bool SetProcessWorkingSetSize32Bit(
        IntPtr hProcess,
        // Value to set the minimum working set size to. 
        // (-1 for both sizes causes the working set to be swapped out)
        int dwMinimumWorkingSetSize,
        int dwMaximumWorkingSetSize
    );

    [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize", SetLastError = true)]
    static extern bool SetProcessWorkingSetSize64Bit(
        IntPtr hProcess,
        // Value to set the minimum working set size to. 
        // (-1 for both sizes causes the working set to be swapped out)
        long dwMinimumWorkingSetSize,
        long dwMaximumWorkingSetSize
    );

    [DllImport("psapi.dll", EntryPoint = "EmptyWorkingSet")]
    static extern int EmptyWorkingSet(IntPtr hwProc);

    /// <summary>
    /// Runs on the thread pool and drops every error, so callers never learn whether trimming
    /// happened.
    /// </summary>
    public static void EmptyWorkingSetAsync() {
        Task.Run(() => {
            try {
                FlushMemory();
            } catch { }
        });
    }

    public static void EmptyWorkingSet() {
        using (Process proc = Process.GetCurrentProcess())
            EmptyWorkingSet(proc.Handle);
    }

    public static void FlushMemory() {
        // Collect and finalize first, so freed managed memory is not paged back in right after
        // trimming.
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
        GC.WaitForPendingFinalizers();
        if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
            // The size arguments are pointer-sized, so the declaration must match the process
            // bitness; -1 for both removes as many pages as possible from the working set.
            if (IntPtr.Size == 8)
                SetProcessWorkingSetSize64Bit(Process.GetCurrentProcess().Handle, -1, -1);
            else
                SetProcessWorkingSetSize32Bit(Process.GetCurrentProcess().Handle, -1, -1);
        }
    }
}
