using System;

/// <summary>
/// Extends IDisposable, so each sink needs Dispose once its owner is done.
/// </summary>
internal interface IAudioSink : IDisposable
{
    void Write(RecordingSession p0);
    void Flush();
    void Stop();
    void Append(byte[] p0);
    void Reset();
}
