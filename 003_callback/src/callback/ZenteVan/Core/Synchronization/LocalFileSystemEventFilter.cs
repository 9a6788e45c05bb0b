/*
 * A time-limited set of event criteria: Matches accepts an event when any def in Defs does, and
 * IsExpired turns true once MaximumDuration has passed since construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using callback.ZenteVan.Core.Utilities;

namespace callback.ZenteVan.Core.Synchronization
{
    public class LocalFileSystemEventFilter
    {
        private readonly HashSet<LocalFileSystemEventFilterDef> _defs = new HashSet<LocalFileSystemEventFilterDef>();

        public LocalFileSystemEventFilter(TimeSpan maximumDuration)
        {
            this.CreationTime = DateTime.Now;
            this.MaximumDuration = maximumDuration;
        }

        public DateTime CreationTime { get; }
        public TimeSpan MaximumDuration { get; }

        public bool IsExpired => this.LeftDuration.TotalMilliseconds <= 0;
        /// <summary>
        /// All is true on an empty set, so a filter without defs reports its maximum reached.
        /// </summary>
        internal bool HasReachedMaximum => this.Defs.All(d => d.HasReachedMaximum);
        public TimeSpan LeftDuration
        {
            get
            {
                var result = this.MaximumDuration - (DateTime.Now - this.CreationTime);
                // Clamped so a 2 s filter created 2.5 s ago reports zero, not -0.5 s.
                if (result.TotalMilliseconds <= 0) { result = TimeSpan.Zero; }
                return result;
            }
        }

        public virtual ISet<LocalFileSystemEventFilterDef> Defs => this._defs;

        public virtual bool Matches(LocalFileSystemWatcherEventArgs e)
        {
            if (e == null) { throw new ArgumentNullException("e"); }
            // Any stops at the first accepting def, so only that def's Count rises.
            return this.Defs.Any(d => d.Matches(e));
        }
    }
}
