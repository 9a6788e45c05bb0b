/*
 * Exposes state provider notifications as a single Event carrying SyncStateProviderEventArgs.
 */
using System;

namespace callback.ZenteVan.Core.Synchronization
{
    public interface ISyncStateProviderEvents
    {
        event EventHandler<SyncStateProviderEventArgs> Event;
    }
}
