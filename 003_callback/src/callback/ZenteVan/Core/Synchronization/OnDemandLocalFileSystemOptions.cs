/*
 * Holds the settings for an on-demand local file system, layered on LocalFileSystemOptions, with
 * defaults assigned in the constructor. Every property is virtual and settable, so a caller can
 * change any default after construction or a subclass can override it.
 */
using System.Collections.Generic;

namespace callback.ZenteVan.Core.Synchronization
{
    public class OnDemandLocalFileSystemOptions : LocalFileSystemOptions
    {
        /// <summary>
        /// Switches on every flag declared here. HydrationChunkSize is never assigned, so it keeps
        /// the int default of 0.
        /// </summary>
        public OnDemandLocalFileSystemOptions()
        {
            EnableOnDemandContent = true;
            UpdateAllEntriesStatesAtInitialization = true;
            ConvertInvalidFileTimes = true;
            SynchronizationCheckTime = 1000;
            CloudFileInUseRetryCount = 100;
            CloudFileInUseWaitTime = 300;
            CloudFileRetriesDeferred = true;
            ReportProgressToShell = true;
            IsAutomaticReportingEnabled = true;
            ForceFullHydration = true;
            IsHydrationAsynchronous = true;
            DehydrateNotPinnedHydrating = true;
            FixSyncTransferStatus = true;
            // Set in milliseconds, as the trailing comment marks.
            HydrationIOTimeoutRestartTime = 30000; // 30 seconds.
        }

        public virtual bool EnableOnDemandContent { get; set; }
        public virtual bool UpdateAllEntriesStatesAtInitialization { get; set; }
        public virtual bool ConvertInvalidFileTimes { get; set; }
        public virtual int SynchronizationCheckTime { get; set; }
        public virtual int CloudFileInUseRetryCount { get; set; }
        public virtual int CloudFileInUseWaitTime { get; set; }
        public virtual bool CloudFileRetriesDeferred { get; set; }
        public virtual bool ReportProgressToShell { get; set; }
        public virtual int HydrationChunkSize { get; set; }
        public virtual bool IsAutomaticReportingEnabled { get; set; }
        public virtual bool ForceFullHydration { get; set; }
        public virtual bool IsHydrationAsynchronous { get; set; }
        public virtual bool DehydrateNotPinnedHydrating { get; set; }
        public virtual bool FixSyncTransferStatus { get; set; }
        public virtual int HydrationIOTimeoutRestartTime { get; set; }

        /// <summary>
        /// Created once per instance and returned as is, with no setter. Callers add identifiers to
        /// this same list rather than replacing it.
        /// </summary>
        private readonly List<string> _synchronizationStateEndPointSynchronizerIdentifiers = new List<string>();
        public virtual IList<string> SynchronizationStateEndPointSynchronizerIdentifiers =>
            _synchronizationStateEndPointSynchronizerIdentifiers;
    }
}
