using System;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// A <see cref="StateSyncEntry"/> in combination with its <see cref="EndPointSynchronizer"/> and <see cref="RelativeFilePath"/>.
    /// </summary>
    public sealed class StateEntry
    {

        /// <summary>
        /// Initializes a new StateEntry instance.
        /// </summary>
        public StateEntry(EndPointSynchronizer synchronizer, StateSyncEntry entry, string relativeFilePath)
        {
            // Both the synchronizer and the entry are required, but the relative path may be null;
            // ToString then shows an empty path before the colon.
            if (synchronizer == null)
                throw new ArgumentNullException(nameof(synchronizer));
            if (entry == null)
                throw new ArgumentNullException(nameof(entry));

            Synchronizer = synchronizer;
            Entry = entry;
            RelativeFilePath = relativeFilePath;
        }

        /// <summary>
        /// The sending <see cref="EndPointSynchronizer"/>.
        /// </summary>
        public EndPointSynchronizer Synchronizer { get; }
        /// <summary>
        /// The <see cref="StateSyncEntry"/>.
        /// </summary>
        public StateSyncEntry Entry { get; }
        /// <summary>
        /// A relative file path of the file represented by <see cref="Entry"/>.
        /// </summary>
        public string RelativeFilePath { get; }

        /// <summary>
        /// Returns a string representation for the instance.
        /// </summary>
        public override string ToString()
        {
            // Entry is never null after construction, so the null-conditional only guards an
            // override of Entry.ToString returning null.
            return RelativeFilePath + ": " + Entry?.ToString();
        }
    }
}
