/*
 * Lets the destination choose the upload file name, given the job change and a tentative name.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public interface ISyncFileSystemDestination
    {
        string GetDestinationUploadFileName(SyncContext context, SyncJobChange jobChange, string tentativeFileName);
    }
}
