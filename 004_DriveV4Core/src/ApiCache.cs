/*
 * Caches values for a fixed time-to-live measured with an injected TimeProvider, storing each
 * value with its expiry in a ConcurrentDictionary. Expiry is lazy: reads skip stale entries, and
 * every 128th Set sweeps them out, so Count can include expired items until a sweep.
 */
using System.Collections.Concurrent;

namespace DriveV4.Core;

public sealed class ApiCache<TKey, TValue> where TKey : notnull
{
    public ApiCache(TimeProvider timeProvider, TimeSpan ttl)
    {
        _timeProvider = timeProvider;
        _ttl = ttl;
    }

    public int Count => _cache.Count;

    private readonly ConcurrentDictionary<TKey, CacheItem> _cache = new();
    private TimeProvider _timeProvider;
    private TimeSpan _ttl;
    private int _setCount;

    private const int PruneInterval = 128;

    public bool TryGetValue(TKey key, out TValue value)
    {
        var now = _timeProvider.GetUtcNow();
        // The comparison is strict, so an entry whose expiry equals now is already a miss,
        // matching the <= test in Prune.
        if (_cache.TryGetValue(key, out var item) && item.ExpiresAt > now)
        {
            value = item.Value;
            return true;
        }
        value = default!;
        return false;
    }

    public void Set(TKey key, TValue value)
    {
        var now = _timeProvider.GetUtcNow();
        _cache[key] = new CacheItem(value, now + _ttl);

        if (Interlocked.Increment(ref _setCount) % PruneInterval == 0)
        {
            Prune(now);
        }
    }

    private void Prune(DateTimeOffset now)
    {
        foreach (var item in _cache)
        {
            if (item.Value.ExpiresAt <= now)
            {
                // Removing the whole pair deletes the entry only if it still holds this item, so a
                // Set that races the sweep keeps its new value.
                _cache.TryRemove(item);
            }
        }
    }

    private sealed record CacheItem(TValue Value, DateTimeOffset ExpiresAt);
}
