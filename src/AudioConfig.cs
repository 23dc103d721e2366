internal interface AudioConfig
{
    /// <summary>
    /// Takes a plain int, and this interface sets no range for progress.
    /// </summary>
    void SetProgress(int progress);
    void Cancel();

    /// <summary>The capture format: samples per second, bits per sample and channels.</summary>
    int SampleRate { get; }
    int BitsPerSample { get; }
    int Channels { get; }
    /// <summary>Length of one capture buffer in milliseconds, and how many buffers the device cycles.</summary>
    int BufferMilliseconds { get; }
    int BufferCount { get; }
}
