using System.Collections;
using System.Collections.Generic;

namespace Keyence.AS.GTMonitor.Common.Helper
{
    /// <summary>
    /// A collection of fixed capacity: inserting into a full collection drops the item at the
    /// opposite end. Enumeration walks a snapshot, so the collection may change meanwhile.
    /// </summary>
    public class FixedRingBufferCollection<T> : IEnumerable<T>
    {
        private readonly LinkedList<T> _items = new LinkedList<T>();
        private readonly int _capacity;

        public FixedRingBufferCollection(int capacity)
        {
            _capacity = capacity;
        }

        public int Count { get { lock (_items) return _items.Count; } }

        public void Clear()
        {
            lock (_items) _items.Clear();
        }

        public void InsertFirst(T item)
        {
            lock (_items)
            {
                if (_items.Count >= _capacity) _items.RemoveLast();
                _items.AddFirst(item);
            }
        }

        public void InsertLast(T item)
        {
            lock (_items)
            {
                if (_items.Count >= _capacity) _items.RemoveFirst();
                _items.AddLast(item);
            }
        }

        public void RemoveFirst()
        {
            lock (_items) _items.RemoveFirst();
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (_items) return new List<T>(_items).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
