using System;
using System.IO.Pipes;
using System.Threading.Tasks;

/// <summary>
/// The app's end of a typed pipe to a helper process: it serves the pipe, waits for the helper
/// (an ArgumentPipe) to connect, and after the helper closes waits for the next one. Received
/// lines reach the handler as T; sends wait until a helper is connected. Used by HooksServiceClient
/// with the "-hooks" process on pipe IxrelioHookService.
/// </summary>
internal class IpcClient<T> : PipeEndpoint
{
    private NamedPipeServerStream Server => (NamedPipeServerStream)pipe;

    public IpcClient(string name, Action<T> onMessage) : base(name, true, PipeMessage.Receiver(onMessage))
    {
        pipe = new NamedPipeServerStream(ID, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        WaitForConnection();
    }

    public Task Send(object message)
    {
        return SendAsync(PipeMessage.Format(message));
    }

    private async void WaitForConnection()
    {
        try
        {
            await Server.WaitForConnectionAsync(CancelSource.Token).ConfigureAwait(false);
            State = ConnectionState.Connected;
            ConnectionTask.TrySetResult(true);
            StartReading();
        }
        // Disposed or cancelled while waiting.
        catch { }
    }

    /// <summary>
    /// Called by PipeEndpoint when the helper closed the pipe: the same server stream waits for the
    /// next helper.
    /// </summary>
    protected override void Reconnect()
    {
        State = ConnectionState.Reconnecting;
        base.Reconnect();
        try { Server?.Disconnect(); } catch { }
        WaitForConnection();
    }
}
