using System;
using System.ComponentModel;
using System.Security;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// Provides information for the <see cref="EndPointSynchronizer.JobChanged"/> event.
    /// </summary>
    public class SyncJobChangedEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Cancellation comes from the CancelEventArgs base; a handler sets Cancel to stop the job
        /// change.
        /// </summary>
        public SyncJobChangedEventArgs(SyncJobChangedEventType type, SyncJob job)
        {
            Type = type;
            Job = job;
        }

        /// <summary>
        /// Gets the type of event being fired.
        /// </summary>
        public SyncJobChangedEventType Type { get; private set; }

        /// <summary>
        /// The job the event is about.
        /// </summary>
        public SyncJob Job { get; private set; }
    }
}
