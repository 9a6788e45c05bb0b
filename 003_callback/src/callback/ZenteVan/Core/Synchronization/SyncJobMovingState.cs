/*
 * Move progress for a job; Done is 0, so a default value reads as done.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public enum SyncJobMovingState
    {
        Done,
        ContentMoving,
        WaitingForParents
    }
}
