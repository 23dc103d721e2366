using System;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Threading.Tasks;

/// <summary>
/// Caches, per key, the task that produces its value, safe for concurrent access
/// </summary>
public class AsyncMemo<T0, T1> {
    private readonly ConcurrentDictionary<T0, Task<T1>> tasks = new ConcurrentDictionary<T0, Task<T1>>();

    /// <summary>
    /// Two concurrent first callers may both run c, and the last AddOrUpdate wins. A failed task
    /// surfaces through cb.Result as an AggregateException.
    /// </summary>
    public Task<T1> GetOrCreateAsync(T0 b, Func<T0, Task<T1>> c) {
        if (tasks.TryGetValue(b, out Task<T1> task)) return task;

        task = c(b)
            .ContinueWith(cb => CompleteWith(b, cb.Result));

        tasks.AddOrUpdate(b, task, (key, valueTask) => task);

        return task;
    }

    /// <summary>
    /// Swaps in a completed task only if the stored task is still the one read here.
    /// </summary>
    public T1 CompleteWith(T0 b, T1 c) {
        if (tasks.TryGetValue(b, out var taskValue)) tasks.TryUpdate(b, Task.FromResult(c), taskValue);
        return c;
    }
}
