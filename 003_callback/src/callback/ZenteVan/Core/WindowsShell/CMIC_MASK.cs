/*
 * Bit masks for the shell command-invocation flags; each member is a distinct single bit, so they
 * combine freely with OR.
 */
using System;

namespace callback.ZenteVan.Core.WindowsShell
{
    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/shobjidl_core/ns-shobjidl_core-cmminvokecommandinfo#members"/>
    [Flags]
    public enum CMIC_MASK : int
    {
        /// <summary>
        /// Members are not in numeric order: ASYNCOK is 0x00100000 while the next one, HOTKEY, is
        /// 0x20, so check bits rather than position when adding one.
        /// </summary>
        CMIC_MASK_ASYNCOK               = 0x00100000,
        CMIC_MASK_HOTKEY                = 0x00000020,
        CMIC_MASK_ICON                  = 0x00000010,
        CMIC_MASK_FLAG_NO_UI            = 0x00000400,
        CMIC_MASK_UNICODE               = 0x00004000,
        CMIC_MASK_NO_CONSOLE            = 0x00008000,
        CMIC_MASK_NOASYNC               = 0x00000100,
        CMIC_MASK_SHIFT_DOWN            = 0x10000000,
        CMIC_MASK_CONTROL_DOWN          = 0x40000000,
        CMIC_MASK_FLAG_LOG_USAGE        = 0x04000000,
        CMIC_MASK_NOZONECHECKS          = 0x00800000,
        CMIC_MASK_PTINVOKE              = 0x20000000
    }
}
