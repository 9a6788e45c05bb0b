// Stand-in for the ObservableCollections.R3 package (not served here): the Observe* extensions
// that turn a collection's change events into R3 observables, and ObserveCountChanged.
using ObservableCollections.R3;
using R3;

namespace ObservableCollections.R3
{
    public readonly record struct CollectionAddEvent<T>(int Index, T Value);

    public readonly record struct CollectionRemoveEvent<T>(int Index, T Value);

    public readonly record struct CollectionReplaceEvent<T>(int Index, T OldValue, T NewValue);

    public readonly record struct CollectionResetEvent<T>;
}

namespace ObservableCollections
{
    public static class ObservableCollectionR3Extensions
    {
        /// <summary>
        /// This stub's ObserveChanged takes no CancellationToken. The real ObserveChanged and the
        /// other Observe* methods take an optional one, which completes the sequence when it is
        /// cancelled.
        /// </summary>
        public static Observable<NotifyCollectionChangedEventArgs<T>> ObserveChanged<T>(this IObservableCollection<T> source) =>
            Observable.Create<NotifyCollectionChangedEventArgs<T>, IObservableCollection<T>>(source, static (observer, collection) =>
            {
                NotifyCollectionChangedEventHandler<T> handler = (in NotifyCollectionChangedEventArgs<T> e) => observer.OnNext(e);
                collection.CollectionChanged += handler;
                return Disposable.Create(() => collection.CollectionChanged -= handler);
            });

        public static Observable<CollectionAddEvent<T>> ObserveAdd<T>(this IObservableCollection<T> source) =>
            source.ObserveChanged().Where(e => e.Action == NotifyCollectionChangedAction.Add).Select(e => new CollectionAddEvent<T>(e.NewStartingIndex, e.NewItem));

        public static Observable<CollectionRemoveEvent<T>> ObserveRemove<T>(this IObservableCollection<T> source) =>
            source.ObserveChanged().Where(e => e.Action == NotifyCollectionChangedAction.Remove).Select(e => new CollectionRemoveEvent<T>(e.OldStartingIndex, e.OldItem));

        public static Observable<CollectionReplaceEvent<T>> ObserveReplace<T>(this IObservableCollection<T> source) =>
            source.ObserveChanged().Where(e => e.Action == NotifyCollectionChangedAction.Replace).Select(e => new CollectionReplaceEvent<T>(e.NewStartingIndex, e.OldItem, e.NewItem));

        public static Observable<CollectionResetEvent<T>> ObserveReset<T>(this IObservableCollection<T> source) =>
            source.ObserveChanged().Where(e => e.Action == NotifyCollectionChangedAction.Reset).Select(_ => new CollectionResetEvent<T>());

        /// <summary>
        /// The count after each add, remove or reset; with notifyCurrentCount, the count at subscription first.
        /// </summary>
        public static Observable<int> ObserveCountChanged<T>(this IObservableCollection<T> source, bool notifyCurrentCount = false) =>
            Observable.Defer(() =>
            {
                var changes = source.ObserveChanged()
                    .Where(e => e.Action is NotifyCollectionChangedAction.Add or NotifyCollectionChangedAction.Remove or NotifyCollectionChangedAction.Reset)
                    .Select(_ => source.Count);
                return notifyCurrentCount ? changes.Prepend(source.Count) : changes;
            });
    }
}
