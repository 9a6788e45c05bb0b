/*
 * Outcome of applying a change: Success is 0, so a default value reads as success; Failure is 1
 * and Retry is 2.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public enum ApplyChangeStatus
    {
        Success,
        Failure,
        Retry
    }
}
