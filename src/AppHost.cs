using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Jaldenex;

/// <summary>
/// The program's Application: closing, exiting, and starting the program again elevated. App
/// derives from it and holds the start.
/// </summary>
public class AppHost : Application
{
    /// <summary>The Win32 code of a UAC prompt the user refused.</summary>
    private const int ErrorCancelled = 1223;

    /// <summary>
    /// Shuts the application down through its dispatcher, so OnExit runs and the settings are
    /// saved. Before the main window is up (the install check at the start, the helper processes)
    /// there is nothing to save, and the process ends at once.
    /// </summary>
    public static void Close()
    {
        Application application = Current;
        if (application == null || AppEnvironment.MainWindow == null)
            Exit();
        application.Dispatcher.Invoke(application.Shutdown);
    }

    /// <summary>Ends the process at once, without the shutdown work.</summary>
    public static void Exit()
    {
        Environment.Exit(0);
    }

    /// <summary>
    /// Deletes the executable an earlier update left behind, so the update about to be applied can
    /// move the running executable to that name.
    /// </summary>
    public static void DeleteUpdateFiles()
    {
        Try.DeleteFile(Path.Combine(AppEnvironment.InstallFolder, SetupManager.OldExeName));
    }

    /// <summary>
    /// Starts the program again as administrator with the given arguments and closes this instance.
    /// onCancelled runs when the user refuses the UAC prompt, onFailed on any other failure.
    /// </summary>
    public static async Task RestartAsync(string arguments, Action onCancelled, Action onFailed)
    {
        try
        {
            await Task.Run(() => StartElevated(arguments));
            Close();
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == ErrorCancelled)
        {
            onCancelled?.Invoke();
        }
        catch (Exception)
        {
            onFailed?.Invoke();
        }
    }

    /// <summary>
    /// Starts the program as administrator with the given arguments; onStarted runs once it has
    /// started, onCancelled when the user refuses the UAC prompt.
    /// </summary>
    public static void RunElevated(string arguments, Action onCancelled, Action onStarted)
    {
        try
        {
            StartElevated(arguments);
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == ErrorCancelled)
        {
            onCancelled?.Invoke();
            return;
        }
        onStarted?.Invoke();
    }

    private static void StartElevated(string arguments)
    {
        Process.Start(new ProcessStartInfo(AppEnvironment.ExecutablePath, arguments) { UseShellExecute = true, Verb = "runas" });
    }
}
