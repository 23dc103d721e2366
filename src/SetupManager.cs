/*
 * Installs, updates, restarts and uninstalls the application on disk. EnsureInstallLocation moves
 * a copy run from elsewhere into the Program Files (x86) folder, either directly when elevated or
 * by relaunching elevated. Install then writes shortcuts and an uninstall entry. ApplyUpdate
 * replaces the executable with one unpacked from a downloaded archive and keeps the old file to
 * roll back. Install, Uninstall, ApplyUpdate and RestartApplication stop other running instances
 * first so their files can be replaced or removed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Jaldenex;
using NanoZip;

internal class SetupManager
{
    /// <summary>
    /// Used only to recognise a declined elevation prompt in Uninstall, together with the native
    /// cancel code below.
    /// </summary>
    private const int ERROR_ACCESS_DENIED = -2147467259;
    private const int ERROR_CANCELLED = 1223;

    public const string ShortcutFileName = "Ixrelio.lnk";

    public const string AppFolderName = "Ixrelio";

    public const string AppExeName = "Ixrelio.exe";

    public const string OldExeName = "IxrelioOld.exe";

    public const string UpdateArchiveName = "IxrelioUpdate.zip";

    public const string UninstallRegistryPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + AppFolderName;

    public static void EnsureInstallLocation(string[] args)
    {
        var programFilesDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), AppFolderName);
        var appPath = Path.Combine(programFilesDir, AppExeName);

        // Removes the backup left by an earlier ApplyUpdate.
        Delete(Path.Combine(AppEnvironment.InstallFolder, OldExeName));

        // Nothing happens when the app already runs from the install path. From elsewhere, an
        // installed copy with the same version is left alone. Otherwise an elevated process
        // installs itself, and an unelevated administrator is asked to confirm, but only for a
        // first install, before the app relaunches elevated. Other users keep running in place.
        if (appPath != AppEnvironment.ExecutablePath)
        {
            if (File.Exists(appPath) && FileVersionInfo.GetVersionInfo(appPath).ProductVersion == AppEnvironment.Version)
                return;

            if (AppEnvironment.IsAdministrator)
                Install(appPath, programFilesDir);
            else if (AppEnvironment.IsInAdminGroup)
            {
                if (!File.Exists(appPath))
                    if (new ConfirmDialog().ShowDialog() != true)
                    {
                        AppHost.Close();
                        return;
                    }

                AppHost.RunElevated("", null, AppHost.Close);
            }
        }
    }

    /// <summary>
    /// If the user declines the elevation prompt for removing the folder, the method returns
    /// quietly; the finally block closes the application in every case, including that return.
    /// </summary>
    public static void Uninstall()
    {
        var programFilesDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), AppFolderName);

        try
        {
            Try.DeleteFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), ShortcutFileName));
            Try.DeleteFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), ShortcutFileName));
            MainData.SetAutostart(false);
            using (var uninstallKey = Registry.CurrentUser.OpenSubKey(UninstallRegistryPath))
                if (uninstallKey != null)
                    Registry.CurrentUser.DeleteSubKey(UninstallRegistryPath);
            Try.DeleteFile(Path.Combine(AppEnvironment.BrowserFolder, Ixrelio.Common.Enums.WebBrowserType.Chrome + "Manifest.json"));
            Try.DeleteFile(Path.Combine(AppEnvironment.BrowserFolder, Ixrelio.Common.Enums.WebBrowserType.Chromium + "Manifest.json"));

            KillRunningInstances();

            // The removal waits a few seconds, so this process, run from that folder, has ended first.
            Process.Start(new ProcessStartInfo { Arguments = "/C timeout /T 3 /NOBREAK >nul & rmdir /S /Q \"" + programFilesDir + "\"", WindowStyle = ProcessWindowStyle.Hidden, CreateNoWindow = true, FileName = "cmd.exe", UseShellExecute = true, Verb = "runas" });
        }
        catch (Win32Exception ex) when (ex.ErrorCode == ERROR_ACCESS_DENIED && ex.NativeErrorCode == ERROR_CANCELLED)
        {
            return;
        }
        catch (Exception ex)
        {
            LogException(ex);
        }
        finally
        {
            AppHost.Close();
        }
    }

    public static bool ApplyUpdate() // Возвращает true - если перезапуск
    {
        string oldExePath = Path.Combine(AppEnvironment.InstallFolder, OldExeName);
        string updateArchivePath = Path.Combine(AppEnvironment.DataFolder, UpdateArchiveName);

        // An archive under 50 * 1024 = 51,200 bytes is treated as broken and discarded without
        // touching the executable. A missing archive skips this check; decompression then fails,
        // and the size check below restores the old file.
        if (File.Exists(updateArchivePath) && new FileInfo(updateArchivePath).Length < 50 * 1024)
        {
            Try.DeleteFile(updateArchivePath);

            return false;
        }

        KillRunningInstances();
        // Moving the current executable aside frees its name for the unpacked file and keeps a
        // copy for rollback.
        Try.MoveFile(AppEnvironment.ExecutablePath, oldExePath);

        try
        {
            Zip.Decompress(updateArchivePath, AppEnvironment.ExecutablePath);
            Try.DeleteFile(updateArchivePath);
        }
        catch
        {
            Try.DeleteFile(updateArchivePath);
        }

        // A missing or undersized result is replaced by the backup, and the method returns false.
        if (!File.Exists(AppEnvironment.ExecutablePath) || new FileInfo(AppEnvironment.ExecutablePath).Length < 50 * 1024)
        {
            Try.DeleteFile(AppEnvironment.ExecutablePath);
            Try.MoveFile(oldExePath, AppEnvironment.ExecutablePath);

            return false;
        }

        // Returns true only when the unpacked file reports a different ProductVersion than the
        // backup.
        return FileVersionInfo.GetVersionInfo(AppEnvironment.ExecutablePath).ProductVersion != FileVersionInfo.GetVersionInfo(oldExePath).ProductVersion;
    }

    private static void Install(string appPath, string programFilesDir)
    {
        try
        {
            if (appPath == AppEnvironment.ExecutablePath)
                return;

            if (!Directory.Exists(programFilesDir))
                Try.CreateDirectoryIfNotExists(programFilesDir);

            KillRunningInstances();
            // If the delete or the move throws, the method returns with no shortcuts or registry
            // entry written.
            try
            {
                if (File.Exists(appPath)) File.Delete(appPath);
                File.Move(AppEnvironment.ExecutablePath, appPath);
            }
            catch { return; }

            // Later steps and other code read these paths, so they must follow the moved file.
            AppEnvironment.ExecutablePath = appPath;
            AppEnvironment.InstallFolder = programFilesDir;

            CreateShortcutIfMissing(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), ShortcutFileName), appPath, programFilesDir);
            CreateShortcutIfMissing(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), ShortcutFileName), appPath, programFilesDir);

            // The uninstall entry goes under the current user's hive, and its uninstall command is
            // this executable with -uninstall.
            using var regKey = Registry.CurrentUser.CreateSubKey(UninstallRegistryPath);
            regKey.SetValue("DisplayIcon", appPath + ",0");
            regKey.SetValue("DisplayName", AppFolderName);
            regKey.SetValue("DisplayVersion", AppEnvironment.Version);
            regKey.SetValue("InstallLocation", programFilesDir);
            // The size is stored in kilobytes; for example, a 3,145,728-byte file gives 3072.
            regKey.SetValue("EstimatedSize", new FileInfo(appPath).Length / 1024, RegistryValueKind.DWord);
            regKey.SetValue("NoModify", 1, RegistryValueKind.DWord);
            regKey.SetValue("NoRepair", 1, RegistryValueKind.DWord);
            regKey.SetValue("Publisher", "Sample Publisher");
            regKey.SetValue("Version", AppEnvironment.Version);
            regKey.SetValue("UninstallString", appPath + " -uninstall");
        }
        catch (Exception ex)
        {
            LogException(ex);
        }
    }

    public static void CreateShortcutIfMissing(string path, string appPath, string dir)
    {
        try
        {
            if (!File.Exists(path) && File.Exists(appPath))
                WshShortcut.Create(path, appPath, dir, AppFolderName, appPath);
        }
        catch (Exception ex)
        {
            LogException(ex);
        }
    }

    public static void LogException(Exception ex)
    {
        CrashReporter.Report("Setup", ex);
    }

    public static void RestartApplication()
    {
        KillRunningInstances();
        Try.StartProcess(AppEnvironment.ExecutablePath, "-restarted");
        AppHost.Close();
    }

    /// <summary>
    /// Matches by process name, skips the current process, and ignores any process that cannot be
    /// killed.
    /// </summary>
    public static void KillRunningInstances()
    {
        var current = Process.GetCurrentProcess().Id;

        foreach (var process in Process.GetProcessesByName(AppFolderName))
        {
            if (process.Id != current)
            {
                try
                {
                    process.Kill();
                }
                catch { }
            }
        }
    }

    private static void Delete(string path)
    {
        if (File.Exists(path))
            Try.DeleteFile(path);
    }
}
