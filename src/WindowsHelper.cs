/*
 * Tracks the name of the process that owns the foreground window, and compares process names with
 * an ".exe" suffix ignored. UpdateForegroundProcess refreshes two static fields that the
 * properties expose. When the foreground window belongs to the ApplicationFrameHost process, the
 * process of one of its child windows is used instead. RunningProcessEquals(string) compares
 * against the last refreshed value, so callers must call UpdateForegroundProcess first to get the
 * current state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

static class WindowsHelper {
    public const string UWPHost = "ApplicationFrameHost";
    static string foregroundProcessName, foregroundProcessBaseName;

    public static string ForegroundProcessName {
        get { return foregroundProcessName; }
        private set { foregroundProcessName = value; }
    }

    public static string ForegroundProcessBaseName {
        get { return foregroundProcessBaseName; }
        private set { foregroundProcessBaseName = value; }
    }

    public static void UpdateForegroundProcess() {
        try {
            Process process = Process.GetProcessById(User32.GetProcessId(User32.GetForegroundWindow()));
            if (process.ProcessName == UWPHost) {
                process = GetRealProcess_UWP_Core(process);
            }

            try {
                // MainModule can throw, for example when access is denied. The catch then builds
                // both names from ProcessName, so "notepad" gives "notepad.exe" and "notepad".
                ForegroundProcessName = Path.GetFileName(process.MainModule.FileName);
                ForegroundProcessBaseName = RemoveExtension(ForegroundProcessName);
            } catch {
                ForegroundProcessName = $"{process.ProcessName}.exe";
                ForegroundProcessBaseName = process.ProcessName;
            }
        } catch {
            // Reached when any lookup fails. This includes a null result from
            // GetRealProcess_UWP_Core, because the inner catch then reads ProcessName on null and
            // throws. ForegroundProcessBaseName is left unchanged here.
            ForegroundProcessName = null;
        }
    }

    public static Process GetRealProcess_UWP_Core(Process hostProcess) {
        try {
            Process realProcess = null;
            // Each child window whose process is not the host overwrites realProcess, so the last
            // such child wins. Returning true keeps the enumeration going, and null is returned if
            // no child qualifies.
            User32.EnumChildWindows(hostProcess.MainWindowHandle, delegate (IntPtr hwnd, IntPtr param) {
                Process c = Process.GetProcessById(User32.GetProcessId(hwnd));
                if (c.ProcessName != UWPHost) {
                    realProcess = c;
                }
                return true;
            }, IntPtr.Zero);
            return realProcess;
        } catch { return null; }
    }

    public static string RemoveExtension(string pn) {
        if (!pn.EndsWith(".exe", System.StringComparison.OrdinalIgnoreCase)) return pn;
        // Drops the last four characters, so "Code.EXE" becomes "Code". Names without the suffix
        // are returned unchanged.
        return pn.Remove(pn.Length - 4);
    }

    // Typical input: "processname.exe" and "processname", not "processname.app" or similar.
    public static bool RunningProcessEquals(string process) {
        return RunningProcessEquals(ForegroundProcessName, process);
    }

    // Typical input: "processname.exe" and "processname", not "processname.app" or similar.
    public static bool RunningProcessEquals(string process, string otherProcess) {
        // A null name never matches, not even another null.
        if (process == null || otherProcess == null) return false;

        string a = RemoveExtension(process);
        string b = RemoveExtension(otherProcess);

        return a.Equals(b, System.StringComparison.OrdinalIgnoreCase);
    }

    public static bool ProcessExists(string target) {
        return Process.GetProcessesByName(RemoveExtension(target)).Any();
    }
}
