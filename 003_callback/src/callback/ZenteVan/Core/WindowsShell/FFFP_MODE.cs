/*
 * Match modes: EXACTMATCH is 0, so only NEARESTPARENTMATCH sets a bit.
 */
using System;

namespace callback.ZenteVan.Core.WindowsShell
{
    [Flags]
    public enum FFFP_MODE
    {
        FFFP_EXACTMATCH = 0,
        FFFP_NEARESTPARENTMATCH = 1
    }
}
