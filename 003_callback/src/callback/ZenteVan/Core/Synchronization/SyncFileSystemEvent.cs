using System;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// A file system event for an <see cref="EndPointSynchronizer"/>.
    /// </summary>
    public class SyncFileSystemEvent : IComparable, IComparable<SyncFileSystemEvent>
    {

        /// <summary>
        /// Initializes a new <see cref="SyncFileSystemEvent"/> instance.
        /// </summary>
        /// <param name="type">The event type.</param>
        /// <param name="time">The time of the event.</param>
        /// <param name="entry">The entry state.</param>
        /// <param name="oldEntry">The previous entry state.</param>
        public SyncFileSystemEvent(SyncFileSystemEventType type, DateTime time, StateSyncEntry entry, StateSyncEntry oldEntry = null)
        {
            // A move requires the old entry, and the old and new entry must not count as an
            // invalid move.
            if (entry == null)
                throw new ArgumentNullException(nameof(entry));
            if (type == SyncFileSystemEventType.Moved && oldEntry == null)
                throw new ArgumentNullException(nameof(oldEntry), $"{nameof(oldEntry)} must be provided for a {nameof(SyncFileSystemEventType.Moved)} event.");
            if (type == SyncFileSystemEventType.Moved && EndPointSynchronizer.IsInvalidMove(entry, oldEntry))
                throw new ArgumentException($"newEntry and {nameof(oldEntry)} must have a different {nameof(StateSyncEntry.Id)}, {nameof(StateSyncEntry.ParentId)}, or {nameof(StateSyncEntry.Name)} for a {nameof(SyncFileSystemEventType.Moved)} event.", nameof(oldEntry));
            Type = type;
            Entry = entry;
            OldEntry = oldEntry;
            EventTime = time;
        }


        /// <summary>
        /// Returns the type of event.
        /// </summary>
        public SyncFileSystemEventType Type { get; }
        /// <summary>
        /// Returns the entry associated with this event.
        /// </summary>
        public StateSyncEntry Entry { get; }
        /// <summary>
        /// Returns the old entry associated with this event, for moved items only.
        /// </summary>
        public StateSyncEntry OldEntry { get; }
        /// <summary>
        /// The time the event occurred.
        /// </summary>
        public DateTime EventTime { get; }

        int IComparable.CompareTo(object obj) => CompareTo(obj as SyncFileSystemEvent);
        /// <summary>
        /// Compares this instance to another event.
        /// </summary>
        public virtual int CompareTo(SyncFileSystemEvent other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            // Ordering uses the supplied event time only; the type is ignored here.
            return EventTime.CompareTo(other.EventTime);
        }

        /// <summary>
        /// Returns a string representation for the instance.
        /// </summary>
        public override string ToString()
        {
            // OldEntry is guaranteed for moves by the constructor, so it is safe to trace only in
            // that branch.
            if (Type == SyncFileSystemEventType.Moved)
                return $"{Type} {OldEntry.Trace()} => {Entry.Trace()}";
            else
                return $"{Type} {Entry.Trace()}";
        }
    }
}
