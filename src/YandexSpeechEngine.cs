using System;
using Jaldenex;

/// <summary>
/// Speech output through Yandex SpeechKit (VoiceService.Yandex in SpeechQueue): the text is sent with the key,
/// language, voice and mood of the recognition settings, and the service answers the speech as WAV.
/// </summary>
internal class YandexSpeechEngine : IResourceLoader
{
    /// <summary>The SpeechKit voices; RecognitionSettings defaults to the third.</summary>
    public static readonly string[] Voices = { "jane", "oksana", "alyss", "omazh", "zahar", "ermil" };

    /// <summary>The SpeechKit emotions; RecognitionSettings defaults to the first.</summary>
    public static readonly string[] Moods = { "neutral", "good", "evil" };

    /// <summary>The service address; -localSite (AppEnvironment.ResetBaseUrl) points it at the local site.</summary>
    public static string ServiceUrl = "https://tts.voicetech.yandex.net/";

    public bool IsWav => true;

    public byte[] LoadBytes(string text)
    {
        // The settings SpeechQueue checked before it created this engine, read as GoogleTextToSpeech reads them.
        var settings_ = AppBootstrap.SettingsRoot.Recognition;
        var url = ServiceUrl + "generate?format=wav"
            + "&lang=" + Uri.EscapeDataString(settings_.YandexLanguage ?? "")
            + "&speaker=" + Uri.EscapeDataString(settings_.YandexVoice ?? "")
            + "&emotion=" + Uri.EscapeDataString(settings_.YandexMood ?? "")
            + "&key=" + Uri.EscapeDataString(settings_.YandexSpeechKitKey)
            + "&text=" + Uri.EscapeDataString(text);

        // An error status (a refused key) throws WebException, which SpeechQueue reports.
        using (var client = new WebClientEx(10))
            return client.DownloadData(url);
    }
}
