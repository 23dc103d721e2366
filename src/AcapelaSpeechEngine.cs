using System.Collections.Specialized;
using Jaldenex;

/// <summary>
/// Speech output through the Acapela voice service (VoiceService.Acapela in SpeechQueue): the text is posted with
/// the account login, application, password and voice of the recognition settings, and the service answers the
/// speech as WAV.
/// </summary>
internal class AcapelaSpeechEngine : IResourceLoader
{
    /// <summary>The service address; -localSite (AppEnvironment.ResetBaseUrl) points it at the local site.</summary>
    public static string ServiceUrl = "https://vaas.acapela-group.com/";

    public bool IsWav => true;

    public byte[] LoadBytes(string text)
    {
        // The settings SpeechQueue checked before it created this engine, read as GoogleTextToSpeech reads them.
        var settings_ = AppBootstrap.SettingsRoot.Recognition;
        var form = new NameValueCollection
        {
            { "prot_vers", "2" },
            { "cl_login", settings_.AcapelaLogin },
            { "cl_app", settings_.AcapelaApp },
            { "cl_pwd", settings_.AcapelaPass },
            { "req_voice", settings_.AcapelaVoice },
            { "req_text", text },
            { "req_snd_type", "WAV" },
            // STREAM: the answer is the sound itself, not a link to it.
            { "req_asw_type", "STREAM" }
        };

        // An error status (refused credentials) throws WebException, which SpeechQueue reports.
        using (var client = new WebClientEx(10))
            return client.UploadValues(ServiceUrl + "Services/Synthesizer", form);
    }
}
