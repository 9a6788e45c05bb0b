/*
 * Entry attribute bits. Hidden takes FileAttributes.Hidden (2), but Directory is 1, which
 * FileAttributes uses for ReadOnly, so map members one by one rather than casting.
 */
using System;
using System.IO;

namespace callback.ZenteVan.Core.Synchronization
{
    [Flags]
    public enum SyncEntryAttributes
    {
        None = 0,
        Directory = 0x1,
        Hidden = (int)FileAttributes.Hidden
    }
}
