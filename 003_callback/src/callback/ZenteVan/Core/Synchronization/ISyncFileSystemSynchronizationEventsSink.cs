namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// Saving callbacks come before the disk flush and can veto it; saved callbacks come after.
    /// </summary>
    public interface ISyncFileSystemSynchronizationEventsSink
    {
        // OnSavingChange
        //   Called after the state provider updated its state in-memory but before it's been flushed to disk. 
        //   It gives a chance to the sink to update the change before it's flushed to disk.
        //   If false is returned, the change and its event will be discarded in memory.
        //      Its ID then becomes back the next available ID.
        //   If true is returned, the change and its event are flushed to disk.
        bool OnSavingChange(StateSyncChange change, StateEvent @event);

        // OnSavedChange
        //   Called after the state provider state was flushed to disk, and the change has been persisted.
        void OnSavedChange(StateSyncChange change, StateEvent @event);

        // OnSavingJob
        //   Called after the state provider updated its state in-memory but before it's been flushed to disk. 
        //   It gives a chance to the sink to update the job before it's flushed to disk.
        //   If false is returned, the job will be discarded in memory.
        //   If true is returned, the job is flushed to disk.
        bool OnSavingJob(StateSyncJob job);

        // OnSavedJob
        //   Called after the state provider state was flushed to disk, and the job has been persisted.
        void OnSavedJob(StateSyncJob job);
    }
}
