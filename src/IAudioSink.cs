/*
 * Declares a disposable sink that is started with a RecordingSession, takes raw byte chunks
 * through Write, and offers Complete, Stop and SendSilence.
 */
using System;

internal interface IAudioSink : IDisposable
{
    void Start(RecordingSession session);
    void Write(byte[] bytes);
    void Complete();
    void Stop();
    void SendSilence();
}
