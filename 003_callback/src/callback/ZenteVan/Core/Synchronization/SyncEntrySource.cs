using System;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// A <see cref="StateSyncEntry"/> in combination with its underlying <see cref="EndPointSynchronizer"/>.
    /// </summary>
    public class SyncEntrySource : IComparable, IComparable<SyncEntrySource>
    {

        /// <summary>
        /// Initializes a new SyncEntrySource instance.
        /// </summary>
        public SyncEntrySource(EndPointSynchronizer synchronizer, StateSyncEntry entry)
        {
            // Both arguments are required because CompareTo and ToString read them without null
            // checks.
            if (synchronizer == null)
                throw new ArgumentNullException(nameof(synchronizer));
            if (entry == null)
                throw new ArgumentNullException(nameof(entry));
            Synchronizer = synchronizer;
            Entry = entry;
        }


        /// <summary>
        /// The entry.
        /// </summary>
        public StateSyncEntry Entry { get; }
        /// <summary>
        /// The synchronizer to which this item refers.
        /// </summary>
        public EndPointSynchronizer Synchronizer { get; }


        /// <summary>
        /// Returns a stringified representation of this instance.
        /// </summary>
        public override string ToString()
        {
            return $"EndPoint:'{Synchronizer.Identifier}' Id:'{Entry.Id}'";
        }

        int IComparable.CompareTo(object obj) => CompareTo(obj as SyncEntrySource);
        /// <summary>
        /// Compares this instance to another such instance, which can imply a data path preference.
        /// </summary>
        public virtual int CompareTo(SyncEntrySource other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            // A source with direct content access sorts before one without; only when both match
            // does PriorityAsSource decide, lower first.
            if (Synchronizer.DirectContentAccess != null)
            {
                if (other.Synchronizer.DirectContentAccess == null)
                    return -1;
            }
            else if (other.Synchronizer.DirectContentAccess != null)
            {
                return 1;
            }
            return Synchronizer.PriorityAsSource.CompareTo(other.Synchronizer.PriorityAsSource);
        }
    }
}
