using System;
using System.Text;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using callback.ZenteVan.Core.Utilities;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// An individual sync change.
    /// </summary>
    public sealed class StateSyncChange
    {

        /// <summary>
        /// Initializes a new StateSyncChange instance.
        /// </summary>
        public StateSyncChange()
        {
            // The segment list is built lazily from FilePath and rebuilt on each path change, so
            // FilePathSegments never reflects a stale path.
            _filePathSegments = new Lazy<PathSegmentList>(GetFilePathSegments);
            // Defaults to local construction time; a stored value read back overwrites it.
            EventTime = DateTime.Now;
        }


        /// <summary>
        /// The change ID.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }


        /// <summary>
        /// The identifier of the end point from which this event was sourced.
        /// </summary>
        [Required]
        public string EventEndPointIdentifier { get; set; }
        /// <summary>
        /// The ID of the StateSyncEntry of the file to which this change applies.
        /// </summary>
        [Required]
        public string EntryId { get; set; }
        /// <summary>
        /// The ID of the StateSyncEntry of the parent of the file to which this change applies.
        /// </summary>
        [Required]
        public string ParentEntryId { get; set; }
        /// <summary>
        /// The current change status.
        /// </summary>
        public ChangeStatus Status { get; set; }
        /// <summary>
        /// The event type that led to this change being queued.
        /// </summary>
        public SyncFileSystemEventType EventType { get; set; }
        /// <summary>
        /// The time of the event that led to this change being queued.
        /// </summary>
        public DateTime EventTime { get; set; }
        [Required]
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                // Assigning the same path keeps the already computed segment list instead of
                // discarding it.
                if (value == _filePath)
                    return;
                _filePath = value;
                _filePathSegments = new Lazy<PathSegmentList>(GetFilePathSegments);
            }
        }
        private Lazy<PathSegmentList> _filePathSegments;
        private string _filePath;
        public DateTimeOffset LastWriteTime { get; set; }
        public DateTimeOffset CreationTime { get; set; }
        public SyncEntryAttributes Attributes { get; set; }
        public long Size { get; set; }
        public string ContentVersion { get; set; }


        /// <summary>
        /// These members are computed from stored fields and are excluded from the database
        /// mapping.
        /// </summary>
        [NotMapped]
        public bool IsDirectory => Attributes.HasFlag(SyncEntryAttributes.Directory);
        [NotMapped]
        public bool IsHidden => Attributes.HasFlag(SyncEntryAttributes.Hidden);
        [NotMapped]
        public PathSegmentList FilePathSegments => _filePathSegments.Value;

        /// <summary>
        /// Only used when <see cref="EventType"/> is <see cref="SyncFileSystemEventType.Moved"/>; the previous file path.
        /// </summary>
        public string OldFilePath { get; set; }


        /// <summary>
        /// Returns a description of the instance.
        /// </summary>
        public string Trace() => Trace(false);

        /// <summary>
        /// Returns a description of the instance.
        /// </summary>
        internal string Trace(bool parens = true)
        {
            // Optional fields are omitted when null or at their default, so trace lines stay
            // short; Size is always written, even when zero.
            StringBuilder builder = new StringBuilder();
            if (parens)
                builder.Append('[');

            builder.Append("ChangeId='");
            builder.Append(Id);
            builder.Append("' Type=");
            builder.Append(EventType);

            if (EntryId != null)
            {
                builder.Append(" EntryId='");
                builder.Append(EntryId);
                builder.Append('\'');
            }
            if (EventEndPointIdentifier != null)
            {
                builder.Append(" EventEndPoint='");
                builder.Append(EventEndPointIdentifier);
                builder.Append('\'');
            }
            // Treats DateTime.MinValue as not set; any other value is converted to local time and
            // written in round-trip format.
            if (EventTime != DateTime.MinValue)
            {
                builder.Append(" Time=");
                builder.Append(((DateTime)EventTime).ToLocalTime().ToString("o"));
            }
            if (FilePath != null)
            {
                builder.Append(" Path='");
                builder.Append(FilePath);
                builder.Append('\'');
            }

            if (LastWriteTime.DateTime != DateTime.MinValue)
            {
                builder.Append(" LastWrite=");
                builder.Append(LastWriteTime.ToLocalTime());
            }
            if (CreationTime.DateTime != DateTime.MinValue)
            {
                builder.Append(" Creation=");
                builder.Append(CreationTime.ToLocalTime());
            }
            if (Attributes != default)
            {
                builder.Append(" Atts=");
                builder.Append(Attributes);
            }
            builder.Append(" Size=");
            builder.Append(Size);
            if (ContentVersion != null)
            {
                builder.Append(" Version='");
                builder.Append(ContentVersion);
                builder.Append('\'');
            }

            if (OldFilePath != null)
            {
                builder.Append(" OldFilePath='");
                builder.Append(OldFilePath);
                builder.Append('\'');
            }

            if (parens)
                builder.Append(']');

            return builder.ToString();
        }

        /// <summary>
        /// Returns a description of the instance.
        /// </summary>
        public override string ToString()
        {
            // A move shows the previous path before the new one, for example "Moved: a/x.txt =>
            // b/x.txt".
            if (OldFilePath == null)
                return EventType + ": " + FilePath;
            else
                return EventType + ": " + OldFilePath + " => " + FilePath;
        }


        private PathSegmentList GetFilePathSegments()
        {
            // A null path yields a null segment list rather than an empty one.
            if (FilePath == null)
                return null;

            return new PathSegmentList(FilePath);
        }
    }
}
