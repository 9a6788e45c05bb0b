/*
 * Pin states numbered 0 to 4; UNSPECIFIED is 0 and so the default, and INHERIT is 4.
 */
namespace callback.ZenteVan.Core.Ipc
{
    internal enum SB_PIN_STATE
    {
        SB_PIN_STATE_UNSPECIFIED,
        SB_PIN_STATE_PINNED,
        SB_PIN_STATE_UNPINNED,
        SB_PIN_STATE_EXCLUDED,
        SB_PIN_STATE_INHERIT
    }
}
