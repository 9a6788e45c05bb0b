namespace callback.ZenteVan.Core {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using callback.ZenteVan.Core.Ipc;
    using callback.ZenteVan.Core.Utilities;
    using callback.ZenteVan.Core.WindowsShell;

    /// <summary>
    /// A list of <see cref="ShellItemId"/>.
    /// </summary>
    public class ShellItemIdList : IReadOnlyList<ShellItemId>, IEquatable<ShellItemIdList>, IWithIdList {

        /// <summary>
        /// Built on first access through a shell call and then shared by every caller.
        /// </summary>
        static readonly Lazy<ShellItemIdList> _desktopIdList = new(()
            => ShellUtilities.GetFolderLocation(CSIDL.CSIDL_DESKTOP, true));

        Lazy<ShellItemIdList> _parent;
        Lazy<ShellItemIdList> _relativeFromParent;
        Lazy<bool> _containsKnownId;
        Lazy<int> _hashCode;
        Lazy<byte[]> _data;

        /// <summary>
        /// Create a new, empty, non-terminating list.
        /// </summary>
        public ShellItemIdList() : this((IEnumerable<ShellItemId>?)null) { }

        /// <summary>
        /// Create a new list from data.
        /// </summary>
        /// <param name="data"></param>
        public ShellItemIdList(byte[] data) : this(data, 0) { }

        /// <summary>
        /// Create a new list from data.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="offset"></param>
        public ShellItemIdList(byte[]? data, int offset) : this() {
            // Null or empty data leaves just the terminator that the chained constructor added.
            if (data is null || data.Length is 0)
                return;

            while (true) {
                // The offset must leave room for a 2-byte header; data that runs out before a zero
                // size field throws instead of stopping.
                if (offset < 0 || offset > data.Length - ShellItemId.HeaderSize)
                    throw new ArgumentException(null, nameof(data));
                var size = BitConverter.ToUInt16(data, offset);
                if (size is 0)
                    break;
                // Sizes 1 and values past the end of the data are rejected; each item is copied,
                // so the list does not alias the input array.
                if (size < ShellItemId.HeaderSize || size > data.Length - offset)
                    throw new ArgumentException(null, nameof(data));
                var bytes = new byte[size];
                Array.Copy(data, offset, bytes, 0, size);
                var id = new ShellItemId(bytes);
                // Inserts before the trailing terminator, keeping it last.
                this._list.Insert(this.IdCount, id);
                offset += size;
            }
        }

        /// <summary>
        /// Create a new list from a list of items.
        /// </summary>
        /// <param name="ids"></param>
        public ShellItemIdList(params ShellItemId[] ids) : this((IEnumerable<ShellItemId>)ids) { }

        /// <summary>
        /// This initializer runs before every constructor body, so _list is never null.
        /// </summary>
        readonly List<ShellItemId> _list = new();

        /// <summary>
        /// Create a new list from a list of items.
        /// </summary>
        /// <param name="ids"></param>
        public ShellItemIdList(IEnumerable<ShellItemId>? ids) {
            this.ClearCache();

            if (ids is not null)
                this._list.AddRange(ids);

            // Guarantees exactly one terminator at the end; an input that already ends in one is
            // not given a second.
            if (this._list.Count is 0 || !this._list[^1].IsTerminator)
                this._list.Add(ShellItemId.Terminator);
        }

        /// <summary>
        /// Create a list from a list of items.
        /// Used internally.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="id"></param>
        public ShellItemIdList(ShellItemIdList parent, ShellItemId id) {
            if (parent is null)
                throw new ArgumentNullException(nameof(parent));
            if (id is null)
                throw new ArgumentNullException(nameof(id));

            this.ClearCache();
            // Copies the parent's items, so changes to the parent after construction do not show
            // here.
            this._list = parent._list.ToList();
            this._list.Insert(this.IdCount, id);
        }

        internal static IEnumerable<ShellItemIdList> FromPointerList(byte[]? bytes) {
            if (bytes != null) {
                // Each entry is a 4-byte length followed by an ID list; a buffer of 4 bytes or
                // fewer cannot hold a non-empty entry.
                if (bytes.Length <= 4)
                    yield break;

                // Pinned so that the raw pointer stays valid across yields; the finally block also
                // runs when the caller stops enumerating early.
                var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                try {
                    var ptr = handle.AddrOfPinnedObject();
                    var cur = ptr;
                    for (; ; ) {
                        var position = cur.ToInt64() - ptr.ToInt64();
                        if (position > bytes.Length - 4)
                            break;
                        var size = Marshal.ReadInt32(cur);
                        if (size is 0)
                            break;
                        // Stops quietly on a negative length or one that runs past the buffer,
                        // rather than throwing.
                        if (size < 0 || size > bytes.Length - position - 4)
                            break;
                        cur += 4;
                        // FromPointer returns null for sizes of 2 or less, and those entries are
                        // skipped.
                        if (FromPointer(cur, size) is var list && list is not null)
                            yield return list;
                        cur += size;
                        if (cur.ToInt64() - ptr.ToInt64() == bytes.Length)
                            break;
                    }
                } finally {
                    handle.Free();
                }
            }
        }

        /// <summary>
        /// Create a new list from a list of paths in the file system.
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="fullPath"></param>
        /// <param name="attributes"></param>
        /// <returns></returns>
        public static ShellItemIdList FromFileSystem(ShellItemIdList? prefix, string? fullPath, FileAttributes attributes) {
            var list = new ShellItemIdList(prefix);
            if (fullPath is not null) {
                // Every segment except the last is created as a directory; only the last one gets
                // the caller's attributes.
                var split = new PathSegmentList(fullPath, null);
                for (var i = 0; i < split.Segments.Count; i++) {
                    var seg = split.Segments[i];
                    ShellItemId id;
                    if (i == split.Segments.Count - 1) {
                        id = ShellItemId.FromFileSystem(seg, attributes);
                    } else {
                        id = ShellItemId.FromFileSystem(seg, FileAttributes.Directory);
                    }
                    list.Add(id);
                }
            }
            return list;
        }

        /// <summary>
        /// Create a new list from a pointer, as returned by various shell APIs.
        /// </summary>
        /// <param name="pidl"></param>
        /// <param name="pidlSize"></param>
        /// <param name="freePidl"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static ShellItemIdList? FromPointer(IntPtr pidl, int pidlSize = int.MaxValue, bool freePidl = false) {
            // A pidl of 2 bytes or less holds at most a terminator, so null is returned rather
            // than an empty list.
            if (pidl == IntPtr.Zero || pidlSize <= 2)
                return null;
            
            var list = new ShellItemIdList();
            var cur = pidl;
            var actSize = 0;
            while (true) {
                var size = (ushort)Marshal.ReadInt16(cur);
                if (size is 0) {
                    // last item
                    if (pidlSize != int.MaxValue && actSize + 2 != pidlSize)
                        throw new ArgumentException(null, nameof(pidlSize));
                    // The pointer is freed only on success; if this throws, the caller still owns
                    // pidl.
                    if (freePidl && pidl != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(pidl);

                    return list;
                }

                // Checked before copying, so a size field larger than the remaining bytes throws
                // instead of reading past the block.
                if (pidlSize != int.MaxValue && size > pidlSize - 2 - actSize)
                    throw new ArgumentException(null, nameof(pidlSize));

                var bytes = new byte[size];
                Marshal.Copy(cur, bytes, 0, size);
                var id = new ShellItemId(bytes);
                // Writes _list directly, which skips Add's cache reset; the list is new, so its
                // lazies are still unevaluated.
                list._list.Insert(list.IdCount, id);
                cur += size;
                actSize += size;
            }
        }

        ShellItemIdList IWithIdList.IdList => this;

        /// <summary>
        /// The desktop ID list, for convenience.
        /// </summary>
        public static ShellItemIdList Desktop => _desktopIdList.Value;

        /// <summary>
        /// Indexer.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ShellItemId this[int index] => this._list[index];

        /// <summary>
        /// Number of items, including any terminator.
        /// </summary>
        public int Count => this._list.Count;

        /// <summary>
        /// Number of items not including the terminator.
        /// </summary>
        public int IdCount => this._list.Count - 1;

        /// <summary>
        /// Size in bytes of the list including its terminator.
        /// </summary>
        public ushort Size => (ushort)this.Data.Length;

        /// <summary>
        /// The last element, if any.
        /// </summary>
        public ShellItemId? Last => (this._list.Count > 1) ? this._list[^2] : null;

        /// <summary>
        /// Check whether this is the terminator alone (i.e. the desktop).
        /// </summary>
        public bool IsTerminator => this._list.Count == 1 && this._list[0].IsTerminator;

        /// <summary>
        /// For debugging.
        /// </summary>
        public string DebugString => string.Join(@"\", this._list.Select(l => l.DebugString));

        /// <summary>
        /// The parent of this item list - i.e. all the items backwards, minus the last two items (a list may have a trailing terminator, in which case we have to exclude that too).
        /// </summary>
        public ShellItemIdList Parent => this._parent.Value;

        /// <summary>
        /// Raw data for this item.
        /// </summary>
        public byte[] Data => this._data.Value;

        /// <summary>
        /// Whether this list contains any item that is known (i.e. corresponds to a shell object).
        /// </summary>
        public bool ContainsKnownId => this._containsKnownId.Value;

        bool GetContainsKnownId() {
            return this._list.Any(l => l.IsKnown);
        }

        ShellItemIdList? GetParent()
            => this._list.Count > 1 ? new(this._list.Take(this.Count - 2)) : null;

        ShellItemIdList? GetRelativeFromParent()
            => this._list.Count > 1 ? new(this._list.Skip(this.Count - 2)) : null;

        /// <summary>
        /// Clear cached stuff. Used internally, stuff is cleared automatically when the list changes.
        /// </summary>
        protected virtual void ClearCache() {
            // Every Lazy is replaced, so values computed before a change are never served
            // afterwards.
            this._parent = new(this.GetParent);
            this._relativeFromParent = new(this.GetRelativeFromParent);
            this._containsKnownId = new(this.GetContainsKnownId);
            this._hashCode = new(this.ComputeHashCode);
            this._data = new(this.GetData);
        }

        /// <summary>
        /// Clone this instance.
        /// </summary>
        /// <returns></returns>
        public ShellItemIdList Clone() {
            // Goes through the IEnumerable constructor; items are shared, only the list is new.
            return new ShellItemIdList(this);
        }

        /// <summary>
        /// Return the file system path that corresponds to this list (if any).
        /// </summary>
        /// <returns></returns>
        public string GetFileSystemPath() => ShellUtilities.GetFileSystemPath(this);

        internal string GetFileSystemPathDangerous() => ShellUtilities.GetFileSystemPathDangerous(this);

        /// <summary>
        /// Return the path corresponding to this list. Not all lists have a path.
        /// </summary>
        /// <returns></returns>
        public string GetPath() => ShellUtilities.GetPath(this);

        internal string GetPathDangerous() => ShellUtilities.GetPathDangerous(this);

        /// <summary>
        /// Get the name of this list.
        /// </summary>
        /// <param name="designName"></param>
        /// <returns></returns>
        public string GetName(SIGDN designName) => ShellUtilities.GetName(this, designName);

        internal string GetNameDangerous(SIGDN designName) => ShellUtilities.GetNameDangerous(this, designName);

        /// <summary>
        /// Check whether this is a child of the specified parent ID list.
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public bool IsChildOf(ShellItemIdList parent) {
            if (parent is null)
                throw new ArgumentNullException(nameof(parent));

            // The parent's terminator is not compared, so any list that starts with the parent's
            // items matches.
            if (parent.Count > this.Count)
                return false;

            for (var i = 0; i < parent.IdCount; i++)
                if (!parent[i].Equals(this[i]))
                    return false;

            return true;
        }

        /// <summary>
        /// Split the last two elements from this list.
        /// </summary>
        public ShellItemIdList? RelativeFromParent => this._relativeFromParent.Value;

        /// <summary>
        /// Check if this is a child of <paramref name="parent"/> and return itself if it is,
        /// <c>null</c> otherwise.
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public ShellItemIdList? IsChildOrSelfOf(ShellItemIdList parent)
            => this.IsChildOf(parent) ? this : null;

        public int ComparesAsAbsolute(ShellItemIdList idList, SHCIDS comparison = SHCIDS.SHCIDS_NONE, bool throwOnError = true) {
            if (idList is null)
                return 1;
            return Folder.CompareAbsoluteIdLists(this, idList, comparison, throwOnError);
        }

        /// <summary>
        /// Get a relative id list that is relative to this id list.
        /// </summary>
        /// <param name="parent"></param>
        /// <returns></returns>
        public ShellItemIdList? GetAsRelativeFrom(ShellItemIdList parent) {
            if (parent is null)
                throw new ArgumentNullException(nameof(parent));

            if (parent.Count > this.Count)
                return null;

            int i;
            for (i = 0; i < parent.Count; i++) {
                // Stops at the parent's terminator; the remaining items, terminator included, form
                // the result.
                if (parent[i].IsTerminator)
                    break;
                if (!parent[i].Equals(this[i]))
                    return null;
            }

            var lst = new ShellItemIdList();
            // Add ignores the terminator, and the new list already has its own.
            for (; i < this.Count; i++)
                lst.Add(this[i]);
            return lst;
        }

        /// <summary>
        /// Add items to this list.
        /// </summary>
        /// <param name="child"></param>
        public void AddRange(IEnumerable<ShellItemId> child) {
            if (child is null)
                throw new ArgumentNullException(nameof(child));

            foreach (var item in child) {
                if (!item.IsTerminator)
                    this.Add(item);
            }
        }

        /// <summary>
        /// Add an item to this list <i>before</i> any trailing terminator.
        /// </summary>
        /// <param name="id"></param>
        public void Add(ShellItemId id) {
            if (id is null)
                throw new ArgumentNullException(nameof(id));

            if (id.IsTerminator)
                return;

            this.ClearCache();
            // IdCount is read after ClearCache, but it depends only on _list, so the insert still
            // lands before the terminator.
            this._list.Insert(this.IdCount, id);
        }

        /// <summary>
        /// Copy this list to a pointer in unmanaged memory, as expected by several shell APIs.
        /// </summary>
        /// <returns></returns>
        public IntPtr CopyToPointer() => this.CopyToPointer(out _);

        /// <summary>
        /// Copy this list to a pointer in unmanaged memory, as expected by several shell APIs.
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public virtual IntPtr CopyToPointer(out int size) {
            size = 0;
            // Size always includes the 2-byte terminator, so this branch does not run for a normal
            // list.
            if (this.Size is 0)
                return IntPtr.Zero;

            size = this.Size;
            // The caller owns the memory and must free it with CoTaskMemFree.
            var ptr = Marshal.AllocCoTaskMem(this.Size);
            Marshal.Copy(this.Data, 0, ptr, this.Size);
            return ptr;
        }

        public IEnumerator<ShellItemId> GetEnumerator() => this._list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        /// <summary>
        /// Get a string representation of this list.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
            => this.IdCount.ToString();

        /// <summary>
        /// Equality comparison.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj) => this.Equals(obj as ShellItemIdList);

        /// <summary>
        /// Get raw data for use as the shell expects.
        /// </summary>
        /// <returns></returns>
        protected virtual byte[] GetData() {
            // The sum adds 0 for the terminator, and the extra 2 bytes hold the final zero size
            // field left by the array's zero fill.
            var data = new byte[this._list.Sum(i => i.Size) + 2];
            var offset = 0;
            for (var i = 0; i < this.IdCount; i++) {
                var id = this._list[i];
                // Copies only Size bytes, so any bytes a terminator carries past its header are
                // never written out.
                Array.Copy(id.Data, 0, data, offset, id.Size);
                offset += id.Size;
            }
            return data;
        }

        /// <summary>
        /// Compute hash code for this instance - used internally and cached.
        /// </summary>
        /// <returns></returns>
        protected virtual int ComputeHashCode() {
            unchecked {
                var hash = (int)17;
                foreach (var l in this._list)
                    hash = hash * 31 + l.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() => this._hashCode.Value;

        /// <summary>
        /// Typed equality comparison.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public virtual bool Equals(ShellItemIdList? other) {
            if (other is null)
                return false;

            // Counts include the terminator, so lists of equal length are compared item by item.
            var count = this._list.Count;
            if (count != other._list.Count)
                return false;

            var otherList = other._list;
            for (int i = 0; i < count; i++)
                if (!this._list[i].Equals(otherList[i]))
                    return false;

            return true;
        }

        /// <summary>
        /// Equality comparison.
        /// </summary>
        /// <param name="item1"></param>
        /// <param name="item2"></param>
        /// <returns></returns>
        public static bool operator ==(ShellItemIdList? item1, ShellItemIdList? item2) {
            if (item1 is null)
                // ReSharper disable once HeuristicUnreachableCode
                return item2 is null;
            return item1.Equals(item2);
        }

        /// <summary>
        /// Inequality comparison.
        /// </summary>
        /// <param name="item1"></param>
        /// <param name="item2"></param>
        /// <returns></returns>
        public static bool operator !=(ShellItemIdList? item1, ShellItemIdList? item2) {
            if (item1 is null)
                // ReSharper disable once HeuristicUnreachableCode
                return item2 is not null;
            return !item1.Equals(item2);
        }

        /// <summary>
        /// Hexadecimally dump the contents of this item list's data.
        /// </summary>
        /// <returns></returns>
        public string ToHexa() => this.ToHexa(null);

        /// <summary>
        /// Hexadecimally dump the contents of this item list's data.
        /// </summary>
        /// <param name="debugInfo"></param>
        /// <returns></returns>
        public string ToHexa(string? debugInfo) {
            var str = this.Data.ToHexa();
            if (debugInfo is not null)
                str = $"{debugInfo}: {str}";
            return str;
        }

        /// <summary>
        /// Hexadecimally dump the contents of this item list's data.
        /// </summary>
        /// <returns></returns>
        public string ToHexaDump() => this.ToHexaDump(null);

        /// <summary>
        /// Hexadecimally dump the contents of this item list's data.
        /// </summary>
        /// <param name="debugInfo"></param>
        /// <returns></returns>
        public virtual string ToHexaDump(string? debugInfo) {
            var str = this.Data.ToHexaDump(null);
            if (debugInfo is not null)
                str = $"{debugInfo}: {str}";
            return str;
        }

        /// <summary>
        /// Notify the shell that shell views containing this item may need to be refreshed.
        /// </summary>
        public void RefreshShellViews()
            => this.RefreshShellViews(RefreshViewsOptions.None);

        /// <summary>
        /// Notify the shell that shell views containing this item may need to be refreshed.
        /// </summary>
        public virtual void RefreshShellViews(RefreshViewsOptions options)
            => IpcServer.Default.RefreshShellViews(this.Data, options);

        /// <summary>
        /// Reset cached thumbnail of this item.
        /// </summary>
        public virtual void ResetShellThumbnail()
            => IpcServer.Default.ResetShellThumbnail(true, this.Data);
    }
}
