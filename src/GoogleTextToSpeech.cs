using System;
using System.IO;
using System.Net;
using System.Text;
using Ixrelio.Common.Enums;

internal class GoogleTextToSpeech : IResourceLoader
{
    private const string UnusualTrafficMessage = "Our systems have detected unusual traffic from your computer network.";
    private const string SynthesizeUrlFormat = "https://www.google.com/speech-api/v2/synthesize?enc=mpeg&client=chromium&key={0}&text={1}&lang={2}";

    /// <summary>
    /// Always false as shown, whatever the settings are.
    /// </summary>
    public bool IsEnabled()
    {
        return false;
    }

    public bool IsWav => false;

    public string Language => Daa.lN(32) + AppBootstrap.SettingsRoot.Recognition.GoogleRecognitionLanguage;

    public byte[] LoadBytes(string text)
    {
        // A cached result for the same text, service and language is returned without any network
        // request.
        byte[] cachedMp3 = VoiceCache.Load(text, VoiceService.Google, this.Language);

        if (cachedMp3 != null)
            return cachedMp3;

        try
        {
            // Choose the URL for the provider & language
            var url = string.Format(Daa.lN(33), Daa.lN(34), Uri.EscapeDataString(text), AppBootstrap.SettingsRoot.Global.Recognition.GoogleRecognitionLanguage);

            // Retrieve the speech output
            var destination = new MemoryStream();
            // The 10000 is passed along with the URL; the response body is copied fully into
            // memory before caching.
            var request = Jaldenex.WPF.WebRequestEx.Create(url, Daa.lN(35), 10000);

            request.UserAgent = Daa.lN(36);
            request.GetResponse().GetResponseStream()?.CopyTo(destination);

            // Cache the response
            var mp3 = destination.ToArray();

            // Only a successful download is cached; a failure throws before this line, so errors
            // are never stored.
            VoiceCache.Store(text, mp3, VoiceService.Google, Language);

            return mp3;
        }
        catch (WebException ex)
        {
            var stream = ex.Response?.GetResponseStream();

            // The error body is read to tell a throttling page apart from other failures; this
            // becomes UnusualTrafficException, and anything else is rethrown unchanged.
            if (stream != null &&
                new StreamReader(stream, Encoding.UTF8).ReadToEnd().Contains(Daa.lN(37)))
            {
                throw new UnusualTrafficException();
            }
            else
            {
                // Unknown error. Rethrow
                throw;
            }
        }
    }
}

internal class UnusualTrafficException : Exception { }
