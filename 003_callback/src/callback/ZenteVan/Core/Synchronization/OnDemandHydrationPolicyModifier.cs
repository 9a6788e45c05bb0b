/*
 * Independent modifier bits from 0x1 to 0x8; for example, ValidationRequired with StreamingAllowed
 * gives 3.
 */
using System;

namespace callback.ZenteVan.Core.Synchronization
{
    [Flags]
    public enum OnDemandHydrationPolicyModifier
    {
        None = 0x0,
        ValidationRequired = 0x1,
        StreamingAllowed = 0x2,
        AutoDehydrationAllowed = 0x4,
        AllowFullRestartHydration = 0x8
    }
}
