/*
 * Wraps a HashSet<T> and raises PropertyChanged for "Count" and "Item[]" after operations that
 * modify it, so anything watching those names can refresh. Add, Remove and Clear notify only when
 * the set actually changed. The bulk operations ExceptWith, IntersectWith, SymmetricExceptWith and
 * UnionWith notify after every call, even when nothing changed. Queries and enumeration go
 * straight to the inner set and raise no events.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace callback.ZenteVan.Core.Utilities;

public class ObservableSet<T> : ISet<T>, INotifyPropertyChanged
{
    /// <summary>
    /// Holds every element; the comparer given to the constructor, or the default equality comparer
    /// otherwise, decides which items count as duplicates.
    /// </summary>
    readonly HashSet<T> _inner;

    public ObservableSet()
    {
        _inner = new HashSet<T>();
    }

    public ObservableSet(IEqualityComparer<T> comparer)
    {
        _inner = new HashSet<T>(comparer);
    }

    public int Count => _inner.Count;

    public virtual bool Add(T item)
    {
        // HashSet.Add returns false for an item already present, so adding a duplicate raises no
        // event.
        bool result = _inner.Add(item);
        if (result)
        {
            OnCollectionChanged();
        }
        return result;
    }

    public virtual void Clear()
    {
        // Clearing an already empty set is skipped, so no change event fires.
        if (_inner.Count != 0)
        {
            _inner.Clear();

            OnCollectionChanged();
        }
    }

    public virtual bool Remove(T item)
    {
        bool result = _inner.Remove(item);
        if (result)
        {
            OnCollectionChanged();
        }
        return result;
    }

    /// <summary>
    /// "Item[]" is the conventional property name for indexer contents. A subclass can override
    /// this method to add or replace notifications.
    /// </summary>
    protected virtual void OnCollectionChanged()
    {
        OnPropertyChanged("Count");
        OnPropertyChanged("Item[]");
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public virtual bool Contains(T item)
    {
        return _inner.Contains(item);
    }

    public virtual void CopyTo(T[] array, int arrayIndex)
    {
        _inner.CopyTo(array, arrayIndex);
    }

    public virtual void ExceptWith(IEnumerable<T> other)
    {
        // The event is raised unconditionally, even when other shares no element with the set.
        _inner.ExceptWith(other);
        OnCollectionChanged();
    }

    public virtual IEnumerator<T> GetEnumerator()
    {
        return _inner.GetEnumerator();
    }

    public virtual void IntersectWith(IEnumerable<T> other)
    {
        _inner.IntersectWith(other);
        OnCollectionChanged();
    }

    public virtual bool IsProperSubsetOf(IEnumerable<T> other)
    {
        return _inner.IsProperSubsetOf(other);
    }

    public virtual bool IsProperSupersetOf(IEnumerable<T> other)
    {
        return _inner.IsProperSupersetOf(other);
    }

    public virtual bool IsSubsetOf(IEnumerable<T> other)
    {
        return _inner.IsSubsetOf(other);
    }

    public virtual bool IsSupersetOf(IEnumerable<T> other)
    {
        return _inner.IsSupersetOf(other);
    }

    public virtual bool Overlaps(IEnumerable<T> other)
    {
        return _inner.Overlaps(other);
    }

    public virtual bool SetEquals(IEnumerable<T> other)
    {
        return _inner.SetEquals(other);
    }

    public virtual void SymmetricExceptWith(IEnumerable<T> other)
    {
        _inner.SymmetricExceptWith(other);
        OnCollectionChanged();
    }

    public virtual void UnionWith(IEnumerable<T> other)
    {
        _inner.UnionWith(other);
        OnCollectionChanged();
    }

    bool ICollection<T>.IsReadOnly => ((ICollection<T>)_inner).IsReadOnly;

    /// <summary>
    /// The explicit ICollection&lt;T&gt;.Add discards the bool result but still goes through the
    /// virtual Add, so notification and overrides both apply.
    /// </summary>
    void ICollection<T>.Add(T item)
    {
        this.Add(item);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    /// <summary>
    /// CallerMemberName would supply the caller's name if no argument were passed;
    /// OnCollectionChanged always passes the names explicitly.
    /// </summary>
    void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }

    protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        PropertyChanged?.Invoke(this, e);
    }
}
