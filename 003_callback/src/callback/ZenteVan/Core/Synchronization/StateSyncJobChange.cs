using System;
using System.ComponentModel.DataAnnotations;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// An association between a <see cref="StateSyncJob"/> instance and a <see cref="StateSyncChange"/> instance.
    /// </summary>
    /// <remarks>
    /// A <see cref="StateSyncJob"/> terminates per target endpoint, while a <see cref="StateSyncChange"/> is associated to multiple
    /// endpoints. A 'many to many' relationship is establishes between a job and its changes through this type.
    /// </remarks>
    public sealed class StateSyncJobChange
    {

        /// <summary>
        /// The job ID.
        /// </summary>
        [Key]
        public Guid JobId { get; set; }
        /// <summary>
        /// The change ID.
        /// </summary>
        [Key]
        public long ChangeId { get; set; }
        /// <summary>
        /// The status of this instance within its associated job.
        /// </summary>
        public SyncJobChangeStatus Status { get; set; }

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        public override string ToString()
        {
            // Format is "Status JobId ChangeId" with the job identifier in "N" form.
            return Status.ToString() + " " + JobId.ToString("N") + " " + ChangeId.ToString();
        }
    }
}
