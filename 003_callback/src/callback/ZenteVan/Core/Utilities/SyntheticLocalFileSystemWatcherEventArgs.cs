/*
 * Event arguments for a file system event composed from several underlying watcher events. The
 * constructor passes every value to the base class and also copies the identifiers into internal
 * fields, and SourceEvents exposes the internal list of composing events without letting callers
 * change it.
 */
using System.IO;

namespace callback.ZenteVan.Core.Utilities {
    /// <summary>
    /// Contains information about a file or directory event that is returned by a file system watcher.
    /// </summary>
    public sealed class SyntheticLocalFileSystemWatcherEventArgs : LocalFileSystemWatcherEventArgs {
        /// <summary>
        /// Internal, so only code in this assembly creates these events; id, parentId and
        /// oldParentId are stored both in the base and in the internal fields below.
        /// </summary>
        internal SyntheticLocalFileSystemWatcherEventArgs(string path, string oldPath, WatcherChangeTypes action, DateTime creationTime, DateTime lastModificationTime, DateTime lastChangeTime, DateTime lastAccessTime, ulong allocatedLength, long size, FileAttributes attributes, UInt32 reparsePointTag, ulong id, ulong parentId, ulong? oldParentId, string volumeGuid) :
            base(path, oldPath, action, creationTime, lastModificationTime, lastChangeTime, lastAccessTime, allocatedLength, size, attributes, reparsePointTag, id, parentId, oldParentId, volumeGuid) {
            _id = id;
            _parentId = parentId;
            _oldParentId = oldParentId;
        }

        /// <summary>
        /// The file events that comprise the synthetic event.
        /// </summary>
        public IReadOnlyList<LocalFileSystemWatcherEventArgs> SourceEvents {
            // Returns a read-only wrapper over the live list, so later additions to _sourceEvents
            // show through; when the list is null an empty array is returned instead of null.
            get {
                if (_sourceEvents != null) {
                    return _sourceEvents.AsReadOnly();
                }

                return Array.Empty<LocalFileSystemWatcherEventArgs>();
            }
        }

        internal ulong _id;
        internal ulong _parentId;
        internal ulong? _oldParentId;
        internal bool _invalid;

        /// <summary>
        /// Left null by the constructor; SourceEvents treats null as no source events.
        /// </summary>
        internal List<LocalFileSystemWatcherEventArgs> _sourceEvents;
    }
}
