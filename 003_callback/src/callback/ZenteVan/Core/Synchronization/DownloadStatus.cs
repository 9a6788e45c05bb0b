/*
 * Download progress states in order: New 0, Downloading 1, Downloaded 2.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public enum DownloadStatus
    {
        New,
        Downloading,
        Downloaded
    }
}
