/*
 * Event kinds: Generic is 0, followed by one member for each ISyncStateProvider method whose name
 * does not start with Enumerate or Get, with ExecuteCommand appearing as Execute.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public enum SyncStateProviderEventType
    {
        Generic,
        Reset,
        Execute,
        Backup,
        BeginTransaction,
        CommitTransaction,
        RollbackTransaction,
        AddEndPoint, 
        RemoveEndPoint,
        DeleteChanges,
        DeleteDownloads,
        DeleteEntries,
        DeleteJobs,
        DeleteJobChanges,
        SaveEntry,
        SaveJob,
        SaveDownload,
        SaveChange,
        SaveJobChange,
    }
}
