/*
 * Single-bit flags from the shell CDB2GVF set, each a distinct power of two from 0x1 to 0x40, so
 * any subset combines by OR without overlap.
 */
using System;

namespace callback.ZenteVan.Core.WindowsShell
{
    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/shobjidl/ne-shobjidl-cdb2gvf"/>
    [Flags]
    public enum CDB2GVF
    {
        CDB2GVF_SHOWALLFILES     = 0x00000001,
        CDB2GVF_ISFILESAVE       = 0x00000002,
        CDB2GVF_ALLOWPREVIEWPANE = 0x00000004,
        CDB2GVF_NOSELECTVERB     = 0x00000008,
        CDB2GVF_NOINCLUDEITEM    = 0x00000010,
        CDB2GVF_ISFOLDERPICKER   = 0x00000020,
        CDB2GVF_ADDSHIELD        = 0x00000040
    }
}
