using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using StringAction = System.Action<string>;

/// <summary>
/// One end of a named pipe carrying one message per line, with a send queue that waits while the
/// pipe (re)connects. Subclasses open the pipe and override Reconnect: NamedPipeServer, IpcClient
/// (servers) and ArgumentPipe (client).
/// </summary>
public abstract class PipeEndpoint : IDisposable
{
    public enum ConnectionState { Connecting, Connected, Reconnecting, Disposing, Disposed }
    private ConnectionState state;
    public ConnectionState State { get => state; protected set => state = value; }
    protected bool IsStopping => State == ConnectionState.Disposing || State == ConnectionState.Disposed;
    
    private readonly bool isServer;
    private readonly StringAction ActionOnMessageRecieved;
    public Action OnConnect, OnStop;

    protected CancellationTokenSource CancelSource = new CancellationTokenSource();
    protected bool StartingReconnect = false;
    protected TaskCompletionSource<bool> ReconnecterLock = new TaskCompletionSource<bool>();
    private readonly ConcurrentQueue<string> MessageQueue = new ConcurrentQueue<string>();
    protected readonly string name;
    /// <summary>The pipe name both ends open.</summary>
    protected string ID => name;
    /// <summary>Completed with true once the peer is connected; senders wait on it.</summary>
    protected TaskCompletionSource<bool> ConnectionTask => ReconnecterLock;
    
    protected StreamWriter Writer = null;
    protected PipeStream Pipe = null;
    protected PipeStream pipe { get => Pipe; set => Pipe = value; }
    public bool IsConnected => Pipe != null && Pipe.IsConnected;

    protected PipeEndpoint(string name, bool isServerPipe, StringAction onMessageRecieved)
    {
        this.name = name;
        isServer = isServerPipe;
        ActionOnMessageRecieved = onMessageRecieved;
    }

    protected async Task<bool> _StartReconnect()
    {
        // While a reconnect is pending, callers wait for it to finish and get false, so only the
        // first caller runs the reconnect.
        if (!ReconnecterLock.Task.IsCompleted)
        {
            await ReconnecterLock.Task;
            return false;
        }

        //Allow to enter reconnecting loop again
        ReconnecterLock = new TaskCompletionSource<bool>();
        return true;
    }

    public void Dispose()
    {
        if (IsStopping) return; //Avoid running twice
        State = ConnectionState.Disposing;
        // Completing the lock wakes any sender or reader awaiting a reconnect, so they can observe
        // the stopping state and return.
        ReconnecterLock.TrySetResult(false);

        _Dispose();
        
        State = ConnectionState.Disposed;
    }

    // Dispose only pipes to reconnect when needed
    protected void _Dispose()
    {
        // Queued messages are dropped before the pipe goes away, so nothing is written to a
        // disposed writer.
        _EmptyMessages();

        CancelSource.Cancel(); // Cancel loops
        // A cancelled source cannot be reset, so a fresh one is needed for the next connection's
        // loops.
        CancelSource = new CancellationTokenSource(); //Reset isCancellationRequest to false
        OnStop?.Invoke();

        // Draining first lets the peer read what was already written; failures are ignored because
        // the pipe may already be broken.
        try { Pipe?.WaitForPipeDrain(); } catch { }
        try { (Pipe as NamedPipeServerStream)?.Disconnect(); } catch { }

        _DisposeWriter();

        try { Pipe?.Dispose(); } catch { }
        Pipe = null;
    }

    protected async void StartReading()
    {
        try
        {
            //No need to use CancellationToken because method automatically ends when pipe closes
            StreamReader reader = new StreamReader(Pipe);

            //Loop on pipe closing
            while (State == ConnectionState.Connected)
            {
                // ReadLineAsync yields null once the other end closes the pipe, so a null or blank
                // line is treated as a drop rather than as a message.
                string messageRecieved = await reader.ReadLineAsync().ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(messageRecieved))
                {
                    // Only one path may start a reconnect: a send in progress or a reconnect
                    // already held makes this reader just stop.
                    if (State == ConnectionState.Connected && !StartingReconnect && await _StartReconnect())
                    {
                        // State or a send may have changed while awaiting the lock; the lock is
                        // then released with false so waiting senders resume.
                        if (State != ConnectionState.Connected || StartingReconnect)
                        {
                            ReconnecterLock.TrySetResult(false);
                            break; // Stop 
                        }

                        Reconnect();
                    }

                    break;
                }
                // A failing handler must not end the read loop, so its exceptions are swallowed.
                try { ActionOnMessageRecieved?.Invoke(messageRecieved); } catch { }
            }
        }
        catch { }
    }

    public async Task SendAsync(string message)
    {
        if (IsStopping) return;
        // The message is queued before any waiting, so a send that finds another send in progress
        // still gets written by that send's loop.
        MessageQueue.Enqueue(message);
        
        #region Wait until connecting
        // Only the first concurrent sender drains the queue; later ones just enqueue and return.
        // The flag is taken atomically before any waiting, so two senders never drain at once.
        if (!Interlocked.CompareExchange(ref StartingReconnect, true, false))
        {
            try 
            { 
                await ReconnecterLock.Task;
                
                if (IsStopping) return;
                
                // Only the client side reconnects on send; the server side waits for a peer instead.
                if (isServer == false && IsConnected == false)
                {
                    //Start reconnecting loop
                    if (await _StartReconnect()) Reconnect();
                }
                
                await _ProcessMessages(); 
            } 
            finally
            {
                // Cleared even when a write throws, otherwise no later send would ever drain the
                // queue.
                StartingReconnect = false;
            }
        }
        #endregion
    }

    //Loop until any message remains in queue. Used to maintain write queue while pipe is reconnecting
    private async Task _ProcessMessages()
    {
        _RefreshPipeWriter();

        // Messages enqueued while this loop runs are picked up too, since it runs until the queue
        // is empty.
        while (MessageQueue.TryDequeue(out string message))
        {
            if (IsStopping) break;
            await Writer.WriteLineAsync(message).ConfigureAwait(false);
            
            if (IsStopping) break;
            await Writer.FlushAsync().ConfigureAwait(false);
        }
    }

    private void _RefreshPipeWriter()
    {
        if (IsStopping) return;
        
        // already setup the writer with the active pipe? Return
        if (Writer != null && Writer.BaseStream == Pipe) return;

        _DisposeWriter();
        Writer = new StreamWriter(Pipe);
    }
    
    private void _EmptyMessages() { while (MessageQueue.TryDequeue(out _)); }
    
    private void _DisposeWriter() { try { Writer?.Dispose(); } catch { } Writer = null; }
    protected virtual void Reconnect() 
    { 
        // Cancelling first stops loops tied to the previous connection before handlers run.
        CancelSource.Cancel();
        CancelSource = new CancellationTokenSource(); 
        
        OnConnect?.Invoke(); //Run custom event after cancel
    }

}
