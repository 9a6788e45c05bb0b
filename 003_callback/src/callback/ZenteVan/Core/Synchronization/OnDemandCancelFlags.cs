/*
 * Cancel reasons as bits; DehydrateNotPinnedHydrating uses bit 30 (0x40000000), well above the low
 * I/O bits.
 */
using System;

namespace callback.ZenteVan.Core.Synchronization
{
    [Flags]
    public enum OnDemandCancelFlags
    {
        None = 0x0,
        IOTimeout = 0x1,
        IOAborted = 0x2,
        DehydrateNotPinnedHydrating = 0x40000000
    }
}
