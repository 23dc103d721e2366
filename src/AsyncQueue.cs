/*
 * A producer/consumer queue: each Enqueue adds an item and releases the semaphore once, so the
 * semaphore count tracks pending items. Built with an action, it starts its own consumer loop that
 * dequeues items and passes them to that action one at a time. Built without one, callers pull
 * items through DequeueAsync. Dispose cancels the shared token, which ends both loops.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public class AsyncQueue<T> : IDisposable {
    private readonly SemaphoreSlim signal;
    private readonly ConcurrentQueue<T> queue;
    private readonly Action<T> action;
    private readonly CancellationTokenSource cancellation;

    public bool IsEmpty => queue.IsEmpty;

    public AsyncQueue() {
        signal = new SemaphoreSlim(initialCount: 0);
        queue = new ConcurrentQueue<T>();
        cancellation = new CancellationTokenSource();
    }

    public AsyncQueue(Action<T> action) : this() {
        this.action = action;
        RunConsumer();
    }


    public void Enqueue(T item) {
        queue.Enqueue(item);
        signal.Release();
    }

    public void EnqueueAll(IEnumerable<T> items) {
        int count = 0;
        foreach (T item in items) {
            queue.Enqueue(item);
            count++;
        }

        // Releasing once with the total wakes up to count waiters. The guard skips Release(0),
        // which SemaphoreSlim rejects.
        if (count > 0) signal.Release(count);
    }

    /// <summary>
    /// A null token falls back to the queue's own one. Returns default(T) when canceled, and waits
    /// again if the signal fires on an empty queue.
    /// </summary>
    public async Task<T> DequeueAsync(CancellationToken? token) {
        while (!cancellation.IsCancellationRequested) {
            try {
                await signal.WaitAsync(token ?? cancellation.Token).ConfigureAwait(false);
                if (queue.TryDequeue(out T item)) {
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

        return default(T);
    }

    public void Dispose() {
        cancellation?.Cancel();
        signal?.Dispose();
    }

    /// <summary>
    /// Only the items are removed, not the semaphore count. After clearing three items, the next
    /// three waits succeed at once and loop in DequeueAsync.
    /// </summary>
    public void Clear() {
        while (queue.TryDequeue(out _)) {
        }
    }

    private async void RunConsumer() {
        while (!cancellation.IsCancellationRequested) {
            var result = await DequeueAsync(cancellation.Token).ConfigureAwait(false);
            // After cancellation DequeueAsync yields default(T), and this check keeps that value
            // from reaching the action.
            if (!cancellation.IsCancellationRequested) action(result);
        }
    }
}
