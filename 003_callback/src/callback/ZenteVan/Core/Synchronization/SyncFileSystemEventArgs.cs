using System;
using System.Collections.Generic;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// An event argument class for synchronization file change events.
    /// </summary>
    public class SyncFileSystemEventArgs : EventArgs
    {

        /// <summary>
        /// Initializes a new <see cref="SyncFileSystemEventArgs"/> instance.
        /// </summary>
        /// <param name="type">The event type.</param>
        /// <param name="time">The time of the event.</param>
        /// <param name="entry">The entry state.</param>
        /// <param name="oldEntry">The previous entry state.</param>
        public SyncFileSystemEventArgs(SyncFileSystemEventType type, DateTime time, StateSyncEntry entry, StateSyncEntry oldEntry = null)
            : this(new SyncFileSystemEvent(type, time, entry, oldEntry))
        {
        }


        /// <summary>
        /// Initializes a new <see cref="SyncFileSystemEventArgs"/> instance.
        /// </summary>
        public SyncFileSystemEventArgs(SyncFileSystemEvent @event)
            : this(new[] { @event ?? throw new ArgumentNullException(nameof(@event)) })
        {
        }


        /// <summary>
        /// Initializes a new <see cref="SyncFileSystemEventArgs"/> instance.
        /// </summary>
        public SyncFileSystemEventArgs(IReadOnlyList<SyncFileSystemEvent> events)
        {
            if (events == null)
                throw new ArgumentNullException(nameof(events));
            if (events.Count == 0)
                throw new ArgumentException(null, nameof(events));
            Events = events;
        }


        /// <summary>
        /// The underlying events.
        /// </summary>
        public IReadOnlyList<SyncFileSystemEvent> Events { get; }
    }
}
