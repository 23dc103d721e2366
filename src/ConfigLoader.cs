using System;
using System.Threading.Tasks;
using Ixrelio.Secure;
using NanoJson;

/// <summary>
/// The remote "web source" phrase input: phrases typed on a web page (ConnectionURL, opened in any
/// browser) reach the server under this device's connect key, and this class fetches them and hands
/// them to PhraseProcessor as final phrases, as if they had been spoken.
/// </summary>
internal class ConfigLoader
{
    /// <summary>How often the server is asked for new phrases.</summary>
    public static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);

    private PhraseProcessor phraseProcessor;
    private INotifier notifier;
    private ICommandRunner commandRunner;
    private UserSession session;
    private ServerApi server;
    private MainData mainData;
    private Logger logger;
    private bool isPolling;

    public void Initialize(PhraseProcessor phraseProcessor, INotifier notifier, ICommandRunner commandRunner, UserSession session, ServerApi server, MainData mainData, Logger logger)
    {
        this.phraseProcessor = phraseProcessor;
        this.notifier = notifier;
        this.commandRunner = commandRunner;
        this.session = session;
        this.server = server;
        this.mainData = mainData;
        this.logger = logger;
    }

    /// <summary>The address of this device's web-source page, shown in the settings to be copied.</summary>
    public string ConnectionURL
    {
        get
        {
            if (string.IsNullOrEmpty(mainData.ConnectKey))
                GenerateConnectionKey();
            return server.GetWebSourceUrl(mainData.ConnectKey);
        }
    }

    /// <summary>Gives the device a new key; the page at the old address no longer reaches it.</summary>
    public void GenerateConnectionKey()
    {
        mainData.ConnectKey = Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Makes sure the device has a key and starts asking the server for phrases every
    /// PollInterval; returns at once, and a second call starts nothing more.
    /// </summary>
    public void Load()
    {
        if (string.IsNullOrEmpty(mainData.ConnectKey))
            GenerateConnectionKey();
        if (isPolling)
            return;
        isPolling = true;
        PollAsync();
    }

    private async void PollAsync()
    {
        while (true)
        {
            await Task.Run(() => ReceivePhrases());
            await Task.Delay(PollInterval);
        }
    }

    /// <summary>
    /// Fetches the phrases waiting on the server and hands each to the phrase processor; returns
    /// how many arrived. A failed request is logged and tried again on the next round.
    /// </summary>
    public int ReceivePhrases()
    {
        string[] phrases;
        try
        {
            phrases = JsonConvert.DeserializeObject<string[]>(server.GetWebSourcePhrases(mainData.ConnectKey));
        }
        catch (Exception e)
        {
            logger.Log(e, LogLevel.Verbose);
            return 0;
        }
        if (phrases == null)
            return 0;
        foreach (var phrase in phrases)
        {
            var recording = new RecordingSession();
            recording.SetStatus(RecordingStatus.ReceivedFromExternalSource);
            phraseProcessor.Save(new PendingPhrase(phrase, true, recording));
        }
        return phrases.Length;
    }
}
