using System;
using System.Net;
using System.Threading;

/// <summary>
/// Base of a recognition request sent over HTTP: the web request and the cancellation that ends
/// its audio upload. Complete ends the upload, so the request sends what is queued and reads the
/// answer; Dispose also aborts the request.
/// </summary>
internal abstract class SpeechRequestBase : IDisposable
{
    protected HttpWebRequest request_;

    protected readonly CancellationTokenSource cancellation_ = new CancellationTokenSource();

    /// <summary>No more audio will come: the upload stops once the queued audio is sent.</summary>
    public void Complete()
    {
        this.cancellation_.Cancel();
    }

    public virtual void Dispose()
    {
        this.cancellation_.Cancel();

        try
        {
            this.request_?.Abort();
        }
        catch
        {
            // ignored
        }
    }
}
