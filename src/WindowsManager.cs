/*
 * Finds processes by name without extension, as Process.GetProcessesByName expects. It then acts
 * on the first one that has a main window: showing, hiding, minimizing or maximizing it. Processes
 * without a main window handle are skipped, and each method returns false when none qualifies or
 * no process matches. TryShowWindow also raises and activates the window, and can launch the
 * executable once.
 */
using System;
using System.Diagnostics;

public static class WindowsManager {
    public static bool TryShowWindow(string target, bool startIfNotFound = true) {
        Process[] procs = Process.GetProcessesByName(target);
        foreach (Process proc in procs) {
            IntPtr hWnd = proc.MainWindowHandle;

            if (hWnd != IntPtr.Zero) {
                // The current placement picks the command. A minimized window is restored, a
                // maximized one is asked to maximize so it keeps that state, and any other window
                // is simply shown.
                switch (User32.GetWindowPlacement(hWnd).showCmd) {
                    case User32.ShowWindowCommands.Minimized:
                        User32.ShowWindowAsync(hWnd, User32.ShowWindowCommands.RESTORE);
                        break;

                    case User32.ShowWindowCommands.Maximized:
                        User32.ShowWindowAsync(hWnd, User32.ShowWindowCommands.MAXIMIZE);
                        break;
                    default:
                        // For the target "skype" only, the process's own executable is started
                        // again before the show request.
                        if (target.Equals("skype", StringComparison.OrdinalIgnoreCase)) {
                            Process.Start(proc.MainModule.FileName);
                        }
                        User32.ShowWindowAsync(hWnd, User32.ShowWindowCommands.SHOW);
                        break;
                }
                // Raising, focusing and activating follow the show request in every branch.
                User32.BringWindowToTop(hWnd);
                User32.SetForegroundWindow(hWnd);
                User32.SetActiveWindow(hWnd);
                return true;
            } else if (startIfNotFound && procs.Length == 1) {
                try {
                    Process.Start(proc.MainModule.FileName);
                    return TryShowWindow(target, false);
                } catch { }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Hides the first matching main window.
    /// </summary>
    public static bool TryHideWindow(string target) {
        foreach (Process proc in Process.GetProcessesByName(target)) {
            IntPtr hWnd = proc.MainWindowHandle;

            if (hWnd != IntPtr.Zero) {
                User32.ShowWindowAsync(hWnd, User32.ShowWindowCommands.HIDE);
                return true;
            }
        }

        return false;
    }

    public static bool TryMinimizeWindow(string target) {
        foreach (Process proc in Process.GetProcessesByName(target)) {
            IntPtr hWnd = proc.MainWindowHandle;

            if (hWnd != IntPtr.Zero) {
                User32.ShowWindowAsync(hWnd, User32.ShowWindowCommands.MINIMIZED);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Unlike the hide and minimize variants, this also brings the window to the top and activates
    /// it.
    /// </summary>
    public static bool TryMaximizeWindow(string target) {
        foreach (Process proc in Process.GetProcessesByName(target)) {
            IntPtr hWnd = proc.MainWindowHandle;

            if (hWnd != IntPtr.Zero) {
                User32.ShowWindowAsync(hWnd, User32.ShowWindowCommands.MAXIMIZE);
                User32.BringWindowToTop(hWnd);
                User32.SetForegroundWindow(hWnd);
                User32.SetActiveWindow(hWnd);
                return true;
            }
        }

        return false;
    }
}
