/*
 * Describes one file system event to expect, where each null criterion matches anything, and
 * counts the events it accepts. Matches checks action, path and old path in turn, and stops
 * accepting once Count reaches MaximumCount.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using callback.ZenteVan.Core.Utilities;

namespace callback.ZenteVan.Core.Synchronization
{
    public class LocalFileSystemEventFilterDef : IEquatable<LocalFileSystemEventFilterDef>
    {
        public LocalFileSystemEventFilterDef(WatcherChangeTypes? action = null, string path = null, string oldPath = null)
        {
            this.Action = action;
            this.Path = path;
            this.OldPath = oldPath;
            // With the default of one, a def accepts a single event and then rejects the rest.
            this.MaximumCount = 1;
        }

        public WatcherChangeTypes? Action { get; }
        /// <summary>
        /// Can be relative or absolute path.
        /// </summary>
        public string Path { get; }
        /// <summary>
        /// Can be relative or absolute path.
        /// </summary>
        public string OldPath { get; }

        public virtual int? MaximumCount { get; set; }
        public virtual int Count { get; set; }
        /// <summary>
        /// A null MaximumCount means no limit, so the def never reaches its maximum.
        /// </summary>
        public bool HasReachedMaximum => (this.MaximumCount.HasValue ? (this.Count >= this.MaximumCount.Value) : false);

        public virtual bool Matches(LocalFileSystemWatcherEventArgs e) //note, keep in sync with 'Equals' impl
        {
            if (e == null) { throw new ArgumentNullException("e"); }

            // The limit is checked before the criteria, so a used-up def rejects even an exact
            // match.
            if (this.HasReachedMaximum) { return false; }
            if (this.Action != null && e.Action != this.Action.Value) { return false; }
            if (this.Path != null && e.Path.EqualsIgnoreCase(this.Path) == false) { return false; }
            if (this.OldPath != null && e.OldPath.EqualsIgnoreCase(this.OldPath) == false) { return false; }

            // With MaximumCount 1, the first matching event raises Count to 1 and returns true; a
            // repeat returns false.
            this.Count++;
            return true;
        }

        public override string ToString()
        {
            var items = new List<string>();
            if (this.Action != null) { items.Add("Action: " + this.Action.Value); }
            if (this.Path != null) { items.Add("Path: '" + this.Path + "'"); }
            if (this.OldPath != null) { items.Add("OldPath: '" + this.OldPath + "'"); }
            // Lists only the set criteria; all null gives an empty string.
            return string.Join(", ", items);
        }
        public override int GetHashCode()
        {
            // Paths hash ignoring case, in line with Equals, so defs differing only in case
            // land in the same HashSet slot.
            int hashCode = 0;
            // XOR of the set criteria only; a def with all three null hashes to zero.
            if (this.Action != null) { hashCode ^= this.Action.Value.GetHashCode(); }
            if (this.Path != null) { hashCode ^= StringComparer.OrdinalIgnoreCase.GetHashCode(this.Path); }
            if (this.OldPath != null) { hashCode ^= StringComparer.OrdinalIgnoreCase.GetHashCode(this.OldPath); }
            return hashCode;
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as LocalFileSystemEventFilterDef);
        }
        public bool Equals(LocalFileSystemEventFilterDef other)
        {
            // Action compares as a nullable, so two null actions are equal; Count and MaximumCount
            // are left out, so a HashSet treats defs with equal criteria as duplicates.
            if (other != null
                && other.Action == this.Action
                && other.Path.EqualsIgnoreCase(this.Path)
                && other.OldPath.EqualsIgnoreCase(this.OldPath)) { return true; }
            return false;
        }
    }
}
