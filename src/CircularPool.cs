using System;
using System.Collections.Concurrent;
using System.Linq;

namespace FenneTec.Runtime.AtomicProcessing;

/// <summary>
/// Fixed-size pool handed out round-robin: each item is taken from the front and put back at the
/// end, so consecutive callers receive different items.
/// </summary>
class CircularPool<T>
{
    readonly int _capacity;
    readonly Func<T> _create;
    readonly Func<T, bool> _validate;
    readonly bool _createOnOverflow;
    readonly ConcurrentQueue<T> _pooledItems = new ();

    public CircularPool(int capacity, Func<T> create, Func<T, bool> validate, bool createOnOverflow = false)
    {
        this._capacity = capacity;
        this._create = create;
        this._validate = validate;
        this._createOnOverflow = createOnOverflow;

        // The pool starts full, so every create call happens here, in order; a pool of capacity 3
        // calls create exactly three times.
        for (int i = 0; i < capacity; i++)
        {
            _pooledItems.Enqueue(_create());
        }
    }

    public T Get()
    {
        if (_pooledItems.TryDequeue(out var item))
        {
            if (_validate(item))
            {
                // Re-enqueue, this "rotates" the pool.
                if (_pooledItems.Count < _capacity)
                {
                    _pooledItems.Enqueue(item);
                }
                
                return item;
            }
            else
            {
                // Replace the invalid item with a new one, which goes back into the pool if there is room.
                item = _create();
                // The replacement takes the invalid item's place, so the pool keeps its size.
                if (_pooledItems.Count < _capacity)
                {
                    _pooledItems.Enqueue(item);
                }

                return item;
            }
        }
        else
        {
            // An empty pool yields default(T) unless createOnOverflow is set.
            if (_createOnOverflow)
            {
                item = _create();
                // Object should be created outside the pool, if created when running over capacity. It can be returned to
                // the pool after use, if there is room.
                if (_pooledItems.Count < _capacity)
                {
                    _pooledItems.Enqueue(item);
                }
            }
        }

        return item;
    }
}
