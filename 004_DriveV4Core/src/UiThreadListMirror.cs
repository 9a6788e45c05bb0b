/*
 * Keeps a UI-bound ObservableCollection in step with an ObservableList that may change on other
 * threads. Source change events only raise a dirty flag. A timer, observed on the UI context, then
 * snapshots the source and has Apply patch the collection with a capped number of inserts and
 * removals. If the cap is hit, the flag is raised again so the next tick carries on. Dispose stops
 * the timer and the change subscription.
 */
using System.Collections.ObjectModel;
using ObservableCollections;
using ObservableCollections.R3;
using R3;

namespace DriveV4.Core;

/// <summary>
/// Creates an <see cref="ObservableCollection{T}"/> mirroring an
/// <see cref="ObservableList{T}"/> source, refreshed only on the UI thread.
/// Elements are identified by reference.
/// </summary>
public sealed class UiThreadListMirror<T> : IDisposable where T : class
{
    private readonly ObservableList<T> _source;
    private readonly int _maxChangesPerTick;
    private readonly IDisposable _sourceSubscription;
    private readonly IDisposable _timerSubscription;
    private bool _dirty;

    public UiThreadListMirror(
        ObservableList<T> source,
        SynchronizationContext uiContext,
        TimeProvider timeProvider,
        TimeSpan interval,
        int maxChangesPerTick)
    {
        _source = source;
        _maxChangesPerTick = maxChangesPerTick;

        _sourceSubscription = source.ObserveChanged()
            .Subscribe(_ => Volatile.Write(ref _dirty, true));

        Items = new ObservableCollection<T>(source.ToSnapshot());

        _timerSubscription = Observable.Interval(interval, timeProvider)
            .ObserveOn(uiContext)
            .Subscribe(_ => Refresh());
    }

    public ObservableCollection<T> Items { get; }

    public void Dispose()
    {
        _timerSubscription.Dispose();
        _sourceSubscription.Dispose();
    }

    private void Refresh()
    {
        if (!Volatile.Read(ref _dirty)) return;

        // The flag is cleared before the snapshot is taken, so a change that lands during Apply
        // raises it again and is handled on the next tick rather than lost.
        Volatile.Write(ref _dirty, false);
        if (!Apply(Items, _source.ToSnapshot(), _maxChangesPerTick))
        {
            Volatile.Write(ref _dirty, true);
        }
    }

    /// <summary>
    /// Converges the target onto the source layout with at most
    /// <paramref name = "maxChanges" /> structural changes. Returns false when the
    /// budget runs out before convergence.
    /// </summary>
    internal static bool Apply(IList<T> target, IReadOnlyList<T> source, int maxChanges)
    {
        // Apply makes three passes: drop items missing from the source, insert wherever position i
        // differs, then trim the tail. For target [A,B,C] and source [C,A]: B is removed, giving
        // [A,C]; C is inserted at 0, giving [C,A,C]; A already matches; the trailing C is removed,
        // giving [C,A]. That is three changes, and with maxChanges 2 it returns false holding
        // [C,A,C].
        var changes = 0;
        var live = new HashSet<T>(source, ReferenceEqualityComparer.Instance);

        for (var i = target.Count - 1; i >= 0; i--)
        {
            if (live.Contains(target[i])) continue;
            if (changes++ >= maxChanges) return false;
            target.RemoveAt(i);
        }

        for (var i = 0; i < source.Count; i++)
        {
            if (i < target.Count && ReferenceEquals(target[i], source[i])) continue;
            if (changes++ >= maxChanges) return false;
            target.Insert(i, source[i]);
        }

        for (var i = target.Count - 1; i >= source.Count; i--)
        {
            if (changes++ >= maxChanges) return false;
            target.RemoveAt(i);
        }

        return true;
    }
}
