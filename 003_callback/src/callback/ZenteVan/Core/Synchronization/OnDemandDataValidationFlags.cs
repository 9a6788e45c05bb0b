/*
 * Validation bits; ExplicitHydration is 0x2, the same value as in OnDemandFetchDataFlags.
 */
using System;

namespace callback.ZenteVan.Core.Synchronization
{
    [Flags]
    public enum OnDemandDataValidationFlags
    {
        None = 0,
        ExplicitHydration = 0x2
    }
}
