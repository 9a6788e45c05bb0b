/*
 * Compares a stored state entry (first argument) with a file-system entry through three separate
 * yes-or-no tests: moved, changed and content changed.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public interface ISyncEntryComparer
    {
        bool HasEntryMoved(StateSyncEntry stateEntry, StateSyncEntry fileSystemEntry);
        bool HasEntryChanged(StateSyncEntry stateEntry, StateSyncEntry fileSystemEntry);
        bool HasEntryContentChanged(StateSyncEntry stateEntry, StateSyncEntry fileSystemEntry);
    }
}
