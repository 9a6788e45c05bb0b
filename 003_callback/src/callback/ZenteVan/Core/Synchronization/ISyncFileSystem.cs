/*
 * Base contract for the read, write and event interfaces: a root id, a settable
 * EndPointSynchronizer link and a capability query.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public interface ISyncFileSystem
    {
        string RootId { get; }
        EndPointSynchronizer EndPointSynchronizer { get; set; }
        bool HasCapability(SyncFileSystemCapability capability);
    }
}
