/*
 * Open-completion bits: PlaceholderUnknown is 0x1 and PlaceholderUnsupported is 0x2.
 */
using System;

namespace callback.ZenteVan.Core.Synchronization
{
    [Flags]
    public enum OnDemandOpenCompletionFlags
    {
        None = 0x0,
        PlaceholderUnknown = 0x1,
        PlaceholderUnsupported = 0x2
    }
}
