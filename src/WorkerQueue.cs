/*
 * Runs a function on one dedicated background thread. Run queues a request and blocks its caller
 * until the worker sets that request's result, with requests handled one at a time in arrival
 * order. A failing call gives its caller the default result and is logged. Dispose stops the loop
 * and ends any queued requests the same way.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

internal class WorkerQueue<TArgument, TResult> : IDisposable
{
    private readonly Func<TArgument, TResult> action;
    private bool disposed;
    private readonly ConcurrentQueue<PendingRequest<TArgument, TResult>> queue = new ConcurrentQueue<PendingRequest<TArgument, TResult>>();
    /// <summary>
    /// Starts at zero and is released once per Run call, so the worker sleeps only while the queue
    /// is empty.
    /// </summary>
    private readonly SemaphoreSlim signal = new SemaphoreSlim(0);

    public WorkerQueue(string threadName, Func<TArgument, TResult> action)
    {
        this.action = action;
        var thread = new Thread(ProcessLoop);
        thread.Name = threadName;
        // A background thread does not keep the process alive.
        thread.IsBackground = true;
        thread.Start();
    }

    private void ProcessLoop()
    {
        while (!disposed)
        {
            if (queue.Count == 0)
            {
                signal.Wait();
                continue;
            }

            ProcessNextSafe();
        }
    }

    private void ProcessNextSafe()
    {
        try
        {
            ProcessNext();
        }
        catch (Exception exception)
        {
            AppBootstrap.Logger.Log(exception, LogLevel.Extended);
        }
    }

    private void ProcessNext()
    {
        // Dispose may have taken the last request since the count was checked.
        if (!queue.TryDequeue(out PendingRequest<TArgument, TResult> request)) return;

        try
        {
            TResult result = action(request.Argument);
            request.SetResult(result);
        }
        catch
        {
            // Setting the default result before rethrowing frees the waiting caller.
            // ProcessNextSafe then logs the exception, and the loop goes on.
            request.SetResult(default(TResult));
            throw;
        }
    }

    public TResult Run(TArgument args)
    {
        PendingRequest<TArgument, TResult> request = new PendingRequest<TArgument, TResult>(args);
        queue.Enqueue(request);
        signal.Release();

        return request.ResultTask.Result;
    }

    public void Dispose()
    {
        disposed = true;
        // Pending requests end with the default result, as a failed one does, so no caller waits forever.
        while (queue.TryDequeue(out PendingRequest<TArgument, TResult> request))
            request.SetResult(default(TResult));
    }
}

/// <summary>
/// Carries one argument and a completion source. Each request is dequeued once, by either the
/// worker or Dispose, so its result is set at most once.
/// </summary>
internal class PendingRequest<TArgument, TResult>
{
    private readonly TArgument argument;

    public Task<TResult> ResultTask
    {
        get
        {
            return completion.Task;
        }
    }

    public TArgument Argument
    {
        get
        {
            return argument;
        }
    }

    private readonly TaskCompletionSource<TResult> completion = new TaskCompletionSource<TResult>();

    public PendingRequest(TArgument argument)
    {
        this.argument = argument;
    }

    public void SetResult(TResult result)
    {
        // TaskCompletionSource allows only one SetResult; a second call would throw.
        completion.SetResult(result);
    }
}
