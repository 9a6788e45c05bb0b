/*
 * Status bits where Disconnected is 0; since HasFlag with a zero flag is always true, test
 * Disconnected by equality.
 */
using System;

namespace callback.ZenteVan.Core.Synchronization
{
    [Flags]
    public enum OnDemandLocalFileSystemStatus
    {
        Disconnected = 0,
        Idle = 1,
        PopulateNamespace = 2,
        PopulateMetadata = 4,
        PopulateContent = 8,
        SyncIncremental = 0x10,
        SyncFull = 0x20,
        ConnectivityLost = 0x40
    }
}
