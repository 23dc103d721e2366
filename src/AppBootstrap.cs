/*
 * Holds the application's shared services as static singletons and wires them together. Every
 * field is constructed by its initializer, in declaration order, before the static constructor
 * body runs. The constructor then calls each service's Initialize or Configure in an order that
 * lets later calls read settings and services set up earlier. The static constructor runs once, on
 * the first access to any static member, so touching any property triggers the whole wiring.
 * StartBackgroundServices then starts four services concurrently, and Stop halts speech, submits
 * session statistics and saves settings on exit.
 */
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ixrelio.Processing.Engine.Commands.Voice.Text.Service;

internal static class AppBootstrap
{
    /// <summary>
    /// Field initializers only construct objects; none is usable until the static constructor has
    /// initialized it, and a few services are handed references to others before those are
    /// initialized.
    /// </summary>
    private static readonly Logger logger = new NotificationLog();
    private static readonly ImageLoader imageLoader = new ImageLoader();
    private static readonly INotifier messenger = new WorkerPool(3);
    /// <summary>
    /// Declared as INotifier but created as NotificationSink, which the static constructor casts
    /// back to for its Initialize call.
    /// </summary>
    private static readonly INotifier notifier = new NotificationSink();

    private static readonly DeviceStateTracker deviceState = new DeviceStateTracker();
    private static readonly DataCache dataStore = new DataCache();

    private static readonly LocalizationManager localization = new LocalizationManager();
    private static readonly SettingsManager settingsRoot = new SettingsManager();

    private static readonly SessionStatisticsReporter sessionStatistics = new SessionStatisticsReporter();
    private static readonly ServerApi apiClient = new ServerApi(AppEnvironment.BaseUrl, "http://203.0.113.10/");

    private static readonly KeyValueStore keyValueStore = new KeyValueStore();
    private static readonly UpdateManager updateManager = new UpdateManager();
    private static readonly UserSession userSession = new UserSession();
    private static readonly PackStore packStore = new PackStore();

    private static readonly PublicationLoader publicationLoader = new PublicationLoader();
    private static readonly BrowserTransport browserTransport = new BrowserTransport();
    private static readonly AudioHost audioInput = new AudioHost();

    /// <summary>
    /// One AudioConfig instance is shared by AudioInput and CommandDispatcher, so both see the same
    /// capture settings.
    /// </summary>
    private static readonly AudioConfig audioConfig = new AudioCapture(16000, 16, 1, 40, 4);

    private static readonly CommandDispatcher commandDispatcher = new CommandDispatcher();

    /// <summary>
    /// The same SpeechQueue is handed to AnswerResponder, CommandDispatcher, BrowserClient and
    /// IntentRouter, so they all queue speech through one object, and Stop halts it with one
    /// StopAll call.
    /// </summary>
    private static readonly SpeechQueue voiceOutput = new SpeechQueue();
    private static readonly ClipboardViewModel clipboard = new ClipboardViewModel();

    private static readonly PackDragDropController dragDropController = new PackDragDropController();

    private static readonly CommandRegistry commandRegistry = new CommandRegistry();
    private static readonly CommandIndex commandIndex = new CommandIndex();
    private static readonly CommandProcessor commandProcessor = new CommandProcessor();
    private static readonly VoiceTextTyper voiceTextTyper = new VoiceTextTyper();

    private static readonly AnswerResponder questionAnswerBot = new AnswerResponder();
    private static readonly PhraseProcessor phraseProcessor = new PhraseProcessor();
    private static readonly IntentRouter intentRouter = new IntentRouter();
    private static readonly PhraseMatcher phraseMatcher = new PhraseMatcher();

    /// <summary>
    /// Typed as ICommandRunner; the static constructor casts it to ModeManagerImpl to initialize
    /// it, which works because this initializer creates that type.
    /// </summary>
    private static readonly ICommandRunner modeManager = new ModeManagerImpl();
    private static readonly HooksServiceClient hooks = new HooksServiceClient();

    private static readonly ReportSender reportSender = new ReportSender();
    private static readonly ContextTracker contextTracker = new ContextTracker();

    private static readonly BrowserClient browserClient = new BrowserClient();
    /// <summary>
    /// Typed as ExecutionContext; the instance is a PlainTextFormatter, cast back for Initialize
    /// and later used by AnswerResponder to resolve reply text.
    /// </summary>
    private static readonly ExecutionContext textFormatter = new PlainTextFormatter();
    private static readonly ReminderService reminderService = new ReminderService();
    private static readonly AutoCompleteBehavior autoComplete = new AutoCompleteBehavior();
    private static readonly ConfigLoader configLoader = new ConfigLoader();
    private static readonly DiagnosticsLogger diagnosticsLogger = new DiagnosticsLogger();

    /// <summary>
    /// Read-only accessors over the fields above; since the fields are readonly, the instances
    /// never change after type initialization.
    /// </summary>
    public static Logger Logger { get => logger; }

    public static ImageLoader ImageLoader { get => imageLoader; }

    public static INotifier Messenger { get => messenger; }

    public static INotifier Notifier { get => notifier; }

    public static DeviceStateTracker DeviceState { get => deviceState; }

    public static DataCache DataStore { get => dataStore; }

    public static LocalizationManager Localization { get => localization; }

    public static SettingsManager SettingsRoot { get => settingsRoot; }

    public static SessionStatisticsReporter SessionStatistics { get => sessionStatistics; }

    public static ServerApi ApiClient { get => apiClient; }

    public static KeyValueStore KeyValueStore { get => keyValueStore; }

    public static UpdateManager UpdateManager { get => updateManager; }

    public static UserSession UserSession { get => userSession; }

    public static PackStore PackStore { get => packStore; }

    public static PublicationLoader PublicationLoader { get => publicationLoader; }

    public static BrowserTransport BrowserTransport { get => browserTransport; }

    public static AudioHost AudioInput { get => audioInput; }

    public static AudioConfig AudioConfig { get => audioConfig; }

    public static CommandDispatcher CommandDispatcher { get => commandDispatcher; }

    public static SpeechQueue VoiceOutput { get => voiceOutput; }

    public static ClipboardViewModel Clipboard { get => clipboard; }

    public static PackDragDropController DragDropController { get => dragDropController; }

    public static CommandRegistry CommandRegistry { get => commandRegistry; }

    public static CommandIndex CommandIndex { get => commandIndex; }

    public static CommandProcessor CommandProcessor { get => commandProcessor; }

    public static VoiceTextTyper VoiceTextTyper { get => voiceTextTyper; }

    public static AnswerResponder QuestionAnswerBot { get => questionAnswerBot; }

    public static PhraseProcessor PhraseProcessor { get => phraseProcessor; }

    public static IntentRouter IntentRouter { get => intentRouter; }

    public static PhraseMatcher PhraseMatcher { get => phraseMatcher; }

    public static ICommandRunner ModeManager { get => modeManager; }

    public static HooksServiceClient Hooks { get => hooks; }

    public static ReportSender ReportSender { get => reportSender; }

    public static ContextTracker ContextTracker { get => contextTracker; }

    public static BrowserClient BrowserClient { get => browserClient; }

    public static ExecutionContext TextFormatter { get => textFormatter; }

    public static ReminderService ReminderService { get => reminderService; }

    public static AutoCompleteBehavior AutoComplete { get => autoComplete; }

    public static ConfigLoader ConfigLoader { get => configLoader; }

    public static DiagnosticsLogger DiagnosticsLogger { get => diagnosticsLogger; }

    /// <summary>
    /// An exception thrown here leaves AppBootstrap unusable: the runtime rethrows a
    /// TypeInitializationException on every later access to any of its members.
    /// </summary>
    static AppBootstrap()
    {
        // ImageLoader and KeyValueStore depend only on ApiClient and folder paths, so they can be
        // set up before settings exist.
        ImageLoader.Initialize(ApiClient, Logger, AppEnvironment.ImagesFolder);

        KeyValueStore.Initialize(AppEnvironment.ResourcesFolder, ApiClient);

        // SettingsRoot must be initialized this early because most later calls pass one of its
        // sections, starting with Device.Main on the next line.
        SettingsRoot.Initialize(Logger, Path.Combine(AppEnvironment.DataFolder, "Save.json"), Path.Combine(AppEnvironment.DataFolder, "DeviceSettings.json"), AppEnvironment.SaveBackupsFolder);

        UpdateManager.Initialize(SettingsRoot.Device.Main, ApiClient, Messenger, Logger);

        // UserSession and PackStore refer to each other. UserSession receives the
        // PackStore instance before that instance has been initialized on the next line.
        UserSession.Initialize(Messenger, SettingsRoot, ApiClient, PackStore);

        // PackStore and PublicationLoader receive the same RefreshInterval.
        PackStore.Initialize(UserSession, Messenger, ApiClient, SettingsRoot, AppEnvironment.RefreshInterval, Logger);

        // PublicationLoader needs UserSession and PackStore, so it follows both.
        PublicationLoader.Configure(UserSession, PackStore, Messenger, ApiClient, AppEnvironment.RefreshInterval, Logger, BrowserTransport);

        ((NotificationSink)Notifier).Initialize(SettingsRoot, Messenger);

        DeviceState.Initialize(SettingsRoot.Device.State);

        ((PlainTextFormatter)TextFormatter).Initialize(SettingsRoot.Data, VariableRegistry.AllVariables);

        // AutoComplete attaches to the formatter only after the formatter has been initialized
        // with the data settings and variables.
        AutoComplete.Attach(TextFormatter);

        // VoiceOutput, then AudioInput, then CommandDispatcher: the dispatcher receives both of
        // the others, already initialized.
        VoiceOutput.Initialize(ApiClient, SettingsRoot.Recognition, SettingsRoot.Speech, Messenger, Notifier, Logger);

        AudioInput.Initialize(AudioConfig, new DeviceMonitor(Logger), SettingsRoot.Device.Audio, Notifier, Logger);

        CommandDispatcher.Initialize(AudioInput, AudioConfig, VoiceOutput, SettingsRoot.Speech, SettingsRoot.Recognition, Logger);

        // SettingsRoot.Data is the section shared by CommandIndex, DragDropController, the
        // formatter and ReminderService.
        CommandIndex.SetPackSource(SettingsRoot.Data);

        Clipboard.Initialize(SettingsRoot, Messenger, Logger);

        DragDropController.SetSettings(SettingsRoot.Data);

        // Hooks receives VoiceTextTyper here, before that instance is initialized further down.
        Hooks.Initialize(SettingsRoot.Speech, SettingsRoot.User, VoiceTextTyper, CommandDispatcher, Notifier, Logger);

        ReportSender.Initialize(UserSession, Logger);

        ContextTracker.Initialize(Logger);


        // CommandProcessor receives VoiceTextTyper and SessionStatistics before either is initialized
        // below. Keep that in mind before moving these lines.
        CommandProcessor.Initialize(ModeManager, SettingsRoot, SessionStatistics, BrowserTransport, CommandDispatcher, CommandIndex, TextFormatter, VoiceTextTyper, CommandRegistry);

        VoiceTextTyper.Initialize(CommandDispatcher, SettingsRoot, SessionStatistics);

        // The responder gets the User settings section as its experience settings and
        // TextFormatter as the context that resolves reply text; CommandIndex was given its pack
        // source earlier.
        QuestionAnswerBot.Initialize(SessionStatistics, CommandIndex, VoiceOutput, SettingsRoot.User, TextFormatter, Notifier);

        // The runners are passed in this order: CommandProcessor, then QuestionAnswerBot, then
        // VoiceTextTyper.
        PhraseProcessor.Initialize(Notifier, PhraseMatcher, new ITaskRunner[] { CommandProcessor, QuestionAnswerBot, VoiceTextTyper });

        // SessionStatistics is initialized only after several services already hold a reference to it.
        SessionStatistics.Initialize(ApiClient, UserSession, SettingsRoot);


        // DataStore depends only on KeyValueStore, the Device.Progress section and the logger.
        DataStore.Initialize(KeyValueStore, SettingsRoot.Device.Progress, Logger);

        BrowserClient.Configure(BrowserTransport, VoiceOutput, Logger);

        // ReminderService and IntentRouter both receive ModeManager before it is initialized two
        // calls later.
        ReminderService.Initialize(ModeManager, SettingsRoot.Data, Logger);

        // IntentRouter and ModeManager reference each other: IntentRouter gets ModeManager here,
        // and ModeManager gets IntentRouter on the next line.
        IntentRouter.Initialize(BrowserClient, SettingsRoot, SessionStatistics, VoiceOutput, CommandProcessor, PhraseMatcher, PhraseProcessor, TextFormatter, Notifier, ModeManager);

        ((ModeManagerImpl)ModeManager).Initialize(IntentRouter, TextFormatter, ReminderService);

        // ConfigLoader is wired last because it depends on PhraseProcessor and ModeManager
        // being fully set up.
        ConfigLoader.Initialize(PhraseProcessor, Notifier, ModeManager, UserSession, ApiClient, SettingsRoot.Main, Logger);
    }

    /// <summary>
    /// Each lambda has a statement body that discards any value its call returns, so a task
    /// completes when its call returns and any Task a call hands back is not awaited; WhenAll
    /// completes when all four have, and a synchronous exception in one faults the returned task.
    /// </summary>
    public static Task StartBackgroundServices()
    {
        return Task.WhenAll(new[]
        {
            Task.Run(() => { Hooks.StartHooksAsync(); }),
            Task.Run(() => { BrowserClient.Connect(); }),
            Task.Run(() => { ConfigLoader.Load(); }),
            Task.Run(() => { UpdateManager.VerifyInstalledVersion(); })
        });
    }

    /// <summary>
    /// The stop path, run when the application exits: stops any speech and saves the device and
    /// program settings.
    /// </summary>
    public static void Stop()
    {
        // Speech is stopped first, before statistics are sent and settings written.
        VoiceOutput.StopAll();
        // Statistics are sent while online only; a failure must not keep the settings from being saved.
        try { SessionStatistics.SubmitSession(); } catch (System.Exception e) { Logger.Log(e, LogLevel.Extended); }
        // Device settings are written before the global settings.
        SettingsRoot.SaveDeviceSettings();
        SettingsRoot.SaveGlobalSettings();
    }
}
