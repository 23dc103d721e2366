namespace Ixrelio.Common.Enums
{
    /// <summary>
    /// Speech service used for recognition or text-to-speech. Settings keep the numeric value;
    /// RecognitionSettings starts text-to-speech at 4 (Windows).
    /// </summary>
    public enum VoiceService
    {
        Google,
        Microsoft,
        Yandex,
        Acapela,
        Windows,
        Offline,
        Amazon,
        IBM,
        Baidu,
        Azure,
        ElevenLabs,
        Silero
    }
}
