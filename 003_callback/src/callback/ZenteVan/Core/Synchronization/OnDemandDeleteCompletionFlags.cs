/*
 * Delete-completion flags; None (0) is the only defined value.
 */
using System;

namespace callback.ZenteVan.Core.Synchronization
{
    [Flags]
    public enum OnDemandDeleteCompletionFlags
    {
        None = 0x0,
    }
}
