/*
 * Turns a shell data object from a drag operation into a flat, read-only list of per-item entries,
 * one or more per clipboard format. CDragItemList walks every format of the data object. For each
 * format it keeps creating CDragItem entries with increasing indices while the newest entry's
 * Initialize reports that a further index exists, so each format yields at least one entry. A
 * CDragItem holds its folder, data object, format and index. It resolves its PIDL, id, file name,
 * content path and data on first request and caches the results in its fields. The list's Cookie
 * lets callers tell whether the list still belongs to the current drag cycle.
 */
using callback.ZenteVan.Core;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsShell;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace nsoftware.core
{
    /// <summary>
    /// One entry of a drag data object, addressed by a format and an index within that format.
    /// </summary>
    internal class CDragItem : IComparable<CDragItem>
    {
        CShellFolder _folder;
        ShellDataObject _dataObject;

        /// <summary>
        /// The format this entry came from and its position among that format's items; both are
        /// fixed at construction and used by CompareTo and every lazy getter.
        /// </summary>
        ShellDataObjectFormat _sourceFormat;
        int _sourceIndex;

        /// <summary>
        /// Set by Initialize and copied by Clone; GetData and Clone use cached values only once it
        /// is true.
        /// </summary>
        bool _initialized;

        /// <summary>
        /// Lazy caches filled by the getters or by Initialize; they are internal so owners can read
        /// or seed them directly.
        /// </summary>
        internal string _id;
        internal string _fileName;
        internal string _contentPath;
        internal byte[] _pidl;
        internal ShellItemIdList _pidlSource;
        internal byte[] _data;

        internal CDragItem(CShellFolder folder, ShellDataObject dataObject, ShellDataObjectFormat sourceFormat, int sourceIndex)
        {
            _folder = folder;
            _dataObject = dataObject;
            _sourceFormat = sourceFormat;
            _sourceIndex = sourceIndex;
        }

        /// <summary>
        /// Sorts by numeric clipboard format first, then by index: format 13 index 5 sorts before
        /// format 15 index 0, and format 15 index 1 before format 15 index 2. A null other counts
        /// as smaller, so non-null entries sort after it.
        /// </summary>
        public int CompareTo(CDragItem other)
        {
            if (other == null)
            {
                return 1;
            }

            int ret = _sourceFormat.Format - other._sourceFormat.Format;
            if (ret != 0)
            {
                return ret;
            }

            ret = _sourceIndex - other._sourceIndex;
            return ret;
        }

        public byte[] GetPIDL()
        {
            // Only 'Shell IDList Array' entries get a PIDL computed here; for other formats _pidl
            // stays null unless Initialize filled it from the data object's id lists.
            if (_pidl == null && Conversions.EqualsIgnoreCase(_sourceFormat.Name, "Shell IDList Array", false))
            {
                // _pidlSource keeps the id list object itself, which GetId needs for the folder's
                // id mapping, while _pidl holds its raw bytes.
                _pidlSource = _dataObject.ItemsIdLists[(int)_sourceIndex];
                _pidl = _dataObject.ItemsIdLists[(int)_sourceIndex].Data;
            }
            return _pidl;
        }

        public int GetIndex()
        {
            return _sourceIndex;
        }

        public string GetId()
        {
            // The id is derived only through the id list object, so entries without one return
            // null, and a null result is retried on every call.
            if (_id == null)
            {
                GetPIDL();
                if (_pidlSource != null)
                {
                    _id = _folder.IntPIDLToId(_pidlSource);
                }
            }

            return _id;
        }

        public byte[] GetData()
        {
            // Before Initialize this returns null. Afterwards an entry without its own content
            // falls back to the whole format's Data, so every index of a multi-item format returns
            // the same buffer.
            if (_initialized && _data == null)
            {
                _data = _sourceFormat.Data;
            }

            return _data;
        }

        public int GetFormat()
        {
            return _sourceFormat.Format;
        }

        public string GetFormatName()
        {
            return _sourceFormat.Name;
        }

        public string GetFileName()
        {
            // A null or empty cached name is recomputed on each call.
            if (String.IsNullOrEmpty(_fileName))
            {
                // 15 is the numeric CF_HDROP format; its converted data is a list of paths indexed
                // by this entry's index.
                if (_sourceFormat.Format == 15 || Conversions.EqualsIgnoreCase(_sourceFormat.Name, "CF_HDROP", false))
                {
                    IReadOnlyList<string> files = _sourceFormat.ConvertedData as IReadOnlyList<string>;
                    _fileName = files[_sourceIndex];
                }
                else if (Conversions.EqualsIgnoreCase(_sourceFormat.Name, "Shell IDList Array", false))
                {
                    GetPIDL();
                    if (_pidl != null)
                    {
                        byte[] pidl = (byte[])_pidl;
                        // The shell API writes the path into this 261-character buffer; if the
                        // conversion fails, the name is left null.
                        StringBuilder sb = new StringBuilder(261);
                        if (CShellBase.SHGetPathFromIDListW(pidl, sb))
                        {
                            _fileName = sb.ToString();
                        }
                        else
                        {
                            _fileName = null;
                        }
                    }
                }
            }

            return _fileName;
        }

        public string GetContentPath()
        {
            // Only file-drop and id-list entries derive a content path from the file name;
            // FileGroupDescriptorW entries get theirs from Initialize, and other formats stay
            // null.
            if (String.IsNullOrEmpty(_contentPath))
            {
                if (_sourceFormat.Format == 15 || Conversions.EqualsIgnoreCase(_sourceFormat.Name, "CF_HDROP", false) || Conversions.EqualsIgnoreCase(_sourceFormat.Name, "Shell IDList Array", false))
                {
                    _contentPath = GetFileName();
                }
            }

            return _contentPath;
        }

        /// <summary>
        /// Creates an entry over the same folder, data object and format. Cached values are copied
        /// only when this entry was initialized, so a clone of an uninitialized entry starts with
        /// empty caches.
        /// </summary>
        internal CDragItem Clone()
        {
            CDragItem clone = new CDragItem(_folder, _dataObject, _sourceFormat, _sourceIndex);
            clone._initialized = _initialized;
            if (clone._initialized)
            {
                clone._data = _data;
                clone._pidl = _pidl;
                clone._pidlSource = _pidlSource;
                clone._fileName = _fileName;
                clone._id = _id;
                clone._contentPath = _contentPath;
            }

            return clone;
        }

        /// <summary>
        /// Prepares this entry and returns whether an entry with the next index should also be
        /// created; the list's constructor keeps adding entries while this returns true. The
        /// list-backed branches return index &lt; count - 1: with three dropped files, indices 0
        /// and 1 return true and index 2 returns false, giving three entries. Any exception ends
        /// the sequence for this format.
        /// </summary>
        internal bool Initialize()
        {
            try
            {
                if (_sourceFormat.Format == 15 || Conversions.EqualsIgnoreCase(_sourceFormat.Name, "CF_HDROP", false))
                {
                    IReadOnlyList<string> filesFolders = _sourceFormat.ConvertedData as IReadOnlyList<string>;
                    _initialized = true;

                    return _sourceIndex < (filesFolders.Count - 1);
                }
                else if (Conversions.EqualsIgnoreCase(_sourceFormat.Name, "Shell IDList Array", false))
                {
                    _initialized = true;
                    return _sourceIndex < (_dataObject.ItemsIdLists.Count - 1);
                }
                else if (Conversions.EqualsIgnoreCase(_sourceFormat.Name, "FileGroupDescriptorW", false))
                {
                    // For file group descriptors, the name comes from the descriptor at this
                    // index, and the content is looked for in the parallel content arrays at the
                    // same index.
                    _fileName = _dataObject.FileDescriptors[(int)_sourceIndex].cFileName;

                    //Try to get raw content first
                    int cFileDescriptors = _dataObject.FileDescriptors.Count;
                    if (_sourceIndex < cFileDescriptors)
                    {
                        // check whether raw content is on one of the .FileContentsDatas or .FileContentsPaths items by index
                        try
                        {
                            // Raw content bytes take precedence; the content path is tried only
                            // when no bytes were found and nothing has marked the entry
                            // initialized.
                            if (_dataObject.FileContentsDatas.Count > _sourceIndex)
                            {
                                _data = _dataObject.FileContentsDatas[_sourceIndex];
                                _initialized = true;
                            }
                        }
                        catch (Exception)
                        {
                            _data = null;
                        }

                        if (_data == null && !_initialized)
                        {
                            try
                            {
                                if (_dataObject.FileContentsPaths.Count > _sourceIndex)
                                {
                                    _contentPath = _dataObject.FileContentsPaths[_sourceIndex];
                                    _initialized = true;
                                }
                            }
                            catch (Exception)
                            {
                                _data = null;
                            }
                        }

                        try
                        {
                            // An id list at the same index, when present, is attached as the PIDL.
                            // A failure here ends the sequence only if neither content source
                            // succeeded.
                            if (_dataObject.ItemsIdLists.Count > _sourceIndex)
                            {
                                ShellItemIdList idList = _dataObject.ItemsIdLists[_sourceIndex];
                                if (idList != null)
                                {
                                    _pidl = idList.Data;
                                    _initialized = true;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            if (!_initialized)
                            {
                                return false;
                            }
                        }

                        return _sourceIndex < (cFileDescriptors - 1);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // Any other format produces exactly one entry, at index 0, whose data is the
                    // format's whole Data.
                    _initialized = true;
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Read-only IList over the entries built at construction; every mutating member throws a
    /// CoreException.
    /// </summary>
    internal class CDragItemList : IList
    {
        private CDragItem[] _items;
        /// <summary>
        /// Identifies the drag cycle this list was built for; the folder server compares it with
        /// each event's cookie to decide whether to rebuild the list.
        /// </summary>
        internal long Cookie { get; set; }

        private CShellFolder _owner;
        private ShellDataObject _dataObject;

        internal CDragItemList(CShellFolder owner, ShellDataObject DataObject)
        {
            _dataObject = DataObject;
            _owner = owner;

            // A missing data object gives an empty array rather than null, so Count and
            // enumeration still work.
            if (_dataObject == null)
            {
                _items = new CDragItem[0];
            }
            else
            {
                List<CDragItem> items = new List<CDragItem>();
                foreach (ShellDataObjectFormat fmt in _dataObject)
                {
                    int cnt = 0;
                    CDragItem item;
                    // The do/while creates one entry per format before Initialize is consulted.
                    do
                    {
                        item = new CDragItem(owner, _dataObject, fmt, cnt);
                        items.Add(item);
                        cnt++;
                    } while (item.Initialize());
                }

                _items = items.ToArray();
            }
        }

        public object this[int index]
        {
            get
            {
                // Out-of-range indices return null instead of throwing.
                return ((index < 0 || index >= _items.Length) ? null : _items[index]);
            }
            set
            {
                throw new CoreException(sCollectionIsReadonly);
            }
        }

        public bool IsFixedSize
        {
            get { return true; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public int Count
        {
            get
            {
                return _items.Length;
            }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return _items; }
        }

        public int Add(object value)
        {
            throw new CoreException(sCollectionIsReadonly);
        }

        public void Clear()
        {
            throw new CoreException(sCollectionIsReadonly);
        }

        public bool Contains(object value)
        {
            if (_items == null)
            {
                return false;
            }
            else
            {
                // CDragItem does not override Equals, so this and IndexOf match entries by
                // reference only.
                return _items.Contains(value);
            }
        }

        public void CopyTo(Array array, Int32 index)
        {
            if (_items != null)
            {
                // Copies every entry into array starting at index; the target must have room for
                // Count elements from there.
                Array.Copy(_items, 0, array, index, _items.Length);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public int IndexOf(object value)
        {
            if (_items == null)
            {
                return -1;
            }

            for (int i = 0; i < _items.Length; i++)
            {
                if (_items[i] != null && _items[i].Equals(value))
                {
                    return i;
                }
            }

            return -1;
        }

        public void Insert(int index, object value)
        {
            throw new CoreException(sCollectionIsReadonly);
        }

        public void Remove(object value)
        {
            throw new CoreException(sCollectionIsReadonly);
        }

        public void RemoveAt(int index)
        {
            throw new CoreException(sCollectionIsReadonly);
        }

        private const string sCollectionIsReadonly = "Collection is read-only";
    }
}
