/*
 * Column state bit flags; NONE is 0 and each other member is one bit, from 0x01 to 0x08.
 */
using System;

namespace callback.ZenteVan.Core.WindowsShell
{
    [Flags]
    public enum CM_STATE
    {
        CM_STATE_NONE = 0x00,
        CM_STATE_VISIBLE = 0x01,
        CM_STATE_FIXEDWIDTH = 0x02,
        CM_STATE_NOSORTBYFOLDERNESS = 0x04,
        CM_STATE_ALWAYSVISIBLE = 0x08
    }
}
