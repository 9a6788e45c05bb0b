/*
 * Dehydrate request bits; Background is 0x1, the same value as the completion flags' Background.
 */
using System;

namespace callback.ZenteVan.Core.Synchronization
{
    [Flags]
    public enum OnDemandDehydrateFlags
    {
        None = 0x0,
        Background = 0x1
    }
}
