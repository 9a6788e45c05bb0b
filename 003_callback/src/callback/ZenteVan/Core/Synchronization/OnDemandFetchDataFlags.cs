/*
 * Fetch bits: Recovery 0x1 and ExplicitHydration 0x2, which combine to 3.
 */
using System;

namespace callback.ZenteVan.Core.Synchronization
{
    [Flags]
    public enum OnDemandFetchDataFlags
    {
        None = 0x0,
        Recovery = 0x1,
        ExplicitHydration = 0x2,
    }
}
