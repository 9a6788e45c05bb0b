/*
 * Dehydrate completion bits; Background 0x1 and Dehydrated 0x2 combine to 3.
 */
using System;

namespace callback.ZenteVan.Core.Synchronization
{
    [Flags]
    public enum OnDemandDehydrateCompletionFlags
    {
        None = 0,
        Background = 0x1,
        Dehydrated = 0x2
    }
}
