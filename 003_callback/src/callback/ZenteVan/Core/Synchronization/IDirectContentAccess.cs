/*
 * Two direct-content calls: one returns a local path for a change's source download, and the other
 * applies a job change to an entry.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public interface IDirectContentAccess
    {
        string GetSourceDownloadLocalPath(SyncContext context, StateSyncChange change);

        void ApplyContentChange(SyncContext context, StateSyncEntry entry, SyncJobChange jobChange);
    }


}
