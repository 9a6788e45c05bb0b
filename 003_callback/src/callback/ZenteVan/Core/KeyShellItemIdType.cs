using System;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// The key type stored in byte 3 of a <see cref="KeyShellItemId"/>. Values run from 0 to 11;
    /// 0 is not a key type.
    /// </summary>
    public enum KeyShellItemIdType : Byte
    {
        Guid = 1,
        SByte = 2,
        Byte = 3,
        Int16 = 4,
        UInt16 = 5,
        Int32 = 6,
        UInt32 = 7,
        Int64 = 8,
        UInt64 = 9,
        IntPtr = 10,
        String = 11,
    }
}
