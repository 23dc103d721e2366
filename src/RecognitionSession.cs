using System;
using System.Threading.Tasks;

/// <summary>
/// Wraps one live recognition request. Start, Write, Finish and Stop share isStopped, so audio
/// written before Start or after Finish/Stop is dropped.
/// </summary>
internal class RecognitionSession : IDisposable, IAudioSink
{
    private BingRecognitionRequest request;
    private RecordingSession session;
    private bool isStopped = true;
    public TaskCompletionSource<bool> CloseSignal = new TaskCompletionSource<bool>();

    /// <summary>
    /// Destructor.
    /// </summary>
    public void Dispose()
    {
        try
        {
            this.Stop();
            this.request?.Dispose();
        }
        catch (Exception ex)
        {
            AppBootstrap.Logger.Log(ex, LogLevel.Normal);
        }
    }

    /// <summary>
    /// Starts the async recognition.
    /// </summary>
    public async void RunSession()
    {
        // async void: exceptions cannot reach the caller, so every failure has to be caught and
        // reported here.
        try
        {
            // A fresh signal per run, because a TaskCompletionSource completes only once; Stop on
            // an earlier run would otherwise end this one at once.
            this.CloseSignal = new TaskCompletionSource<bool>();
            var request = new BingRecognitionRequest(this.session);
            this.request = request;

            // Ends when sending finishes or when Finish/Stop sets the signal, whichever comes
            // first.
            await Task.WhenAny(request.SendAudioAsync(), this.CloseSignal.Task);

            request.Complete();
        }
        catch (Exception ex)
        {
            AppBootstrap.Logger.Log(ex, LogLevel.Normal);
        }
    }

    public void Start(RecordingSession session)
    {
        this.session = session;
        this.isStopped = false;
        this.RunSession();
    }

    /// <summary>
    /// Sends bytes to recognition. Could be also audio data.
    /// </summary>
    /// <param name="bytes"></param>
    public void Write(byte[] bytes)
    {
        // Writes are ignored while stopped, so chunks arriving after Finish never reach a request
        // that is closing.
        if (this.isStopped)
            return;

        try
        {
            this.request?.QueueAudioChunk(bytes);
        }
        catch
        {

        }
    }

    /// <summary>
    /// Stops something.
    /// </summary>
    public void Complete()
    {
        if (this.isStopped)
            return;

        this.isStopped = true;
        this.CloseSignal.TrySetResult(true);
    }

    /// <summary>
    /// Drops the recording: the queued audio is discarded and the request aborted, so nothing is
    /// recognized (Complete, in contrast, sends it).
    /// </summary>
    public void Stop()
    {
        this.isStopped = true;
        this.request?.Dispose();
        this.CloseSignal.TrySetResult(true);
    }

    /// <summary>
    /// Feeds empty audio data to sender.
    /// </summary>
    public void SendSilence()
    {
        // Fifty writes of AudioSilence.Chunk (2 s); each one passes the isStopped check separately.
        for (int i = 0; i < 50; i++)
        {
            this.Write(AudioSilence.Chunk);
        }
    }
}
