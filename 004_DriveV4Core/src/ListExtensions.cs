namespace DriveV4.Core;

using ObservableCollections;

/// <summary>
/// Provides extension methods for observable collections and maintenance of bounded observable collections.
/// </summary>
public static class ListExtensions
{
    #region Collection State Extensions

    /// <summary>
    /// Creates a thread-safe snapshot of the collection.
    /// </summary>
    /// <typeparam name="T">Element type.</typeparam>
    /// <param name="collection">The observable collection to snapshot.</param>
    /// <returns>An array containing a copy of all items in the collection, in iteration order.</returns>
    public static T[] ToSnapshot<T>(this IObservableCollection<T> collection)
    {
        // Enumerates under the collection's own lock so no writer changes it mid-copy.
        lock (collection.SyncRoot)
        {
            return [.. collection];
        }
    }

    #endregion

    #region Observable List Extensions

    /// <summary>
    /// Inserts an item at the beginning of the list enforcing a maximum capacity.
    /// Removes the last item if the capacity is exceeded.
    /// Notifications are emitted for the insertion and, if applicable, for the removal.
    /// </summary>
    /// <param name="maxCount">The maximum number of items to retain. If the list exceeds this number after insertion, the last item is removed.</param>
    public static void InsertFirstWithLimit<T>(this ObservableList<T> list, T item, int maxCount)
    {
        list.Insert(0, item);

        // A loop rather than a single check, so a list that was already too large is trimmed down
        // to maxCount. A maxCount of zero or less leaves the list empty.
        while (list.Count > maxCount)
        {
            // RemoveAt is preferred for notification granularity
            list.RemoveAt(list.Count - 1);
        }
    }

    /// <summary>
    /// Removes all items from the list.
    /// </summary>
    public static void RemoveAll<T>(this ObservableList<T> list)
    {
        // Removes from the end, so each removal raises its own notification and the remaining
        // indexes never shift.
        for (int i = list.Count - 1; i >= 0; i--)
        {
            list.RemoveAt(i);
        }
    }

    #endregion

    #region Observable Dictionary Extensions

    /// <summary>
    /// Removes all entries from the dictionary.
    /// </summary>
    public static void RemoveAll<T, TValue>(this ObservableDictionary<T, TValue> dictionary)
    {
        // Keys are copied first because removing entries while enumerating the dictionary would
        // invalidate the enumerator.
        T[] keys = dictionary.Select(x => x.Key).ToArray();

        foreach (var key in keys)
        {
            dictionary.Remove(key);
        }
    }

    #endregion
}
