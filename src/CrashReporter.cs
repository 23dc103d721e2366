/*
 * Catches unhandled exceptions from the WPF dispatcher and the AppDomain, turns each into a text
 * report and either writes and sends it or shows a message instead. Initialize must run first: it
 * stores the sender, folder and file cap, then hooks both event sources. Both handlers go through
 * HandleException, which blocks nested calls with a static flag, and then ProcessException, which
 * runs on the UI thread. There it drops known noise, shows messages for a broken framework
 * install, out-of-memory or a full disk, or saves and sends the report. It closes the app when the
 * error is terminating or repeats the previous report.
 */
using Ixrelio.Common.Enums;
using Jaldenex;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xaml;

class CrashReporter
    {
    /// <summary>
    /// Report and Send fall back to AppEnvironment.CrashReportsFolder when Initialize has not set
    /// this.
    /// </summary>
    private static string reportsFolder;
    /// <summary>
    /// Cap on saved report files; CleanupOldReports trims to maxReports - 1 before each new file is
    /// written, so the folder ends at maxReports.
    /// </summary>
    private static int maxReports;

    /// <summary>
    /// Used both to name new files and to pick files for cleanup, so only files with this extension
    /// count toward the cap.
    /// </summary>
    private const string ReportExtension = ".txt";
    
    /// <summary>
    /// The dispatcher hook needs Application.Current; if no WPF application exists yet, only the
    /// AppDomain handler is attached.
    /// </summary>
    public static void Initialize(ReportSender sender, string folder, int maxCount)
        {
        reportSender = sender;
        reportsFolder = folder;
        maxReports = maxCount;
        SubscribeDispatcher();
        SubscribeDomain();
        }

    /// <summary>
    /// Saves a report of an error caught in one of the helper processes (hooks, browser host,
    /// setup). It holds no program state, so it never builds AppBootstrap's services.
    /// </summary>
    public static void Report(string source, Exception error)
        {
        try
            {
            // The catch-all keeps a failing report from throwing back into the caller; nothing is
            // sent, only a file is written.
            reportsFolder = reportsFolder ?? AppEnvironment.CrashReportsFolder;
            // The source goes on its own first line, and the description is built without the
            // "FATAL " prefix.
            WriteReportFile(source + Environment.NewLine + DescribeException(error, false));
            }
        catch { }
        }

    /// <summary>Saves a ready report and sends it when the report sender is set up.</summary>
    public static void Send(string report)
        {
        // The report text is saved exactly as given, without environment info, and old files are
        // not trimmed on this path.
        reportsFolder = reportsFolder ?? AppEnvironment.CrashReportsFolder;
        WriteReportFile(report);
        // Without Initialize there is no sender, so the report is only written to disk.
        if (reportSender != null) SendReport(report);
        }

    private static void SubscribeDomain()
        {
        AppDomain domain = AppDomain.CurrentDomain;
        // IsTerminating is passed on so that a fatal error takes the save-and-close path.
        if (domain != null) domain.UnhandledException += (s, e) => HandleException(e.ExceptionObject as Exception, e.IsTerminating);
        }

    private static void SubscribeDispatcher()
        {
        Application application = Application.Current;
        if (application != null) application.DispatcherUnhandledException += (s, e) =>
            {
            COMException comException = e.Exception as COMException;
            // Setting Handled stops WPF from ending the process; this one error code is dropped
            // before any report is built.
            if (comException != null && comException.ErrorCode == -2147221040)
                {
                e.Handled = true;
                return; // ignore clipboard exceptions
                }
            HandleException(e.Exception, false);
            // After reporting, the error is marked handled so the app keeps running unless
            // ProcessException closes it.
            e.Handled = true;
            };
        }

    private static void HandleException(Exception error, bool isTerminating)
        {
        // An exception raised while reporting returns here at once instead of starting another
        // report.
        if (isHandling) return;
        isHandling = true;
        ProcessException(error, isTerminating);
        isHandling = false;
        }

    /// <summary>
    /// The filters check the full exception text before any duplicate check. For example, text
    /// holding TargetInvocationException, FileNotFoundException and ".dll" shows the
    /// corrupted-framework message and is never saved.
    /// </summary>
    private static void ProcessException(Exception error, bool isTerminating) => AppEnvironment.RunOnUiThread(async () =>
        {
        string report = DescribeException(error, isTerminating);
        string text = error.ToString();
        if (text.Contains("ITaskbarList.HrInit")) return;
        // All three groups must match: a wrapper exception, a load failure, and an assembly or DLL
        // reference.
        if ((text.Contains("TargetInvocationException") || text.Contains("TypeInitializationException")) && (text.Contains("FileNotFoundException") || text.Contains("FileLoadException") || text.Contains("DllNotFoundException")) && (text.Contains("PublicKeyToken=") || text.Contains(".dll")))
            {
            string message = ResourceExtensions.GetResource("_NETFrameworkCorrupted");
            AppBootstrap.Messenger.Notify(message, NotificationType.Error, 2);
            AppBootstrap.Notifier.Notify(message, NotificationType.Error, 2);
            return;
            }
        if (error is COMException && text.Contains("DUCE.Channel.SyncFlush"))
            {
            // The app closes with no report saved.
            AppHost.Close(); // WPF bug
            return;
            }
        if (!string.IsNullOrWhiteSpace(report))
            {
            // Only the first 100 characters of the bare description are compared. Two errors whose
            // description starts the same way count as a repeat: the second closes the app and
            // saves nothing, because SaveAndShutdown(null) skips the save.
            if (lastReport != null && lastReport.Take(100).SequenceEqual(report.Take(100)))
                {
                SaveAndShutdown(null); // ignore duplicate
                return;
                }
            // The bare description is stored before the environment header and log are added, so
            // the next comparison is like with like.
            lastReport = report;
            report = GetEnvironmentInfo() + report + GetRecentLog();
            }
        // On out-of-memory the report is not saved: the message is shown, the 2000 ms delay runs,
        // then the app closes.
        if (error is OutOfMemoryException)
            {
            try
                {
                    {
                    string message = ResourceExtensions.GetResource("_OutOfMemoryException");
                    AppBootstrap.Messenger.Notify(message, NotificationType.Error, 2);
                    AppBootstrap.Notifier.Notify(message, NotificationType.Error, 2);
                    await Task.Delay(2000);
                    }
                }
            catch { }
            AppHost.Close();
            }
        else if (IsDiskFull(error))
            {
            try
                {
                    {
                    string message = ResourceExtensions.GetResource("_DiskIsFull");
                    AppBootstrap.Messenger.Notify(message, NotificationType.Error, 2);
                    AppBootstrap.Notifier.Notify(message, NotificationType.Error, 2);
                    await Task.Delay(2000);
                    }
                }
            catch { }
            AppHost.Exit();
            }
        else
            {
            // Non-terminating errors are saved, sent and shown to the user while the app keeps
            // running; terminating ones are saved and sent, then the app closes.
            if (!isTerminating)
                {
                SaveReport(report);
                NotifyReportSent(error);
                }
            else
                SaveAndShutdown(report);
            }
        }, DispatcherPriority.Normal);

    /// <summary>
    /// Logs the full exception text, but the popup shows only the localized message; failures are
    /// swallowed so this step cannot raise a new unhandled exception.
    /// </summary>
    private static void NotifyReportSent(Exception error)
        {
        try
            {
            AppBootstrap.Logger.Log(ResourceExtensions.GetResource("_UnknownErrorOccuredAndSentToServer") + ": " + error, NotificationType.Error, LogLevel.Normal);
            AppBootstrap.Messenger.Notify(ResourceExtensions.GetResource("_UnknownErrorOccuredAndSentToServer"), NotificationType.Error, 10, null, false);
            }
        catch { }
        }

    private static ReportSender reportSender;

    /// <summary>
    /// Description of the last report, used only for the duplicate check.
    /// </summary>
    private static string lastReport;

    private static bool isHandling;

    /// <summary>
    /// Called with null, SaveReport returns at once, so only the close happens.
    /// </summary>
    private static void SaveAndShutdown(string report)
        {
        SaveReport(report);
        AppHost.Close();
        }

    /// <summary>
    /// Returns the focused element's type name, with its DataContext type in parentheses when one
    /// is set, e.g. "TextBox(SomeViewModel)"; returns null when nothing is focused or the lookup
    /// throws.
    /// </summary>
    private static string GetFocusedElementInfo()
        {
        try
            {
            IInputElement element = FocusManager.GetFocusedElement(AppEnvironment.MainWindow);
            if (element != null)
                {
                object context = (element as FrameworkElement)?.DataContext;
                if (context != null) return element.GetType().Name + "(" + context.GetType().Name + ")";
                return element.GetType().Name;
                }
            }
        catch { }
        return null;
        }

    /// <summary>
    /// The email is included only when a user is signed in; the tab index is followed by its
    /// localized tab text. Any failure, such as an index past the tab list, yields an empty string.
    /// </summary>
    private static string GetUserState()
        {
        try
            {
            string focused = GetFocusedElementInfo();
            int selectedTab = AppBootstrap.SettingsRoot.Device.State.SelectedTab;
            return (AppBootstrap.UserSession.User != null ? (AppBootstrap.UserSession.Email ?? "") : "") + "; SelectedTab: " + selectedTab + "(" + ResourceExtensions.GetResource(MainWorkspace.Instance.Tabs[selectedTab].Text) + ")" + (focused != null ? "; FocusedElement: " + focused : "");
            }
        catch { return ""; }
        }

    /// <summary>
    /// Header layout: version, user and machine on the first line; OS, bitness and core count on
    /// the second; user state on the third; then a blank line.
    /// </summary>
    public static string GetEnvironmentInfo()
        {
        try
            {
            return "*" + AppEnvironment.Version + "* " + Environment.UserName + " " + Environment.MachineName + Environment.NewLine +
                Environment.OSVersion.VersionString + " " + (Environment.Is64BitOperatingSystem ? "x64" : "x86") + " " + Environment.ProcessorCount + " cores" + Environment.NewLine + GetUserState() + Environment.NewLine + Environment.NewLine;
            }
        catch { return ""; }
        }

    /// <summary>
    /// XAML errors get their line and position in front of the usual text.
    /// </summary>
    private static string FormatException(Exception error)
        {
        try
            {
            XamlException xamlException = error as XamlException;
            if (xamlException != null) return "Line: " + xamlException.LineNumber + "; Position: " + xamlException.LinePosition + "; " + error;
            }
        catch { }
        return error.ToString();
        }

    /// <summary>
    /// Uses the same layout as the dispatcher path, but with no duplicate check and no FATAL
    /// marker.
    /// </summary>
    public static string BuildCrashReport(Exception error)
        {
        return GetEnvironmentInfo() + DescribeException(error, false) + GetRecentLog();
        }

    /// <summary>
    /// Walks the InnerException chain and adds each one under a "--Inner Exception:" header. A
    /// TargetInvocationException that wraps a FileNotFoundException yields two blocks. It returns
    /// null if anything throws, which ProcessException treats as an empty report.
    /// </summary>
    private static string DescribeException(Exception error, bool isTerminating)
        {
        try
            {
            string text = (isTerminating ? "FATAL " : "") + FormatException(error);
            while (error.InnerException != null)
                {
                error = error.InnerException;
                text += Environment.NewLine + Environment.NewLine + "--Inner Exception:" + Environment.NewLine + FormatException(error);
                }
            return text;
            }
        catch { return null; }
        }

    private static string GetRecentLog()
        {
        try
            {
            string text = Environment.NewLine + "Log:" + Environment.NewLine;
            // Only the last 50 log entries are appended.
            foreach (NotificationLogEntry entry in AppBootstrap.Logger.Logs.TakeLast(50))
                text += entry.Text + Environment.NewLine;
            return text;
            }
        catch { return ""; }
        }

    /// <summary>
    /// Files are sorted by name and the first ones deleted, so the oldest go first only if the
    /// timestamp in the name sorts in date order. With maxReports 10 and 12 files, 12 - 10 + 1 = 3
    /// are deleted, leaving 9 before the new one is written.
    /// </summary>
    private static void CleanupOldReports()
        {
        try
            {
            string[] files = Directory.GetFiles(reportsFolder).Where(f => f.EndsWith(ReportExtension)).OrderBy(f => f).ToArray();
            if (files.Length > maxReports - 1)
                {
                for (int i = 0; i < files.Length - maxReports + 1; i++)
                    Try.DeleteFile(files[i]);
                }
            }
        catch { }
        }

    private static void SaveReport(string report)
        {
        // A blank report skips cleanup, writing and sending together.
        if (string.IsNullOrWhiteSpace(report)) return;
        CleanupOldReports();
        WriteReportFile(report);
        SendReport(report);
        }

    private static void WriteReportFile(string report)
        {
        if (report == null) return;
        try
            {
            AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
            // The name is the assembly name, "Crash.", the version and the timestamp; a second
            // report with the same timestamp string overwrites the first.
            string fileName = assemblyName.Name + "Crash." + assemblyName.Version + "." + DateTime.Now.ToFileName() + ReportExtension;
            File.WriteAllText(Path.Combine(reportsFolder, fileName), report);
            }
        catch { }
        }

    private static void SendReport(string report)
        {
        try
            {
            // Wait blocks the calling thread until the upload ends; any failure, including a null
            // sender, is swallowed.
            reportSender.SendCrashLog(report).Wait();
            }
        catch { }
        }

    private static bool IsDiskFull(Exception error)
        {
        // Only these two HResult values count as a full disk; other IO errors go through normal
        // reporting.
        return error.HResult == -2147024857 || error.HResult == -2147024784;
        }
    }
