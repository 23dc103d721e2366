using System;
using System.IO.Pipes;
using System.Threading.Tasks;

/// <summary>
/// Client end of a named pipe carrying typed messages: it connects to the server of that name
/// (IpcClient or NamedPipeServer), hands each received line to the handler as T and sends any
/// object as one line (see PipeMessage). Used by the "-hooks" process, the browser bridge and the
/// "-handler" process.
/// </summary>
internal class ArgumentPipe<T> : PipeEndpoint
{
    private const int ConnectTimeout = 1000;

    public ArgumentPipe(string name, Action<T> onMessage) : base(name, false, PipeMessage.Receiver(onMessage))
    {
        // The first connection is made in the background, so the constructor does not wait for the
        // server; messages sent meanwhile wait in the queue until it is made.
        Task.Run(Connect);
    }

    public Task Send(object message)
    {
        return SendAsync(PipeMessage.Format(message));
    }

    /// <summary>
    /// Called by PipeEndpoint when the server closed the pipe or a message is sent while
    /// disconnected; it connects again, waiting at most ConnectTimeout.
    /// </summary>
    protected override void Reconnect()
    {
        base.Reconnect();
        Connect();
    }

    private void Connect()
    {
        var client = new NamedPipeClientStream(".", ID, PipeDirection.InOut, PipeOptions.Asynchronous);
        try
        {
            client.Connect(ConnectTimeout);
            if (IsStopping)
            {
                client.Dispose();
                return;
            }

            try { pipe?.Dispose(); } catch { }
            pipe = client;
            State = ConnectionState.Connected;
            ConnectionTask.TrySetResult(true);
            StartReading();
        }
        catch
        {
            client.Dispose();
            // No server: waiting senders are released, and the next send tries again.
            ConnectionTask.TrySetResult(false);
        }
    }
}
