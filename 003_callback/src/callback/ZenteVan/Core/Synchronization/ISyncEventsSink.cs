namespace callback.ZenteVan.Core.Synchronization
{
    // An event sink for ISyncFileSystemEvents and ISyncStateProviderEvents
    public interface ISyncEventsSink
    {
        /// <summary>
        /// Checked before OnChange so changes that are not valid can be skipped.
        /// </summary>
        bool IsValidChange(StateSyncChange change);
        void OnChange(StateSyncChange change);
    }
}
