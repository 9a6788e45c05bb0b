/*
 * Explorer pane state flags: the low bits 0x1 and 0x2 choose default on or off, and the high bits
 * 0x10000 and 0x20000 can be OR-ed onto them, giving 0x00010001, for example.
 */
using System;

namespace callback.ZenteVan.Core.WindowsShell
{
    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/shobjidl_core/ne-shobjidl_core-explorerpanestate"/>
    [Flags]
    public enum EXPLORERPANESTATE
    {
        EPS_DONTCARE                = 0x00000000,
        EPS_DEFAULT_ON              = 0x00000001,
        EPS_DEFAULT_OFF             = 0x00000002,
        EPS_INITIALSTATE            = 0x00010000,
        EPS_FORCE                   = 0x00020000
    }
}
