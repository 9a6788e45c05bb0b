/*
 * Adds an Event to ISyncFileSystem, plus calls to start and stop monitoring for it.
 */
using System;

namespace callback.ZenteVan.Core.Synchronization
{
    public interface ISyncFileSystemEvents : ISyncFileSystem
    {
        event EventHandler<SyncFileSystemEventArgs> Event;

        void StartEventMonitoring();
        void StopEventMonitoring();
    }
}
