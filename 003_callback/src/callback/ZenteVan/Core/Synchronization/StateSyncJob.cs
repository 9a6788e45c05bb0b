using System;
using System.Text;
using System.ComponentModel.DataAnnotations;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// A <see cref="MultiPointSynchronizer"/> synchronization job.
    /// </summary>
    public sealed class StateSyncJob
    {

        /// <summary>
        /// Initializes a new StateSyncJob instance.
        /// </summary>
        public StateSyncJob()
        {
            // Each new job gets a fresh identifier; loading from storage overwrites it through the
            // setter.
            Id = Guid.NewGuid();
        }


        /// <summary>
        /// The job identifier.
        /// </summary>
        [Key]
        public Guid Id { get; set; }
        /// <summary>
        /// The identifier of the target <see cref="EndPointSynchronizer"/>.
        /// </summary>
        [Required]
        public string EventEndPointIdentifier { get; set; }
        /// <summary>
        /// The time the job was first created.
        /// </summary>
        public DateTime FirstEventTime { get; set; }
        /// <summary>
        /// The time the last <see cref="StateSyncChange"/> in this job was created.
        /// </summary>
        public DateTime LastEventTime { get; set; }
        /// <summary>
        /// The number of errors encountered during processing of the job.
        /// </summary>
        public int ErrorCount { get; set; }
        /// <summary>
        /// The time of the last error.
        /// </summary>
        public DateTime LastErrorTime { get; set; }


        /// <summary>
        /// Returns a description of the instance.
        /// </summary>
        public string Trace() => Trace(false);

        /// <summary>
        /// Returns a description of the instance.
        /// </summary>
        internal string Trace(bool parens = true)
        {
            StringBuilder builder = new StringBuilder();
            if (parens)
                builder.Append('[');

            builder.Append("JobId=");
            // The "N" format writes the identifier as 32 hex digits without hyphens.
            builder.Append(Id.ToString("N"));
            if (EventEndPointIdentifier != null)
            {
                builder.Append(" TargetEndPoint='");
                builder.Append(EventEndPointIdentifier);
                builder.Append('\'');
            }
            // Unset times are left at DateTime.MinValue and omitted from the trace; error count
            // and time are never traced.
            if (FirstEventTime != DateTime.MinValue)
            {
                builder.Append(" First=");
                builder.Append(((DateTime)FirstEventTime).ToLocalTime());
            }
            if (LastEventTime != DateTime.MinValue)
            {
                builder.Append(" Last=");
                builder.Append(((DateTime)LastEventTime).ToLocalTime());
            }

            if (parens)
                builder.Append(']');

            return builder.ToString();
        }

        /// <summary>
        /// Returns a string representation of the instance.
        /// </summary>
        public override string ToString()
        {
            // Uses the default hyphenated form, unlike Trace.
            return Id.ToString();
        }
    }
}
