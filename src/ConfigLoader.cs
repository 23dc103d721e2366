using System;
using System.Threading.Tasks;
using Ixrelio.Secure;
using Newtonsoft.Json;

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
    private ServerApi server;
    private MainData mainData;
    private Logger logger;
    private bool isPolling;

    public void Initialize(PhraseProcessor phraseProcessor, INotifier notifier, ICommandRunner commandRunner, UserSession session, ServerApi server, MainData mainData, Logger logger)
    {
        this.phraseProcessor = phraseProcessor;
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
    /// Hands each phrase waiting on the server to the phrase processor; returns how many arrived.
    /// </summary>
    public int ReceivePhrases()
    {
        var phrases = TakePhrases();
        foreach (var phrase in phrases)
        {
            var recording = new RecordingSession();
            recording.SetStatus(RecordingStatus.ReceivedFromExternalSource);
            phraseProcessor.Save(new PendingPhrase(phrase, true, recording));
        }
        return phrases.Length;
    }

    /// <summary>
    /// The phrases typed on this device's page since the last call (the server hands each out
    /// once); a failed request is logged, gives none and is tried again on the next round.
    /// </summary>
    public string[] TakePhrases()
    {
        try
        {
            return JsonConvert.DeserializeObject<string[]>(server.GetWebSourcePhrases(mainData.ConnectKey)) ?? new string[0];
        }
        catch (Exception e)
        {
            logger.Log(e, LogLevel.Verbose);
            return new string[0];
        }
    }
}
