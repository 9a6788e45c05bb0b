/*
 * Bits 0 to 2 pick the volume name form and bit 3 the file name form. DOS and NORMALIZED share 0,
 * so for example VOLUME_NAME_GUID | FILE_NAME_OPENED is 0b1001 (9).
 */
using System;

namespace callback.ZenteVan.Core.Utilities
{
    [Flags]
    public enum FinalPathOptions
    {
        VOLUME_NAME_DOS = 0b0000,
        VOLUME_NAME_GUID = 0b0001,
        VOLUME_NAME_NT = 0b0010,
        VOLUME_NAME_NONE = 0b0100,

        FILE_NAME_NORMALIZED = 0b0000,
        FILE_NAME_OPENED = 0b1000,
    }
}
