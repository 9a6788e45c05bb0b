// Stand-in for the ObservableCollections package's views (not served here): CreateView with a
// filter, and the list a XAML items control binds to (INotifyCollectionChanged), whose events are
// raised through a dispatcher such as the UI thread's SynchronizationContext.
using System.Collections;
using System.ComponentModel;
using Specialized = System.Collections.Specialized;

namespace ObservableCollections;

public interface ICollectionEventDispatcher
{
    void Post(Action action);
}

/// <summary>
/// Runs the action at once, on the thread that changed the collection.
/// </summary>
public sealed class InlineCollectionEventDispatcher : ICollectionEventDispatcher
{
    public static readonly ICollectionEventDispatcher Instance = new InlineCollectionEventDispatcher();

    public void Post(Action action) => action();
}

/// <summary>
/// Runs the action on the given context: at once when already on it, else posted to it.
/// </summary>
public sealed class SynchronizationContextCollectionEventDispatcher(SynchronizationContext context) : ICollectionEventDispatcher
{
    /// <summary>
    /// The calling thread's context (the UI thread's when called there); inline when it has none.
    /// </summary>
    public static ICollectionEventDispatcher Current =>
        SynchronizationContext.Current is { } current ? new SynchronizationContextCollectionEventDispatcher(current) : InlineCollectionEventDispatcher.Instance;

    public void Post(Action action)
    {
        if (SynchronizationContext.Current == context) action();
        else context.Post(_ => action(), null);
    }
}

/// <summary>
/// The source's items that pass the filter, transformed, in source order.
/// </summary>
public sealed class SynchronizedView<T, TView> : IDisposable
{
    private readonly IObservableCollection<T> _source;
    private readonly Func<T, TView> _transform;
    private volatile Func<T, bool> _filter = static _ => true;

    internal event Action? Changed;

    internal SynchronizedView(IObservableCollection<T> source, Func<T, TView> transform)
    {
        _source = source;
        _transform = transform;
        _source.CollectionChanged += OnSourceChanged;
    }

    private void OnSourceChanged(in NotifyCollectionChangedEventArgs<T> e) => Changed?.Invoke();

    public void AttachFilter(Func<T, bool> filter)
    {
        _filter = filter;
        Changed?.Invoke();
    }

    internal TView[] Snapshot()
    {
        var filter = _filter;
        lock (_source.SyncRoot) return _source.Where(filter).Select(_transform).ToArray();
    }

    public NotifyCollectionChangedSynchronizedViewList<TView> ToNotifyCollectionChanged() => ToNotifyCollectionChanged(InlineCollectionEventDispatcher.Instance);

    public NotifyCollectionChangedSynchronizedViewList<TView> ToNotifyCollectionChanged(ICollectionEventDispatcher dispatcher) =>
        new(Snapshot, h => Changed += h, h => Changed -= h, dispatcher, disposeView: null);

    public void Dispose() => _source.CollectionChanged -= OnSourceChanged;
}

/// <summary>
/// A read-only list of a view's items for binding. Each change of the source or the filter is
/// raised, through the dispatcher, as one Reset plus Count, after the items are taken anew.
/// </summary>
public sealed class NotifyCollectionChangedSynchronizedViewList<T> : IReadOnlyList<T>, IList, Specialized.INotifyCollectionChanged, INotifyPropertyChanged, IDisposable
{
    private readonly Func<T[]> _snapshot;
    private readonly Action _detach;
    private readonly ICollectionEventDispatcher _dispatcher;
    private T[] _items;

    internal NotifyCollectionChangedSynchronizedViewList(Func<T[]> snapshot, Action<Action> attach, Action<Action> detach, ICollectionEventDispatcher dispatcher, Action? disposeView)
    {
        _snapshot = snapshot;
        _dispatcher = dispatcher;
        _items = snapshot();
        attach(OnChanged);
        _detach = () =>
        {
            detach(OnChanged);
            disposeView?.Invoke();
        };
    }

    public event Specialized.NotifyCollectionChangedEventHandler? CollectionChanged;

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnChanged() => _dispatcher.Post(() =>
    {
        _items = _snapshot();
        CollectionChanged?.Invoke(this, new Specialized.NotifyCollectionChangedEventArgs(Specialized.NotifyCollectionChangedAction.Reset));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
    });

    public T this[int index] => _items[index];

    public int Count => _items.Length;

    public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    object? IList.this[int index]
    {
        get => _items[index];
        set => throw new NotSupportedException();
    }

    bool IList.IsFixedSize => false;

    bool IList.IsReadOnly => true;

    bool ICollection.IsSynchronized => false;

    object ICollection.SyncRoot => this;

    int IList.Add(object? value) => throw new NotSupportedException();

    void IList.Clear() => throw new NotSupportedException();

    bool IList.Contains(object? value) => ((IList)_items).Contains(value);

    int IList.IndexOf(object? value) => ((IList)_items).IndexOf(value);

    void IList.Insert(int index, object? value) => throw new NotSupportedException();

    void IList.Remove(object? value) => throw new NotSupportedException();

    void IList.RemoveAt(int index) => throw new NotSupportedException();

    void ICollection.CopyTo(Array array, int index) => _items.CopyTo(array, index);

    public void Dispose() => _detach();
}

public static class ObservableCollectionExtensions
{
    public static SynchronizedView<T, TView> CreateView<T, TView>(this IObservableCollection<T> source, Func<T, TView> transform) => new(source, transform);

    public static NotifyCollectionChangedSynchronizedViewList<T> ToNotifyCollectionChanged<T>(this IObservableCollection<T> source) =>
        source.ToNotifyCollectionChanged(InlineCollectionEventDispatcher.Instance);

    /// <summary>
    /// The list owns the unfiltered view it is made from and ends it when disposed.
    /// </summary>
    public static NotifyCollectionChangedSynchronizedViewList<T> ToNotifyCollectionChanged<T>(this IObservableCollection<T> source, ICollectionEventDispatcher dispatcher)
    {
        var view = source.CreateView(static x => x);
        return new(view.Snapshot, h => view.Changed += h, h => view.Changed -= h, dispatcher, view.Dispose);
    }
}
