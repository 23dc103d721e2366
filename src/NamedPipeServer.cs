/*
 * Hosts the server side of a named pipe: it creates an asynchronous, message-mode, two-way pipe
 * and waits for a client. On connection it marks the endpoint connected, completes ConnectionTask
 * with true and starts reading. A failed wait or a dropped connection leads to Reconnect, which
 * reuses the same stream to wait for the next client.
 */
using System;
using System.IO.Pipes;

public class NamedPipeServer : PipeEndpoint
{
    private NamedPipeServerStream Pipe
    {
        get => (NamedPipeServerStream)pipe;
        set => pipe = value;
    }

    public NamedPipeServer(string name, Action<string> onMessageReceived = null) : base(name, true, onMessageReceived)
        => WaitForConnectionAsync();

    private void WaitForConnectionAsync()
    {
        Pipe = new NamedPipeServerStream(ID, PipeDirection.InOut, -1, PipeTransmissionMode.Message, PipeOptions.Asynchronous);
        // The server passes itself as the async state so the static OnConnected can route the
        // result back to this instance.
        Pipe.BeginWaitForConnection(Callbacks.ConnectCallback ?? (Callbacks.ConnectCallback = new AsyncCallback(OnConnected)), this);
    }

    private static void OnConnected(IAsyncResult result) => (result.AsyncState as NamedPipeServer)?.HandleConnection(result);

    private void HandleConnection(IAsyncResult result)
    {
        try
        {
            Pipe.EndWaitForConnection(result);
            State = ConnectionState.Connected;
            ConnectionTask.TrySetResult(result: true);
            StartReading();
        }
        catch (ObjectDisposedException) { }
        catch { Reconnect(); }
    }

    protected override void Reconnect()
    {
        // If the server was never connected, ConnectionTask completes with false instead of
        // waiting again.
        if (State != ConnectionState.Connected)
        {
            ConnectionTask.TrySetResult(result: false);
            return;
        }

        State = ConnectionState.Reconnecting;
        base.Reconnect();
        // Drain and disconnect errors are ignored so the same stream can still wait for a new
        // client.
        try { Pipe?.WaitForPipeDrain(); } catch { }
        try { Pipe?.Disconnect(); } catch { }
        Pipe?.BeginWaitForConnection(Callbacks.ConnectCallback ?? (Callbacks.ConnectCallback = new AsyncCallback(OnConnected)), this);
    }

    private static class Callbacks
    {
        /// <summary>
        /// One delegate, created on first use, is shared by every server.
        /// </summary>
        public static AsyncCallback ConnectCallback;
    }
}
