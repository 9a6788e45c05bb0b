using System.Collections.Generic;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// A group of associated <see cref="StateSyncChange"/> items.
    /// </summary>
    public class StateSyncChangeGroup
    {

        /// <summary>
        /// The root change from which the group item changes are related.
        /// </summary>
        public virtual StateSyncChange RootChange { get; set; }
        /// <summary>
        /// The underlying <see cref="StateSyncChange"/> items for this instance.
        /// </summary>
        public IList<StateSyncChange> Changes => _changes;

        /// <summary>
        /// The list is created once and never replaced, so callers add changes through Changes
        /// rather than assigning a new collection.
        /// </summary>
        private readonly List<StateSyncChange> _changes = new List<StateSyncChange>();

        /// <summary>
        /// Returns a string description of this instance.
        /// </summary>
        public override string ToString()
        {
            return RootChange?.ToString();
        }
    }
}
