namespace callback.ZenteVan.Core.Synchronization
{
    // An interface supported by a synchronized sync file system when desired.
    // The sync state provider and the endpoint synchronizer need to be in sync with each other when bulk processing of sync jobs
    // is used.
    public interface ISyncFileSystemSynchronizationState
    {
        /// <summary>
        /// A null result means the state for that path is unknown, not that it is out of sync.
        /// </summary>
        bool? IsSynchronized(string localRelativePath);
    }
}
