/*
 * Close-completion bits: None is 0 and Deleted is 0x1.
 */
using System;

namespace callback.ZenteVan.Core.Synchronization
{
    [Flags]
    public enum OnDemandCloseCompletionFlags
    {
        None = 0x0,
        Deleted = 0x1
    }
}
