/*
 * Rename bits; for example, IsDirectory with TargetInScope gives 0x5.
 */
using System;

namespace callback.ZenteVan.Core.Synchronization
{
    [Flags]
    public enum OnDemandRenameFlags
    {
        None = 0x0,
        IsDirectory = 0x1,
        SourceInScope = 0x2,
        TargetInScope = 0x4
    }
}
