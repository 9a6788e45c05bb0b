/*
 * Receives progress for a sync context as a total and a completed count, both longs.
 */
using System;

namespace callback.ZenteVan.Core.Synchronization
{
    public interface IProgressSink
    {
        void Progress(SyncContext context, long total, long completed);
    }
}
