/*
 * Combinable placeholder state bits from 0x1 to 0x20, with NO_STATES as 0.
 */
using System;

namespace callback.ZenteVan.Core.Ipc
{
    [Flags]
    internal enum SB_PLACEHOLDER_STATE
    {
        SB_PLACEHOLDER_STATE_NO_STATES = 0,
        SB_PLACEHOLDER_STATE_PLACEHOLDER = 0x1,
        SB_PLACEHOLDER_STATE_SYNC_ROOT = 0x2,
        SB_PLACEHOLDER_STATE_ESSENTIAL_PROP_PRESENT = 0x4,
        SB_PLACEHOLDER_STATE_IN_SYNC = 0x8,
        SB_PLACEHOLDER_STATE_PARTIAL = 0x10,
        SB_PLACEHOLDER_STATE_PARTIALLY_ON_DISK = 0x20,
        /// <summary>
        /// INVALID is -1, which sets every bit, so a HasFlag or mask test on it matches all flags;
        /// compare for INVALID by equality before testing bits.
        /// </summary>
        SB_PLACEHOLDER_STATE_INVALID = -1
    }
}
