/*
 * Capabilities a file system reports through ISyncFileSystem.HasCapability; they are plain values
 * rather than flags, so each is queried separately.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public enum SyncFileSystemCapability
    {
        AllChildrenEnumeration, // Can enumerate entries with EnumerationLevel.AllChildren
        GetPartialContent,
        SetPartialContent,
        OnDemandContent,
        Read,
        Events,
        DirectContentAccess
    }
}
