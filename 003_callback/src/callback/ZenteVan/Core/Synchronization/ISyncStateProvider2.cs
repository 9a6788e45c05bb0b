/*
 * Extra state-provider queries kept in a separate interface that does not derive from
 * ISyncStateProvider, so an implementation must declare both and callers must test for this one.
 */
using System.Collections.Generic;

namespace callback.ZenteVan.Core.Synchronization
{
    public interface ISyncStateProvider2
    {
        IEnumerable<StateSyncJob> EnumerateJobsByEndPoint(EndPointSynchronizer synchronizer);
        IEnumerable<StateSyncChange> EnumerateChanges(EndPointSynchronizer synchronizer, string filePath);

        StateSyncEntry GetEntryByName(EndPointSynchronizer synchronizer, string parentEntryId, string name);

        bool IsIdle();
    }
}
