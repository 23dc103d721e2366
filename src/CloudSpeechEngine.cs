using System;

/// <summary>
/// Stand-in for the Silero speech output (VoiceService.Silero in SpeechQueue), a neural speech service that
/// cannot be had here. Every synthesis fails, which SpeechQueue shows through its own error message.
/// </summary>
internal class CloudSpeechEngine : IResourceLoader
{
    public bool IsWav => false;

    public byte[] LoadBytes(string text)
    {
        throw new NotSupportedException("Silero speech output is not available in this build.");
    }
}
