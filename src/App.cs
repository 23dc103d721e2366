using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Ixrelio.Secure;

/// <summary>
/// The start. Main reads the switches and hands each to its owner; without a helper-process switch
/// it takes the single-instance mutex, loads the resources, builds AppBootstrap's services, shows
/// MainWindow with its splash and starts the background jobs.
/// </summary>
public class App : AppHost
{
    /// <summary>How long a restarted instance waits for the old one to release the mutex.</summary>
    private static readonly TimeSpan RestartWait = TimeSpan.FromSeconds(30);

    /// <summary>Held while the program runs; the hooks and browser-host processes watch it.</summary>
    private static Mutex instanceMutex;

    private readonly string phrase;

    private App(string phrase)
    {
        this.phrase = phrase;
    }

    [STAThread]
    public static void Main(string[] args)
    {
        AssemblyResolver.Register();
        AppEnvironment.InitializePaths();
        AppEnvironment.EnsureFolders();
        AppEnvironment.DetectEnvironment();

        var switches = new StartSwitches
        {
            LocalSite = AppEnvironment.ResetBaseUrl,
            Log = () => AppEnvironment.IsVerboseLog = true,
            Restarted = () => AppEnvironment.IsRestarted = true,
            Hooks = HooksService.Start,
            Handler = RunWatchdog,
            Uninstall = SetupManager.Uninstall,
            NativeHost = NativeMessagingHost.Run
        };
        if (!switches.Run(args))
            return;

        if (!TakeInstanceMutex())
            return;

        // The status overlay refuses to close, so the program ends with its main window.
        var app = new App(switches.Phrase) { ShutdownMode = ShutdownMode.OnMainWindowClose };
        app.LoadResources();
        SetupManager.EnsureInstallLocation(args);
        app.Run();
    }

    /// <summary>The performance watchdog runs in its own process, on a plain AppHost for its dialog.</summary>
    private static void RunWatchdog()
    {
        var app = new AppHost { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        // The dialog's brushes; PerformanceWatchdog.Start loads its strings.
        app.Resources.MergedDictionaries.Add(new ThemeDictionary());
        PerformanceWatchdog.Start(app);
        app.Run();
    }

    /// <summary>
    /// One program instance at a time. A restarted instance waits for the old one to end; a mutex
    /// left by a killed instance counts as free.
    /// </summary>
    private static bool TakeInstanceMutex()
    {
        instanceMutex = MemoryPipe.Main.Get();
        try
        {
            return instanceMutex.WaitOne(AppEnvironment.IsRestarted ? RestartWait : TimeSpan.Zero);
        }
        catch (AbandonedMutexException)
        {
            return true;
        }
    }

    private void LoadResources()
    {
        Bootstrap.InitializeLocalization();
        var theme = new ThemeDictionary();
        Resources.MergedDictionaries.Add(theme);
        // The saved light or dark palette, once OnStartup runs (AppBootstrap is built on the UI thread there).
        Startup += (s, e) => theme.Load();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // The first touch of AppBootstrap builds every service, here on the UI thread (the
        // WorkerPool takes this thread's dispatcher), before the maintenance loop can touch it.
        CrashReporter.Initialize(AppBootstrap.ReportSender, AppEnvironment.CrashReportsFolder, 10);
        AppEnvironment.LogStartup();
        PerformanceWatchdog.Serve(AppBootstrap.UserSession);
        Jaldenex.Try.StartProcess(AppEnvironment.ExecutablePath, AppEnvironment.HandlerArgument);
        // The index expands phrases with the word variations kept from the last start.
        WordVariationStore.LoadWordVariationsAsync().Wait();
        // The saved settings are loaded, and their commands indexed, before any window can save them.
        bool isLoaded = Bootstrap.LoadSettings(AppBootstrap.SettingsRoot, AppBootstrap.CommandIndex, AppBootstrap.Logger);

        var window = new MainWindow();
        AppEnvironment.MainWindow = window;
        MainWindow = window;
        window.Show();
        StatusWindow.Follow(AppBootstrap.SettingsRoot.Main);
        // A Save.json that does not load is kept: the window says so instead of building the workspace.
        if (!isLoaded)
        {
            window.Content = new SettingsLoadFailControl();
            return;
        }

        // The splash is drawn first; the workspace and its pages are built after it.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
        {
            window.AddContentPanel();
            window.RemoveSplash();
            AppBootstrap.StartBackgroundServices();
            // The data files DataCache keeps: dictation's word variations and the speech services' languages,
            // read once DataCache has fetched them (on a first start they are not there before).
            AppBootstrap.DataStore.Installed.ContinueWith(t =>
            {
                WordVariationStore.LoadWordVariationsAsync();
                AppBootstrap.Localization.LoadLanguagesAsync();
            });
            if (phrase != null)
                HandlePhrase(phrase);
        }));
    }

    /// <summary>A phrase given with -phrase goes through the phrase processor like a recognized one.</summary>
    private static void HandlePhrase(string text)
    {
        RecordingSession session = AppBootstrap.DiagnosticsLogger.CreateRecordingSession();
        session.SetStatus(RecordingStatus.ReceivedFromCommandLineArgs);
        AppBootstrap.PhraseProcessor.Save(new PendingPhrase(text, true, session));
    }

    protected override void OnExit(ExitEventArgs e)
    {
        AppBootstrap.Stop();
        instanceMutex?.ReleaseMutex();
        base.OnExit(e);
    }
}
