/*
 * Bit mask of file and directory properties, with separate bits for files and for directories.
 */
using System;

namespace callback.ZenteVan.Core.Synchronization
{
    [Flags]
    public enum OnDemandInSyncPolicy
    {
        None = 0x0,
        FileCreationTime = 0x1,
        FileReadOnlyAttribute = 0x2,
        FileHiddenAttribute = 0x4,
        FileSystemAttribute = 0x8,
        DirectoryCreationTime = 0x10,
        DirectoryReadOnlyAttribute = 0x20,
        DirectoryHiddenAttribute = 0x40,
        DirectorySystemAttribute = 0x80,
        FileLastWriteTime = 0x100,
        DirectoryLastWriteTime = 0x200,
        /// <summary>
        /// FileAll (0x55550F) includes every File member above (0x1 to 0x8 and 0x100). DirectoryAll
        /// (0xAAAAF0) includes every Directory member (0x10 to 0x80 and 0x200). The two OR together
        /// to TrackAll, 0xFFFFFF.
        /// </summary>
        FileAll = 0x55550F,
        DirectoryAll = 0xAAAAF0,
        TrackAll = 0xFFFFFF,
        /// <summary>
        /// This is int.MinValue, the sign bit 0x80000000, which lies outside TrackAll; any value
        /// holding it is negative.
        /// </summary>
        PreserveInsyncForSyncEngine = -2147483648
    }
}
