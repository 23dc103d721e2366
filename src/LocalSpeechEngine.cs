using System;

/// <summary>
/// Stand-in for the ElevenLabs speech output (VoiceService.ElevenLabs in SpeechQueue), a paid cloud service that
/// cannot be had here. Every synthesis fails, which SpeechQueue shows through its own error message.
/// </summary>
internal class LocalSpeechEngine : IResourceLoader
{
    public bool IsWav => false;

    public byte[] LoadBytes(string text)
    {
        throw new NotSupportedException("ElevenLabs speech output is not available in this build.");
    }
}
