/*
 * Flags for getting an item from a data object; DEFAULT is 0 and the four options are distinct
 * bits combined by OR.
 */
using System;

namespace callback.ZenteVan.Core.WindowsShell
{

    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/shtypes/ne-shtypes-dataobj_get_item_flags"/>
    [Flags]
    public enum DATAOBJ_GET_ITEM_FLAGS
    {
        DOGIF_DEFAULT = 0,
        DOGIF_TRAVERSE_LINK = 0x01,
        DOGIF_NO_HDROP = 0x02,
        DOGIF_NO_URL = 0x04,
        DOGIF_ONLY_IF_ONE = 0x08
    }
}
