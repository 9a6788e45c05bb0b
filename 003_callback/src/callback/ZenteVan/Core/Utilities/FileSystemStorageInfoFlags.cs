/*
 * Five single-bit storage flags from 0x1 to 0x10 with no zero member, so a value of 0 has no name
 * and prints as 0.
 */
using System;

namespace callback.ZenteVan.Core.Utilities
{
    [Flags]
    public enum FileSystemStorageInfoFlags
    {
        STORAGE_INFO_FLAGS_ALIGNED_DEVICE = 0x1,
        STORAGE_INFO_FLAGS_PARTITION_ALIGNED_ON_DEVICE = 0x2,
        STORAGE_INFO_FLAGS_NO_SEEK_PENALTY = 0x4,
        STORAGE_INFO_FLAGS_TRIM_ENABLED = 0x8,
        STORAGE_INFO_FLAGS_BYTE_ADDRESSABLE = 0x10,
    }
}
