/*
 * Write side of a sync file system: creating, updating and deleting entries are synchronous, while
 * content is set asynchronously from an input stream.
 */
using System.IO;
using System.Threading.Tasks;

namespace callback.ZenteVan.Core.Synchronization
{
    public interface ISyncFileSystemWrite : ISyncFileSystem
    {
        void GetOrCreateEntry(SyncContext context, StateSyncEntry entry, SyncGetEntryOptions options = null);
        void UpdateEntry(SyncContext context, StateSyncEntry entry, SyncUpdateEntryOptions options = null);
        void DeleteEntry(SyncContext context, StateSyncEntry entry, SyncDeleteEntryOptions options = null);
        /// <summary>
        /// SetEntryContentAsync has the same signature as in ISyncFileSystemWriteAsync, so a class
        /// implementing both satisfies both with one public method.
        /// </summary>
        Task SetEntryContentAsync(SyncContext context, StateSyncEntry entry, Stream input, SyncSetEntryContentOptions options = null);
    }
}
