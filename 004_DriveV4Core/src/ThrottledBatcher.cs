/*
 * Collects added items in a concurrent queue and hands them to the handler in batches, at the pace
 * the R3 ThrottleFirstLast operator lets signals through.
 */
using System.Collections.Concurrent;
using R3;

namespace DriveV4.Core;

public sealed class ThrottledBatcher<T> : IDisposable
{
    private readonly IDisposable _subscription;
    private readonly ConcurrentQueue<T> _queue = new();
    private readonly Subject<Unit> _added = new();

    public ThrottledBatcher(TimeSpan interval, TimeProvider timeProvider, Action<IReadOnlyList<T>> handler, Action<Exception>? onError = null)
    {
        _subscription = _added
            .ThrottleFirstLast(interval, timeProvider)
            .Subscribe(_ =>
            {
                // Each firing drains everything queued so far; an empty drain is skipped, and
                // handler exceptions go to onError or are dropped.
                var batch = new List<T>();
                while (_queue.TryDequeue(out var item)) batch.Add(item!);
                if (batch.Count == 0) return;
                try { handler(batch); }
                catch (Exception ex) { onError?.Invoke(ex); }
            });
    }

    public void Add(T item)
    {
        _queue.Enqueue(item);
        _added.OnNext(Unit.Default);
    }

    public void Dispose()
    {
        _subscription.Dispose();
        _added.Dispose();
    }
}
