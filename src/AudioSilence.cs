/// <summary>
/// Silent audio in the capture format (16 kHz, 16-bit mono). Recognizers write it after an
/// utterance so the service hears the end of speech.
/// </summary>
internal static class AudioSilence
{
    /// <summary>One 40 ms capture buffer of zero samples: 16000 × 2 bytes × 0.04 s = 1280 bytes.</summary>
    public static readonly byte[] Chunk = new byte[1280];
}
