/*
 * Job event kinds: Run 0, StateChanged 1, Deleted 2, Deleting 3.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public enum SyncJobChangedEventType
    {
        Run,
        StateChanged,
        Deleted,
        Deleting,
    }
}
