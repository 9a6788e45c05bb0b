/*
 * Kinds of file-system event, with Unknown at 0 as the default.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public enum SyncFileSystemEventType
    {
        Unknown,
        Moved,
        Deleted,
        Created,
        ContentChanged,
        Changed
    }
}
