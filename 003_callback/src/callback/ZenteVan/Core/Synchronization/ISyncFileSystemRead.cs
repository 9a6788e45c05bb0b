/*
 * Read side of a sync file system. It enumerates the entries under a parent entry and
 * asynchronously copies an entry's content into a caller-supplied output stream. Option arguments
 * default to null.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace callback.ZenteVan.Core.Synchronization
{
    public interface ISyncFileSystemRead : ISyncFileSystem
    {
        IEnumerable<StateSyncEntry> EnumerateEntries(SyncContext context, StateSyncEntry parentEntry, SyncEnumerateEntriesOptions options = null);
        Task GetEntryContentAsync(SyncContext context, StateSyncEntry entry, Stream output, SyncGetEntryContentOptions options = null);
    }
}
