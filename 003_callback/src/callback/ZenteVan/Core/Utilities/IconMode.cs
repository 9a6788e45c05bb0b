/*
 * Icon option bits declared out of value order: Small 0x1, Open 0x2, ShellSize 0x4, AddOverlays
 * 0x20, SysIconIndex 0x4000, LinkOverlay 0x8000, Selected 0x10000.
 */
using System;

namespace callback.ZenteVan.Core.Utilities
{
    [Flags]
    public enum IconMode
    {
        Default = 0b0000,
        ShellSize = 0b0100,
        Selected = 0b010000000000000000,
        Open = 0b0010,
        LinkOverlay = 0b1000000000000000,
        AddOverlays = 0b00100000,
        Small = 0b0001,
        SysIconIndex = 0b0100000000000000
    }

}
