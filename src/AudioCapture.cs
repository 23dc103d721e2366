/// <summary>
/// The microphone format shared by the capture and the recognizers: AppBootstrap builds it as
/// 16 kHz, 16-bit, mono in 40 ms buffers, four of them cycling, which is what the recognizers expect
/// (Bing's samplerate=16000, the offline recognizer's 16000/16/1 PCM, AudioSilence's 40 ms chunk).
/// It also holds the progress of the current recording, which SetProgress sets and Cancel clears.
/// </summary>
internal class AudioCapture : AudioConfig
{
    public AudioCapture(int sampleRate, int bitsPerSample, int channels, int bufferMilliseconds, int bufferCount)
    {
        SampleRate = sampleRate;
        BitsPerSample = bitsPerSample;
        Channels = channels;
        BufferMilliseconds = bufferMilliseconds;
        BufferCount = bufferCount;
    }

    public int SampleRate { get; }

    public int BitsPerSample { get; }

    public int Channels { get; }

    public int BufferMilliseconds { get; }

    public int BufferCount { get; }

    public int Progress { get; private set; }

    public bool IsCancelled { get; private set; }

    public void SetProgress(int progress)
    {
        Progress = progress;
        IsCancelled = false;
    }

    public void Cancel()
    {
        Progress = 0;
        IsCancelled = true;
    }
}
