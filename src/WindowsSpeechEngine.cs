using System.IO;
using System.Speech.Synthesis;

/// <summary>
/// Speech output through the voices installed in Windows (System.Speech): the text is spoken into a
/// WAV stream with the voice chosen in the recognition settings (WindowsVoice).
/// </summary>
internal class WindowsSpeechEngine : IResourceLoader
{
    public bool IsWav => true;

    /// <summary>The installed voice to speak with; null speaks with the default voice.</summary>
    protected virtual string VoiceName => AppBootstrap.SettingsRoot.Recognition.WindowsVoice;

    public byte[] LoadBytes(string text)
    {
        using (var synthesizer = new SpeechSynthesizer())
        using (var stream = new MemoryStream())
        {
            string voice = VoiceName;
            if (!string.IsNullOrWhiteSpace(voice))
                synthesizer.SelectVoice(voice);

            synthesizer.SetOutputToWaveStream(stream);
            synthesizer.Speak(text);
            synthesizer.SetOutputToNull();

            return stream.ToArray();
        }
    }
}
