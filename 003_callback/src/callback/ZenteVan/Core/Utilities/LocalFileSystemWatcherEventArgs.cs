/*
 * Holds immutable data about one change, built either from a native record or by synthesis. The
 * constructor stamps EventTime and turns the 64-bit file ids into Guids through
 * LocalFileSystemWatcher.ToGuidId, so watchers and callers compare ids as Guids.
 */
using System;
using System.IO;

namespace callback.ZenteVan.Core.Utilities {
    /// <summary>
    /// The constructor is internal, so instances are made only inside this assembly.
    /// </summary>
    public class LocalFileSystemWatcherEventArgs : EventArgs {
        internal LocalFileSystemWatcherEventArgs(
            string path,
            string oldPath,
            WatcherChangeTypes action,
            DateTime creationTime,
            DateTime lastModificationTime,
            DateTime lastChangeTime,
            DateTime lastAccessTime,
            ulong allocatedLength,
            long size,
            FileAttributes attributes,
            uint reparsePointTag,
            UInt64 id,
            UInt64 parentId,
            UInt64? oldParentId,
            string volumeGuid) {
            // Local time at which the args object was built, not when the change happened; the
            // merge window in OnPreviewEvent is measured with it.
            EventTime = DateTime.Now;

            Path = path;
            OldPath = oldPath;
            Action = action;
            CreationTime = creationTime;
            LastModificationTime = lastModificationTime;
            LastChangeTime = lastChangeTime;
            LastAccessTime = lastAccessTime;
            AllocatedLength = allocatedLength;
            Size = size;
            Attributes = attributes;
            ReparsePointTag = reparsePointTag;
            Id = LocalFileSystemWatcher.ToGuidId(id);
            ParentId = LocalFileSystemWatcher.ToGuidId(parentId);
            VolumeGuid = volumeGuid;

            // OldParentId stays null unless a parent id for the old name was supplied, as happens
            // for renames.
            if (oldParentId != null) {
                OldParentId = LocalFileSystemWatcher.ToGuidId(oldParentId.Value);
            }
        }

        public string Path { get; }

        public string OldPath { get; }

        public WatcherChangeTypes Action { get; }

        public DateTime CreationTime { get; }

        public DateTime LastModificationTime { get; }

        public DateTime LastChangeTime { get; }

        public DateTime LastAccessTime { get; }

        public ulong AllocatedLength { get; }

        public long Size { get; }

        public FileAttributes Attributes { get; }

        public uint ReparsePointTag { get; }

        public Guid Id { get; }

        public Guid ParentId { get; }

        public string VolumeGuid { get; }

        public Guid? OldParentId { get; }

        public DateTime EventTime { get; }

        /// <summary>
        /// Yields, for example, "Created 00000001-0000-0000-0000-000000000000 Path:'C:\d\a.txt'",
        /// with OldPath and OldParentId appended only when set.
        /// </summary>
        public override string ToString() {
            string res = Action.ToString() + " " + Id.ToString();

            if (Path != null) {
                res += " Path:'" + Path + "'";
            }

            if (OldPath != null) {
                res += " OldPath:'" + OldPath + "'";
            }

            if (OldParentId != null) {
                res += " OldParentId:" + OldParentId.Value;
            }

            return res;
        }
    }
}
