/*
 * Two-state sync value where NOT_IN_SYNC is 0, so an unset value reads as not in sync.
 */
namespace callback.ZenteVan.Core.Ipc
{
    internal enum SB_IN_SYNC_STATE
    {
        SB_IN_SYNC_STATE_NOT_IN_SYNC,
        SB_IN_SYNC_STATE_IN_SYNC
    }
}
