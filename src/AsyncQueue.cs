using System;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Holds items in a concurrent queue and signals their count with a semaphore; an optional single
/// consumer applies the action to each item in order.
/// </summary>
public class AsyncQueue<T0> : IDisposable {
    private readonly SemaphoreSlim signal;
    private readonly ConcurrentQueue<T0> queue;
    private readonly Action<T0> action;
    private readonly CancellationTokenSource cancellation;

    public bool IsEmpty => queue.IsEmpty;

    public AsyncQueue() {
        signal = new SemaphoreSlim(initialCount: 0);
        queue = new ConcurrentQueue<T0>();
        cancellation = new CancellationTokenSource();
    }

    /// <summary>
    /// Only this constructor starts the consumer; with the parameterless one, callers must use
    /// DequeueAsync themselves.
    /// </summary>
    public AsyncQueue(Action<T0> action) : this() {
        this.action = action;
        RunConsumer();
    }


    public void Enqueue(T0 b) {
        queue.Enqueue(b);
        signal.Release();
    }

    /// <summary>
    /// Releases once for the whole batch; an empty sequence skips the release, since Release(0)
    /// throws.
    /// </summary>
    public void EnqueueAll(IEnumerable<T0> b) {
        int c = 0;
        foreach (T0 item in b) {
            queue.Enqueue(item);
            c++;
        }

        if (c > 0) signal.Release(c);
    }

    /// <summary>
    /// A null token falls back to the queue's own one. Returns default(T0) when canceled, and waits
    /// again if the signal fires on an empty queue.
    /// </summary>
    public async Task<T0> DequeueAsync(CancellationToken? b) {
        while (!cancellation.IsCancellationRequested) {
            try {
                await signal.WaitAsync(b ?? cancellation.Token).ConfigureAwait(false);
                if (queue.TryDequeue(out T0 item)) {
                    return item;
                }
            }
            catch (ArgumentNullException) {
                break;
            }
            catch (OperationCanceledException) {
                break;
            }
        }

        return default(T0);
    }

    public void Dispose() {
        cancellation?.Cancel();
        signal?.Dispose();
    }

    /// <summary>
    /// The semaphore count is left unchanged, so later waits may wake on an empty queue;
    /// DequeueAsync loops on that case.
    /// </summary>
    public void Clear() {
        while (queue.TryDequeue(out _)) {
        }
    }

    private async void RunConsumer() {
        while (!cancellation.IsCancellationRequested) {
            var result = await DequeueAsync(cancellation.Token).ConfigureAwait(false);
            if (!cancellation.IsCancellationRequested) action(result);
        }
    }
}
