using System;

/// <summary>
/// Stand-in for the Yandex SpeechKit speech output, a paid cloud service that cannot be had here.
/// It keeps the voice and mood lists the settings offer and reports every synthesis as failed, which
/// SpeechQueue shows through its own error message.
/// </summary>
internal class YandexSpeechEngine : IResourceLoader
{
    /// <summary>The SpeechKit voices; RecognitionSettings defaults to the third.</summary>
    public static readonly string[] Voices = { "jane", "oksana", "alyss", "omazh", "zahar", "ermil" };

    /// <summary>The SpeechKit emotions; RecognitionSettings defaults to the first.</summary>
    public static readonly string[] Moods = { "neutral", "good", "evil" };

    public bool IsWav => false;

    public byte[] LoadBytes(string text)
    {
        throw new NotSupportedException("Yandex SpeechKit speech output is not available in this build.");
    }
}
