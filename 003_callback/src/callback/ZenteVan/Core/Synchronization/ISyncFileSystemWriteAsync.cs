/*
 * Task-returning form of the write contract: get-or-create, update, delete and content writes all
 * return tasks, and options default to null.
 */
using System.IO;
using System.Threading.Tasks;

namespace callback.ZenteVan.Core.Synchronization
{
    public interface ISyncFileSystemWriteAsync : ISyncFileSystem
    {
        Task GetOrCreateEntryAsync(SyncContext context, StateSyncEntry entry, SyncGetEntryOptions options = null);
        Task UpdateEntryAsync(SyncContext context, StateSyncEntry entry, SyncUpdateEntryOptions options = null);
        Task DeleteEntryAsync(SyncContext context, StateSyncEntry entry, SyncDeleteEntryOptions options = null);
        /// <summary>
        /// Matches ISyncFileSystemWrite.SetEntryContentAsync exactly, so one public method can
        /// implement both interfaces.
        /// </summary>
        Task SetEntryContentAsync(SyncContext context, StateSyncEntry entry, Stream input, SyncSetEntryContentOptions options = null);
    }
}
