/*
 * Delete bits: IsDirectory 0x1 and IsUndelete 0x2, so both together give 3.
 */
using System;

namespace callback.ZenteVan.Core.Synchronization
{
    [Flags]
    public enum OnDemandDeleteFlags
    {
        None = 0x0,
        IsDirectory = 0x1,
        IsUndelete = 0x2
    }
}
