using System;
using System.Collections;
using System.Collections.Generic;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// A list that can be used from several threads at once. Every call takes the list's lock;
    /// enumeration goes over a snapshot, so the list can change while it is enumerated.
    /// </summary>
    public sealed class ConcurrentList<T> : IReadOnlyList<T>
    {
        private readonly List<T> _list = new List<T>();

        public int Count
        {
            get
            {
                lock (_list)
                {
                    return _list.Count;
                }
            }
        }

        public T this[int index]
        {
            get
            {
                lock (_list)
                {
                    return _list[index];
                }
            }
        }

        public void Add(T item)
        {
            lock (_list)
            {
                _list.Add(item);
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));

            lock (_list)
            {
                _list.AddRange(items);
            }
        }

        public bool Remove(T item)
        {
            lock (_list)
            {
                return _list.Remove(item);
            }
        }

        /// <summary>
        /// Copies the items to an array, emptying the list in the same step when
        /// <paramref name="clear"/> is set.
        /// </summary>
        public T[] ToArray(bool clear)
        {
            lock (_list)
            {
                var items = _list.ToArray();
                if (clear)
                    _list.Clear();
                return items;
            }
        }

        /// <summary>
        /// Copies the items to a new list, emptying this one in the same step when
        /// <paramref name="removeItems"/> is set.
        /// </summary>
        public List<T> ToList(bool removeItems)
        {
            return new List<T>(ToArray(removeItems));
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)ToArray(false)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
