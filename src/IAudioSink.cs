using System;

/// <summary>
/// Extends IDisposable, so each sink needs Dispose once its owner is done.
/// </summary>
internal interface IAudioSink : IDisposable
{
    void Start(RecordingSession p0);
    void Write(byte[] p0);
    void Complete();
    void Stop();
    void SendSilence();
}
