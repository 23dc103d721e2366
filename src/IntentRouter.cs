/// <summary>
/// The services a running command reaches: the browser, the settings, the statistics, the speech
/// output, the command processor, the phrase pipeline, the variables and the notifications.
/// ModeManagerImpl executes command steps through it.
/// </summary>
internal class IntentRouter
{
    public BrowserClient Browser { get; private set; }

    public SettingsManager Settings { get; private set; }

    public SessionStatisticsReporter Statistics { get; private set; }

    public SpeechQueue Speech { get; private set; }

    public CommandProcessor Commands { get; private set; }

    public PhraseMatcher Matcher { get; private set; }

    public PhraseProcessor Phrases { get; private set; }

    public INotifier Notifier { get; private set; }

    public void Initialize(BrowserClient browser, SettingsManager settings, SessionStatisticsReporter statistics, SpeechQueue speech,
        CommandProcessor commands, PhraseMatcher matcher, PhraseProcessor phrases, ExecutionContext context, INotifier notifier, ICommandRunner runner)
    {
        Browser = browser;
        Settings = settings;
        Statistics = statistics;
        Speech = speech;
        Commands = commands;
        Matcher = matcher;
        Phrases = phrases;
        Notifier = notifier;
    }
}
