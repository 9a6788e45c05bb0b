/*
 * Bit flags for menu-building options that combine by OR; None is 0 and sets no option.
 */
using System;

namespace callback.ZenteVan.Core.WindowsShell
{
    [Flags]
    public enum BuildMenuOptions
    {
        None = 0,

        IncludeBitmaps = 1,

        DontIncludeTopMenuItem = 2,

        ThrowOnWM_INITMENUPOPUPFailures = 4
    }
}
