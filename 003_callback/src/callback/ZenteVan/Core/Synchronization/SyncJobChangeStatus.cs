/*
 * Job change states numbered 0 to 5, New through Failed; New is the default.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public enum SyncJobChangeStatus
    {
        New,
        Downloading,
        Downloaded,
        Uploading,
        Uploaded,
        Failed,
    }
}
