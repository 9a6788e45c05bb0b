using System;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// A synchronization event that has occurred in an <see cref="EndPointSynchronizer"/>.
    /// </summary>
    public class StateEvent : IComparable, IComparable<StateEvent>
    {

        /// <summary>
        /// Initializes a new StateEvent instance.
        /// </summary>
        public StateEvent(StateSyncEntry entry, StateSyncEntry oldEntry = null, SyncFileSystemEvent @event = null)
        {
            // Only the entry is required; the old entry and the file system event are optional.
            if (entry == null)
                throw new ArgumentNullException(nameof(entry));

            Entry = entry;
            OldEntry = oldEntry;
            Event = @event;
            // Local time of construction, not the time of the underlying event; CompareTo prefers
            // Event.EventTime when an event is attached.
            EventTime = DateTime.Now;
        }

        /// <summary>
        /// The state entry.
        /// </summary>
        public StateSyncEntry Entry { get; }
        /// <summary>
        /// The old state entry.
        /// </summary>
        public StateSyncEntry OldEntry { get; }
        /// <summary>
        /// The synchronization event.
        /// </summary>
        public virtual SyncFileSystemEvent Event { get; set; }
        /// <summary>
        /// The time the event occurred.
        /// </summary>
        public virtual DateTime EventTime { get; set; }


        /// <summary>
        /// Returns a description of the instance.
        /// </summary>
        public override string ToString()
        {
            return $"@{EventTime} Entry:{Entry.Trace()} Event:{Event}";
        }


        int IComparable.CompareTo(object obj) => CompareTo(obj as StateEvent);
        /// <summary>
        /// Compares this instance to another StateEvent instance.
        /// </summary>
        public virtual int CompareTo(StateEvent other)
        {
            // Events without a file system event fall back to their own EventTime, so mixed lists
            // still sort by time.
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            if (Event == null)
            {
                if (other.Event == null)
                    return EventTime.CompareTo(other.EventTime);
                else
                {
                    int noEventByTime = EventTime.CompareTo(other.Event.EventTime);
                    return noEventByTime != 0 ? noEventByTime : -1;
                }
            }

            if (other.Event == null)
            {
                int otherNoEventByTime = Event.EventTime.CompareTo(other.EventTime);
                return otherNoEventByTime != 0 ? otherNoEventByTime : 1;
            }

            // Events order by time; events at the same time order by the numeric value of the
            // event type, with events without a file system event first.
            int byEventTime = Event.EventTime.CompareTo(other.Event.EventTime);
            if (byEventTime != 0)
                return byEventTime;

            return ((int)Event.Type).CompareTo((int)other.Event.Type);
        }

    }
}
