using System;

/// <summary>
/// Stand-in for the Acapela speech output (VoiceService.Acapela in SpeechQueue), a paid cloud service that
/// cannot be had here. Every synthesis fails, which SpeechQueue shows through its own error message.
/// </summary>
internal class AcapelaSpeechEngine : IResourceLoader
{
    public bool IsWav => false;

    public byte[] LoadBytes(string text)
    {
        throw new NotSupportedException("Acapela speech output is not available in this build.");
    }
}
