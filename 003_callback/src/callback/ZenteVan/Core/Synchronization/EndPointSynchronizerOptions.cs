using System;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// Options for IEndPointSynchronizer
    /// </summary>
    public class EndPointSynchronizerOptions
    {
        /// <summary>
        /// Creates a new instance of EndPointSynchronizerOptions
        /// </summary>
        public EndPointSynchronizerOptions()
        {
            // Three flags default to true, unlike every other bool here, so a fresh options object
            // processes events, allows direct content access and starts monitoring unless a caller
            // turns them off.
            ProcessEvents = true;
            // Direct content access is on by default, so updates are cached locally as if already
            // synchronized rather than downloaded first.
            EnableDirectContentAccess = true;
            // Event monitoring starts by default, so events are sunk from the file system before
            // it is mounted.
            StartEventMonitoring = true;

            // One minute is the documented default orphan lifetime; a shorter value drops
            // unsynchronized entries sooner, and the value must stay non-negative.
            OrphanedEntriesMaximumLifetime = TimeSpan.FromMinutes(1d);
        }

        /// <summary>
        /// Gets a bool value indicating whether to clear the synchronization state database before performing the synchronization
        /// </summary>
        public virtual bool ClearState { get; set; }
        /// <summary>
        /// Gets a bool value indicated whether to dispose the file system after the synchronization.
        /// </summary>
        /// <remarks>
        /// Set this property to True if you'd like to create an instance of the file system first and then synchronize
        /// the local file system object with the file system entities on your end from this object, or to False if you'd
        /// like to use IEndPointSynchronizer.CreateFileSystem method to create a file system of the specified state
        /// </remarks>
        public virtual bool DontDisposeFileSystem { get; set; }
        /// <summary>
        /// Gets the timeout in milliseconds for events grouping for the case when there is no folders synchronization in progress
        /// </summary>
        public virtual int EventsGroupingTimeout { get; set; }
        /// <summary>
        /// Gets a value specifying how many times should the synchronizer retry a job before postponing it while there is a synchronization
        /// in progress
        /// </summary>
        public virtual int JobMaximumErrorCount { get; set; }

        /// <summary>
        /// Specifies the maximum age that orphaned entries are allowed to reach before they are thrown away during server changes detection
        /// or merge. The lifetime of orphaned entries should be kept to a minimum because they are only useful for local events generation,
        /// therefore dropping old entries does not negatively impact the synchronizer.
        /// </summary>
        /// <remarks>
        /// Orphans are callback.DataServer.ServerSyncItem objects that correspond to a file system entry which has not yet been synchronized. Most
        /// of the time entries do not remain in this state for more than a few seconds, however it is possible for a file or folder to remain orphaned
        /// for an extended period of time if its parent folder are currently unsynchronized.
        ///
        /// The default value is 1 minute.
        ///
        /// Must be non-negative.
        /// </remarks>
        public virtual TimeSpan OrphanedEntriesMaximumLifetime { get; set; }
        /// <summary>
        /// Gets a bool value indicating whether to cache the updates in the local directory as though the file system were already synchronized,
        /// instead of downloading the actual data before applying it to the local file system
        /// </summary>
        public virtual bool EnableDirectContentAccess { get; set; }
        /// <summary>
        /// Gets a bool value indicating whether to process the generated events immediately, instead of just reading them
        /// </summary>
        public virtual bool ProcessEvents { get; set; }
        /// <summary>
        /// Gets a bool value indicating whether to sink the events from the file system object before  it's mounted
        /// </summary>
        public virtual bool StartEventMonitoring { get; set; }
        /// <summary>
        /// Gets a bool value indicating whether to upload updated parent entries before uploading or updating their children
        /// </summary>
        public virtual bool UploadsWaitForParents { get; set; }

        /// <summary>
        /// Gets a priority value to assign to synchronization state database. The value must be either null, or one of
        /// the values that may be passed to the BASs PriorityClass property
        /// </summary>
        public virtual int? SynchronizationStatePriority { get; set; }
    }
}
