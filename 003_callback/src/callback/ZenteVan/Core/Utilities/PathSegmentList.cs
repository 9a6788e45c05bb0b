/*
 * Represents a file-system path as a list of segments split on Path.DirectorySeparatorChar. While
 * parsing, it classifies the path as absolute, drive-rooted, UNC, long (\\?\) or device (\\.\),
 * and it rejects shapes too short for their form. The constructor fixes the segment list and
 * flags; FullPath and Parent are then computed lazily from the list and cached. Combine, StartWith
 * and the Parent chain build new instances through the same constructor, so derived paths are
 * reparsed, except for segments appended by Combine. Equality and hashing use the instance's
 * StringComparer, which is ordinal ignore-case by default.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace callback.ZenteVan.Core.Utilities
{
    public sealed class PathSegmentList : IEquatable<PathSegmentList>, IComparable, IComparable<PathSegmentList>
    {
        /// <summary>
        /// Built from string.Empty: the single empty segment is also the last one, so it is
        /// dropped, leaving no segments, FullPath "" and IsRelative true.
        /// </summary>
        private static readonly PathSegmentList _empty = new PathSegmentList(string.Empty);

        public static PathSegmentList Empty
        {
            get
            {
                return _empty;
            }
        }

        /// <summary>
        /// A null path makes the Split call yield null, so the chained constructor throws
        /// ArgumentNullException for pathComponents.
        /// </summary>
        public PathSegmentList(string path, StringComparer stringComparer = null)
            : this(path?.Split(Path.DirectorySeparatorChar), stringComparer)
        {
        }

        readonly List<string> _list = new List<string>();

        public PathSegmentList(IEnumerable<string> pathComponents, StringComparer stringComparer = null)
        {
            if (pathComponents == null)
            {
                throw new ArgumentNullException(nameof(pathComponents));
            }

            StringComparer = stringComparer ?? StringComparer.OrdinalIgnoreCase;

            // Example with '\' as separator: "\\server\share\x" arrives as ("", "", "server",
            // "share", "x"). The first empty segment marks the path absolute, the second sets
            // IsUnc, and all five segments are kept.
            var segments = pathComponents.ToArray();
            for (int i = 0; i < segments.Length; i++)
            {
                string segment = segments[i];

                if (segment == null)
                {
                    throw new ArgumentException(null, nameof(pathComponents));
                }

                if (_list.Count == 0)
                {
                    // '' => ('', '')
                    if (segment.Length == 0 && segments.Length > 1)
                    {
                        IsAbsolute = true;
                        _list.Add(segment);
                        continue;
                    }

                    // 'C:' => ('C:', ...), '\\PC' => ('\\', 'PC', ...), '\\?' => ('\\', '?', ...), '\\.' => ('\\', '.', ...)
                    if (Path.IsPathRooted(segment))
                    {
                        IsAbsolute = true;
                        IsDrive = true;
                        _list.Add(segment);
                        continue;
                    }
                }
                // '\\PC' => ('\\', 'PC', ...), '\\?' => ('\\', '?', ...), '\\.' => ('\\', '.', ...)
                else if (_list.Count == 1 && IsAbsolute)
                {
                    if (segment.Length == 0)
                    {
                        // '\' => ('\', '')
                        if (_list[0].Length == 0 || _list[0][_list[0].Length - 1] != Path.VolumeSeparatorChar)
                        {
                            IsUnc = true;
                        }

                        // '\' => ('\', '')
                        if (_list[0].Length != 0 && i == segments.Length - 1)
                        {
                            continue;
                        }

                        _list.Add(segment);
                        continue;
                    }
                }
                // '\\PC' => ('\\', 'PC', ...), '\\?' => ('\\', '?', ...), '\\.' => ('\\', '.', ...)
                else if (_list.Count == 2 && IsUnc)
                {
                    if (segment == "?")
                    {
                        IsLong = true;
                        _list.Add(segment);
                        continue;
                    }

                    if (segment == ".")
                    {
                        IsDevice = true;
                        IsUnc = false;
                        _list.Add(segment);
                        continue;
                    }
                }
                // '\\?\UNC' => ('\\', '?', 'UNC')
                else if (_list.Count == 3 && IsLong && !Conversions.EqualsIgnoreCase(segment, "UNC", false))
                {
                    IsUnc = false;
                }

                // Empty segments are kept except a final one, so the trailing separator in "a\b\"
                // is ignored. Every segment reaching this point must pass
                // IOUtilities.PathIsValidFileName, while roots and markers added above skip that
                // check.
                if (segment.Length != 0 || i != segments.Length - 1)
                {
                    if (!IOUtilities.PathIsValidFileName(segment))
                    {
                        throw new ArgumentException(null, nameof(pathComponents));
                    }

                    _list.Add(segment);
                }
            }

            if (IsUnc)
            {
                // The \\?\UNC\server\share form needs six segments: "", "", "?", "UNC", the server
                // and the share.
                if (IsLong && _list.Count < 6)
                {
                    throw new ArgumentException(null, nameof(pathComponents));
                }

                // '\\' => ('\\')
                if (_list.Count == 2)
                {
                    IsUnc = false;
                }
                else if (_list.Count < 4)
                {
                    throw new ArgumentException(null, nameof(pathComponents));
                }
            }

            if (IsLong || IsDevice)
            {
                // The \\?\ and \\.\ forms need at least one segment after the marker, for example
                // ("", "", ".", "x").
                if (_list.Count < 4)
                {
                    throw new ArgumentException(null, nameof(pathComponents));
                }
            }

            ResetFullPath();

            // Parent is deferred because GetParent builds another instance, and building it
            // eagerly would construct the whole ancestor chain recursively.
            _parent = new Lazy<PathSegmentList>(GetParent);
        }

        public bool IsAbsolute { get; }

        public bool IsRelative => !IsAbsolute;

        public bool IsUnc { get; }

        public bool IsLong { get; }

        public bool IsDevice { get; }

        public bool IsDrive { get; }

        public StringComparer StringComparer { get; }

        public IReadOnlyList<string> Segments
        {
            get
            {
                return _list;
            }
        }

        public string Last
        {
            get
            {
                // Null for an empty path.
                return _list.LastOrDefault();
            }
        }

        private Lazy<string> _fullPath;

        public string FullPath
        {
            get
            {
                return _fullPath.Value;
            }
        }

        /// <summary>
        /// Combine calls this again after appending segments, so FullPath reflects the extended
        /// list.
        /// </summary>
        private void ResetFullPath()
        {
            _fullPath = new Lazy<string>(GetFullPath);
        }

        string GetFullPath()
        {
            var result = new StringBuilder();
            for (int i = 0; i < _list.Count; i++)
            {
                // A drive segment is written as is, and every later segment gets a separator
                // before it, so ("C:", "a") gives "C:\a". A lone ("C:") gets an explicit trailing
                // separator to give "C:\".
                if (i == 0 && _list[0].EndsWith(Path.VolumeSeparatorChar.ToString(), StringComparison.Ordinal))
                {
                    result.Append(_list[0]);

                    if (_list.Count == 1)
                    {
                        result.Append(Path.DirectorySeparatorChar);
                    }
                }
                else
                {
                    // Leading empty segments produce the root separators: ("", "", "server",
                    // "share") becomes "\\server\share".
                    if (i > 0)
                    {
                        result.Append(Path.DirectorySeparatorChar);
                    }
                    result.Append(_list[i]);
                }
            }
            return result.ToString();
        }

        private readonly Lazy<PathSegmentList> _parent;

        public PathSegmentList Parent
        {
            get
            {
                return _parent.Value;
            }
        }

        public IEnumerable<PathSegmentList> Parents
        {
            get
            {
                // Each level reuses the cached Parent of the level above, walking up until
                // GetParent returns null.
                if (Parent == null)
                {
                    yield break;
                }

                yield return Parent;

                foreach (var value in Parent.Parents)
                {
                    yield return value;
                }
            }
        }

        public IEnumerable<PathSegmentList> ThisAndParents
        {
            get
            {
                yield return this;

                foreach (var value in this.Parents)
                {
                    yield return value;
                }
            }
        }

        /// <summary>
        /// Returns null at a root: \\?\UNC\server\share (6 segments), \\server\share (4), \\?\x or
        /// \\.\x (4), a single segment such as "C:" or "a", or the bare root ("", ""). A
        /// two-segment absolute non-drive path such as "\a" maps to the root "\". Otherwise the
        /// last segment is dropped, so ("C:", "a") yields ("C:"), shown as "C:\".
        /// </summary>
        PathSegmentList GetParent()
        {
            if (IsLong && IsUnc && _list.Count == 6)
            {
                return null;
            }

            if (IsUnc && _list.Count == 4)
            {
                return null;
            }

            if (IsLong || IsDevice)
            {
                if (_list.Count == 4)
                {
                    return null;
                }
            }

            if (_list.Count <= 1)
            {
                return null;
            }

            if (_list.Count == 2)
            {
                if (_list[0].Length == 0 && _list[1].Length == 0)
                {
                    return null;
                }

                if (IsAbsolute && !IsDrive)
                {
                    return new PathSegmentList(@"\", StringComparer);
                }
            }

            return new PathSegmentList(_list.Take(_list.Count - 1), StringComparer);
        }

        public PathSegmentList Clone()
        {
            // Combining with null returns a fresh copy built from this path's segments.
            return Combine(null);
        }

        public PathSegmentList Combine(PathSegmentList other)
        {
            // The copy is reparsed from the segment strings, so its flags are recomputed from
            // them.
            var result = new PathSegmentList(this.Segments, StringComparer);

            if (other == null || other._list.Count == 0)
            {
                return result;
            }

            // An absolute right-hand side replaces this path entirely.
            if (other.IsAbsolute)
            {
                return other.Clone();
            }

            // Appended segments are added directly, without the constructor's validation or flag
            // recomputation. Parent still sees the extended list because its Lazy has not been
            // evaluated yet.
            result._list.AddRange(other._list);
            result.ResetFullPath();

            return result;
        }

        /// <summary>
        /// Checks, segment by segment with this instance's comparer, that value is a prefix, and
        /// puts the remaining segments in childPath. For example, "C:\a\b" starting with "C:\a"
        /// gives childPath "b". When both paths have the same segments, the result is orEquals and
        /// childPath stays null.
        /// </summary>
        public bool StartWith(PathSegmentList value, bool orEquals, out PathSegmentList childPath)
        {
            childPath = null;

            if (value == null)
            {
                return false;
            }

            if (value._list.Count > this._list.Count)
            {
                return false;
            }

            if (!orEquals && value._list.Count == this._list.Count)
            {
                return false;
            }

            for (int i = 0; i < value._list.Count; i++)
            {
                if (StringComparer.Compare(this._list[i], value._list[i]) != 0)
                {
                    return false;
                }
            }

            if (value._list.Count == this._list.Count)
            {
                return orEquals;
            }

            childPath = new PathSegmentList(this._list.Skip(value._list.Count), StringComparer);

            return true;
        }

        public override string ToString()
        {
            return FullPath;
        }

        int IComparable.CompareTo(object obj)
        {
            return CompareTo(obj as PathSegmentList);
        }

        public int CompareTo(PathSegmentList other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // Orders by depth first, then by the last segment compared ordinally and
            // case-sensitively; earlier segments are not compared, so "x\a" and "y\a" return 0.
            var diff = this._list.Count.CompareTo(other._list.Count);
            if (diff != 0)
            {
                return diff;
            }
            return string.Compare(this.Last, other.Last, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            // Hashes FullPath with the same comparer that Equals applies per segment, so paths
            // that are equal ignoring case hash alike under the default comparer.
            return StringComparer.GetHashCode(FullPath);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PathSegmentList);
        }

        public bool Equals(PathSegmentList other)
        {
            if (other == null)
            {
                return false;
            }

            if (this._list.Count != other._list.Count)
            {
                return false;
            }

            for (int i = 0; i < this._list.Count; i++)
            {
                if (StringComparer.Compare(this._list[i], other._list[i]) != 0)
                {
                    return false;
                }
            }

            return true;
        }

        public static bool operator ==(PathSegmentList item1, PathSegmentList item2)
        {
            // The casts to object avoid recursing into this operator when testing for null.
            if ((object)item1 == null)
            {
                return (object)item2 == null;
            }
            return item1.Equals(item2);
        }

        public static bool operator !=(PathSegmentList item1, PathSegmentList item2)
        {
            if ((object)item1 == null)
            {
                return (object)item2 != null;
            }
            return !item1.Equals(item2);
        }
    }
}
