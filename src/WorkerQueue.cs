using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

internal class WorkerQueue<T0, T1> : IDisposable
{
    private readonly Func<T0, T1> action;
    private bool disposed;
    private readonly ConcurrentQueue<PendingRequest<T0, T1>> queue = new ConcurrentQueue<PendingRequest<T0, T1>>();
    private readonly SemaphoreSlim signal = new SemaphoreSlim(0);

    public WorkerQueue(string threadName, Func<T0, T1> action)
    {
        this.action = action;
        var thread = new Thread(ProcessLoop);
        thread.Name = threadName;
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
        if (!queue.TryDequeue(out PendingRequest<T0, T1> deal)) return;

        try
        {
            T1 result = action(deal.Argument);
            deal.SetResult(result);
        }
        catch
        {
            deal.SetResult(default(T1));
            throw;
        }
    }

    public T1 Run(T0 args)
    {
        PendingRequest<T0, T1> deal = new PendingRequest<T0, T1>(args);
        queue.Enqueue(deal);
        signal.Release();

        return deal.ResultTask.Result;
    }

    public void Dispose()
    {
        disposed = true;
        // Pending requests end with the default result, as a failed one does, so no caller waits forever.
        while (queue.TryDequeue(out PendingRequest<T0, T1> deal))
            deal.SetResult(default(T1));
    }
}

internal class PendingRequest<T0, T1>
{
    private readonly T0 argument;

    public Task<T1> ResultTask
    {
        get
        {
            return completion.Task;
        }
    }

    public T0 Argument
    {
        get
        {
            return argument;
        }
    }

    private readonly TaskCompletionSource<T1> completion = new TaskCompletionSource<T1>();

    public PendingRequest(T0 argument)
    {
        this.argument = argument;
    }

    public void SetResult(T1 result)
    {
        completion.SetResult(result);
    }
}
