using System;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Threading.Tasks;

/// <summary>
/// Caches, per key, the task that produces its value, safe for concurrent access
/// </summary>
public class AsyncMemo<TKey, TValue> {
    private readonly ConcurrentDictionary<TKey, Task<TValue>> tasks = new ConcurrentDictionary<TKey, Task<TValue>>();

    /// <summary>
    /// Two concurrent first callers may both run factory, and the last AddOrUpdate wins. A failed task
    /// surfaces through cb.Result as an AggregateException.
    /// </summary>
    public Task<TValue> GetOrCreateAsync(TKey key, Func<TKey, Task<TValue>> factory) {
        if (tasks.TryGetValue(key, out Task<TValue> task)) return task;

        task = factory(key)
            .ContinueWith(cb => CompleteWith(key, cb.Result));

        tasks.AddOrUpdate(key, task, (existingKey, valueTask) => task);

        return task;
    }

    /// <summary>
    /// Swaps in a completed task only if the stored task is still the one read here.
    /// </summary>
    public TValue CompleteWith(TKey key, TValue value) {
        if (tasks.TryGetValue(key, out var taskValue)) tasks.TryUpdate(key, Task.FromResult(value), taskValue);
        return value;
    }
}
