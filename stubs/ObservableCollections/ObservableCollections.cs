// Stand-in for the ObservableCollections package (not served here): thread-safe observable list and
// dictionary that lock on SyncRoot and raise one change event per add, remove, replace or reset.
using System.Collections;

namespace ObservableCollections;

public enum NotifyCollectionChangedAction
{
    Add,
    Remove,
    Replace,
    Move,
    Reset,
}

/// <summary>
/// These args hold one new item and one old item only. The real args also carry IsSingleItem and
/// span-valued NewItems and OldItems, which describe changes that cover a range of items.
/// </summary>
public readonly record struct NotifyCollectionChangedEventArgs<T>(NotifyCollectionChangedAction Action, T NewItem = default!, T OldItem = default!, int NewStartingIndex = -1, int OldStartingIndex = -1);

public delegate void NotifyCollectionChangedEventHandler<T>(in NotifyCollectionChangedEventArgs<T> e);

public interface IObservableCollection<T> : IReadOnlyCollection<T>
{
    object SyncRoot { get; }

    event NotifyCollectionChangedEventHandler<T>? CollectionChanged;
}

/// <summary>
/// No member of this stub list raises Move. The real ObservableList has Move(oldIndex, newIndex),
/// which raises that action.
/// </summary>
public class ObservableList<T> : IList<T>, IReadOnlyList<T>, IObservableCollection<T>
{
    private readonly List<T> _list;

    public ObservableList() => _list = [];

    public object SyncRoot { get; } = new();

    public event NotifyCollectionChangedEventHandler<T>? CollectionChanged;

    public int Count { get { lock (SyncRoot) return _list.Count; } }

    public bool IsReadOnly => false;

    public T this[int index]
    {
        get { lock (SyncRoot) return _list[index]; }
        set
        {
            lock (SyncRoot)
            {
                var old = _list[index];
                _list[index] = value;
                CollectionChanged?.Invoke(new(NotifyCollectionChangedAction.Replace, value, old, index, index));
            }
        }
    }

    public void Add(T item)
    {
        lock (SyncRoot)
        {
            _list.Add(item);
            CollectionChanged?.Invoke(new(NotifyCollectionChangedAction.Add, item, NewStartingIndex: _list.Count - 1));
        }
    }

    /// <summary>
    /// This stub raises one Add event per item, each with that item's own index. The real
    /// ObservableList raises a single Add for the whole range, with IsSingleItem false and the
    /// items in NewItems.
    /// </summary>
    public void AddRange(IEnumerable<T> items)
    {
        lock (SyncRoot)
        {
            foreach (var item in items) Add(item);
        }
    }

    public void Insert(int index, T item)
    {
        lock (SyncRoot)
        {
            _list.Insert(index, item);
            CollectionChanged?.Invoke(new(NotifyCollectionChangedAction.Add, item, NewStartingIndex: index));
        }
    }

    public bool Remove(T item)
    {
        lock (SyncRoot)
        {
            var index = _list.IndexOf(item);
            if (index < 0) return false;
            RemoveAt(index);
            return true;
        }
    }

    public void RemoveAt(int index)
    {
        lock (SyncRoot)
        {
            var item = _list[index];
            _list.RemoveAt(index);
            CollectionChanged?.Invoke(new(NotifyCollectionChangedAction.Remove, OldItem: item, OldStartingIndex: index));
        }
    }

    public void Clear()
    {
        lock (SyncRoot)
        {
            _list.Clear();
            CollectionChanged?.Invoke(new(NotifyCollectionChangedAction.Reset));
        }
    }

    public int IndexOf(T item) { lock (SyncRoot) return _list.IndexOf(item); }

    public bool Contains(T item) { lock (SyncRoot) return _list.Contains(item); }

    public void CopyTo(T[] array, int arrayIndex) { lock (SyncRoot) _list.CopyTo(array, arrayIndex); }

    public IEnumerator<T> GetEnumerator()
    {
        T[] items;
        lock (SyncRoot) items = [.. _list];
        return ((IEnumerable<T>)items).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class ObservableDictionary<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>, IObservableCollection<KeyValuePair<TKey, TValue>>
    where TKey : notnull
{
    private readonly Dictionary<TKey, TValue> _dictionary = [];

    public object SyncRoot { get; } = new();

    public event NotifyCollectionChangedEventHandler<KeyValuePair<TKey, TValue>>? CollectionChanged;

    public int Count { get { lock (SyncRoot) return _dictionary.Count; } }

    public TValue this[TKey key]
    {
        get { lock (SyncRoot) return _dictionary[key]; }
        set
        {
            lock (SyncRoot)
            {
                if (_dictionary.TryGetValue(key, out var old))
                {
                    _dictionary[key] = value;
                    CollectionChanged?.Invoke(new(NotifyCollectionChangedAction.Replace, new(key, value), new(key, old)));
                }
                else
                {
                    Add(key, value);
                }
            }
        }
    }

    public IEnumerable<TKey> Keys { get { lock (SyncRoot) return [.. _dictionary.Keys]; } }

    public IEnumerable<TValue> Values { get { lock (SyncRoot) return [.. _dictionary.Values]; } }

    public void Add(TKey key, TValue value)
    {
        lock (SyncRoot)
        {
            _dictionary.Add(key, value);
            CollectionChanged?.Invoke(new(NotifyCollectionChangedAction.Add, new(key, value)));
        }
    }

    public bool TryAdd(TKey key, TValue value)
    {
        lock (SyncRoot)
        {
            if (_dictionary.ContainsKey(key)) return false;
            Add(key, value);
            return true;
        }
    }

    public bool Remove(TKey key) => Remove(key, out _);

    public bool Remove(TKey key, out TValue value)
    {
        lock (SyncRoot)
        {
            if (!_dictionary.Remove(key, out value!)) return false;
            CollectionChanged?.Invoke(new(NotifyCollectionChangedAction.Remove, OldItem: new(key, value)));
            return true;
        }
    }

    public bool ContainsKey(TKey key) { lock (SyncRoot) return _dictionary.ContainsKey(key); }

    public bool TryGetValue(TKey key, out TValue value) { lock (SyncRoot) return _dictionary.TryGetValue(key, out value!); }

    public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
        KeyValuePair<TKey, TValue>[] items;
        lock (SyncRoot) items = [.. _dictionary];
        return ((IEnumerable<KeyValuePair<TKey, TValue>>)items).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
