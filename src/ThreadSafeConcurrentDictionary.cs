/*
 * Wraps values in Lazy so that concurrent GetOrAdd calls for one key share a single stored factory
 * run and wait for its published value. After TryRemove, the next call runs the factory again.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace FenneTec.Runtime.AtomicProcessing;

class ThreadSafeConcurrentDictionary<TKey, TValue>
{
    private readonly ConcurrentDictionary<TKey, Lazy<TValue>> concurrentDictionary;

    public ThreadSafeConcurrentDictionary()
    {
        concurrentDictionary = new ConcurrentDictionary<TKey, Lazy<TValue>>();
    }

    public TValue GetOrAdd(TKey key, Func<TKey, TValue> valueFactory)
    {
        return this.concurrentDictionary.GetOrAdd(key, k => new Lazy<TValue>(() => valueFactory(k), LazyThreadSafetyMode.ExecutionAndPublication)).Value;
    }

    public bool TryRemove(TKey key)
    {
        return this.concurrentDictionary.TryRemove(key, out _);
    }
}
