using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ixrelio.Common.Enums;
using Ixrelio.Secure;

/// <summary>
/// Streams microphone audio over a web socket. A short delay after Complete keeps the connection
/// open, so a quick Start can reuse it.
/// </summary>
internal class SpeechStreamingSession : IDisposable, IAudioSink
{
    private CancellationTokenSource cancellation;
    private RecordingSession session;
    private Guid phraseId;
    private string lastText;

    /// <summary>
    /// Destructor.
    /// </summary>
    public void Dispose()
    {
        try
        {
            this.Stop();
        }
        catch (Exception ex)
        {
            AppBootstrap.Logger.Log(ex, LogLevel.Normal);
        }
    }

    private readonly TimeSpan stopDelay = TimeSpan.FromMilliseconds(3000);

    /// <summary>
    /// Starts the recognition.
    /// </summary>
    public async void RunSession()
    {
        // Kept in locals, so a later Start that replaces the fields does not change which session
        // or client this run cleans up.
        var session = this.session;
        WebSocketClient client = null;

        try
        {
            var cts = this.cancellation = new CancellationTokenSource();
            client = new WebSocketClient(ClientId);
            session.IsSendingData = true;

            var info = await client.ConnectAndSendAsync(cts.Token)
                                   .ConfigureAwait(false);

            session.Log(info, NotificationType.Trace, LogLevel.Verbose);

            // Not awaited: receiving runs alongside the send loop below, and both stop on the same
            // cancellation token.
            this.ReadResponses(client, session);

            while (!cts.IsCancellationRequested)
            {
                byte[] bytes = await this.audioQueue.DequeueAsync(cts.Token)
                           .ConfigureAwait(false);

                // Checked again after the wait, so audio is not sent once cancellation has
                // happened.
                if (cts.IsCancellationRequested)
                    break;

                await client.SendBinaryAsync(bytes, cts.Token)
                    .ConfigureAwait(false);
            }
        }
        catch (WebSocketException e)
        {
            session.Log(e.WebSocketErrorCode.ToString() + Daa.lN(1) + e, NotificationType.Error, LogLevel.Normal);
            session.SetCommandStatus(CommandStatus.ErrorConnectingToServer);
        }
        catch (PlatformNotSupportedException)
        {
            session.Log(ResourceExtensions.GetResource(Daa.lN(3)), NotificationType.Error, LogLevel.Normal);
            session.SetCommandStatus(CommandStatus.ErrorConnectingToServer);
        }
        catch (OperationCanceledException) { }
        catch (Exception e)
        {
            session.Log(e, LogLevel.Normal);
            session.SetCommandStatus(CommandStatus.ErrorConnectingToServer);
        }
        finally
        {
            client?.Close();
            session.IsSendingData = false;
        }
    }

    private readonly AsyncQueue<byte[]> audioQueue = new AsyncQueue<byte[]>();

    /// <summary>
    /// Start listening to the remote recognition host.
    /// </summary>
    /// <param name="client"></param>
    /// <param name="session"></param>
    private async void ReadResponses(WebSocketClient client, RecordingSession session)
    {
        try
        {
            session.IsReceivingData = true;
            // A new phrase id per connection, so interim updates are not grouped with phrases from
            // an earlier connection.
            this.phraseId = Guid.NewGuid();
            this.lastText = null;

            var token = this.cancellation.Token;

            while (!token.IsCancellationRequested)
            {
                string message = await client.ReceiveTextAsync(token);

                this.session.SetCommandStatus(CommandStatus.ReceivedResponse);

                string text;

                try
                {
                    text = JsonConvert.DeserializeObject<ResponseEnvelope>(message)
                        ?.Data.Text?.Trim();
                }
                catch
                {
                    // A message that does not parse is skipped and the connection stays open.
                    continue;
                }

                session.Log(Daa.lN(4) + (text ?? Daa.lN(5)), NotificationType.Trace, LogLevel.Verbose);

                // An empty text marks the end of a phrase: the last interim text is sent as final,
                // once only, because lastText is then cleared.
                if (string.IsNullOrWhiteSpace(text))
                {
                    if (!string.IsNullOrWhiteSpace(this.lastText))
                    {
                        text = this.lastText;
                        this.lastText = null;

                        AppBootstrap.PhraseProcessor.Save(new PendingPhrase(text, true, session));
                    }
                }
                // The result might be different from the last one
                else if (this.lastText != text && this.isStopped)
                {
                    this.phraseId = Guid.NewGuid();

                    AppBootstrap.PhraseProcessor.Save(new PendingPhrase(this.lastText = text, false, session)
                    {
                        Id = this.phraseId
                    });
                }
            }
        }
        catch (OperationCanceledException) { }
        catch (WebSocketException ex)
        {
            session.Log(Daa.lN(2) + ex.WebSocketErrorCode.ToString(), NotificationType.Error, LogLevel.Normal);

            // If the socket fails mid-phrase, the last interim text is still sent as final so it
            // is not lost.
            if (!string.IsNullOrWhiteSpace(this.lastText))
            {
                AppBootstrap.PhraseProcessor.Save(new PendingPhrase(this.lastText, true, session));
            }
        }
        catch (Exception ex)
        {
            session.Log(ex, LogLevel.Normal);
        }
        finally
        {
            session.IsReceivingData = false;
        }
    }

    /// <summary>
    /// Static, so every session uses the same client id for the whole process run.
    /// </summary>
    public static Guid ClientId = Guid.NewGuid();

    private bool isStopped = true;

    public void Write(byte[] bytes)
    {
        if (this.isStopped)
            return;

        this.audioQueue.Enqueue(bytes);
    }

    /// <summary>
    /// Stops something.
    /// </summary>
    public void SendSilence()
    {
        for (int i = 0; i < 50; i++)
        {
            this.Write(AudioSilence.Chunk);
        }
    }

    public void Start(RecordingSession session)
    {
        this.session = session;
        this.isStopped = false;

        // when already listening
        if (this.cancellation != null && this.stopTimer != null && !this.cancellation.IsCancellationRequested)
        {
            this.stopTimer.Cancel();
        }
        else
        {
            // Otherwise any old run is cancelled; Stop sets isStopped, so it is cleared again
            // before starting.
            this.Stop();
            this.isStopped = false;
            this.RunSession();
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
        this.StopAfterDelay();
    }

    /// <summary>
    /// Waits for 3 seconds before really stopping ws
    /// </summary>
    private CancellationTokenSource stopTimer;

    /// <summary>
    /// The socket is cancelled after stopDelay (3000 ms) unless Start cancels stopTimer first; the
    /// catch swallows that cancellation.
    /// </summary>
    private async void StopAfterDelay()
    {
        var cts = this.cancellation;

        if (cts == null || cts.IsCancellationRequested)
            return;

        this.stopTimer = new CancellationTokenSource();

        try
        {
            await Task.Delay(this.stopDelay, this.stopTimer.Token)
                .ConfigureAwait(false);

            cts.Cancel();
        }
        catch { }

        this.stopTimer = null;
    }

    /// <summary>
    /// Stops output.
    /// </summary>
    public void Stop()
    {
        this.isStopped = true;

        this.cancellation?.Cancel();
    }

    [JsonObject(MemberSerialization.OptIn)]
    private class ResponseEnvelope
    {
        [JsonProperty("data")]
        public ResultPayload Data { get; set; }
    }

    [JsonObject(MemberSerialization.OptIn)]
    private class ResultPayload
    {
        private string text;

        [JsonProperty("text")]
        public string Text
        {
            get => text;
            set => text = value;
        }
    }
}
