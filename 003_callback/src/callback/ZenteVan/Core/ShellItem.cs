/*
 * Models one item in a namespace exposed to the Windows shell, identified by an ID list built from
 * its parent folder's list plus its own ID. Nearly all of its state lives in a PropertyStore keyed
 * by PropertyKey: names, dates, size, type and even the SFGAO attribute flags are written through
 * SetPropertyValue and read through TryGetPropertyValue. Reads follow a fixed chain: values
 * derived from the file system when FileSystemPath is set, then the store, then computed fallbacks
 * for particular keys, then an optional shell property lookup. Subclasses customise behaviour
 * through virtual hooks for context menus, comparison, attribute adjustment and store creation.
 * The Notify and Refresh methods push changes out through ShellUtilities.ChangeNotify and
 * IpcServer, and Initialize runs in every constructor before any property is touched because its
 * store backs every property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.Ipc;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;
using static callback.ZenteVan.Core.WindowsShell.SHCNF;
using static callback.ZenteVan.Core.WindowsShell.SFGAO;

namespace callback.ZenteVan.Core
{
    using System = callback.ZenteVan.Core.WindowsPropertySystem.System;

    /// <summary>
    /// Base shell item that ShellFolder derives from; several members test "this is ShellFolder" to
    /// pick folder behaviour. Attribute flags are not a field but a property-store entry, so every
    /// Can and Is flag property below reads and rewrites System.SFGAOFlags through the store.
    /// </summary>
    public class ShellItem : IWithIdList
    {
        #region Public Fields

        /* Note from Microsoft about SFGAO_HASSUBFOLDER: "Version 5.0. Windows 2000:  Once
         * SFGAO_HASSUBFOLDER is returned by IShellFolder::GetAttributesOf for a folder, it must always
         * be returned for that folder. Returning SFGAO_HASSUBFOLDER can enable some shell folder
         * features that cannot consistently be supported afterwards." This is odd, since
         * SHBrowseForFolder specifically doesn't list folders without subfolders, however
         * https://msdn.microsoft.com/en-us/library/windows/hardware/dn614100%28v=vs.85%28if=win10_id%29%29.aspx
         * says "SFGAO_HASSUBFOLDER ... If this attribute is not used, tree-view controls that are populated
         * by querying the parent Shell folder will not display a tree expansion button for the item."
         *  */
        public const SFGAO DefaultItemAttributes = SFGAO_CANLINK | SFGAO_STORAGE | SFGAO_HASPROPSHEET | SFGAO_STREAM;

        #endregion

        #region Private Fields

        /// <summary>
        /// Rooted path or null, set only through the FileSystemPath setter, which also updates
        /// DisplayName and adds the file-system attribute.
        /// </summary>
        private string _fileSystemPath;
        /// <summary>
        /// Created in Initialize before any Add; exposed through AssociationElementList, and its
        /// PropertyChanged event is routed to OnAssociationElementListChanged.
        /// </summary>
        private ObservableSet<AssociationElement> _associationElementList;
        /// <summary>
        /// Fallback parsing name, used by ParsingName only when there is no file-system path.
        /// </summary>
        private string _parsingName;

        #endregion

        #region Constructors

        /// <summary>
        /// Child item: its ID list is the parent's ID list with id appended, so the item's identity
        /// depends on the folder it sits in.
        /// </summary>
        public ShellItem(ShellFolder parent, ShellItemId id)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            if (id == null)
                throw new ArgumentNullException("id");

            Parent = parent;
            IdList = new ShellItemIdList(parent.IdList, id);

            Initialize();
        }

        /// <summary>
        /// Builds the ID list from the parent's root rather than from the parent itself, so the
        /// item is addressed as a direct child of the root under a GUID key while Parent still
        /// points at the given folder.
        /// </summary>
        public ShellItem(ShellFolder parent, Guid uniqueGuid)
        {
            if (parent == null)
                throw new ArgumentNullException(nameof(parent));

            // The root is needed for the ID list below; a parent without one is rejected before
            // any state is set.
            if (parent.Root == null)
                throw new ArgumentException("Parent has no root.", nameof(parent));

            Parent = parent;
            IdList = new ShellItemIdList(parent.Root.IdList, new GuidKeyShellItemId(uniqueGuid));

            Initialize();
        }

        /// <summary>
        /// Chains to the ID constructor first, so Initialize has already run with no path when
        /// FileSystemPath is assigned here; the setter then adds the file-system attribute and sets
        /// the display name.
        /// </summary>
        public ShellItem(ShellFolder parent, FileInfo info) : this(parent, ShellItemId.FromFileSystem(info))
        {
            FileSystemPath = info.FullName;
        }

        /// <summary>
        /// Same ordering as the FileInfo overload but with a caller-built ID; a null path throws
        /// only after Initialize has already run.
        /// </summary>
        public ShellItem(ShellFolder parent, ShellItemId fileSystemId, string fileSystemPath) : this(parent, fileSystemId)
        {
            if (fileSystemPath == null)
                throw new ArgumentNullException(nameof(fileSystemPath));

            FileSystemPath = fileSystemPath;
        }

        /// <summary>
        /// Usable only by ShellFolder instances, since any other type throws. Parent stays null, so
        /// FullParsingName and RefreshShellViews stop their walk up the Parent chain at this item.
        /// </summary>
        internal ShellItem(ShellItemIdList idList)
        {
            if (!(this is ShellFolder))
                throw new InvalidOperationException();

            IdList = idList;

            Initialize();
        }

        #endregion

        #region Protected Virtual Methods

        /// <summary>
        /// Called from the FileSystemPath setter after each change. It only adds SFGAO_FILESYSTEM;
        /// when the path is cleared to null it returns early, and a flag already stored stays set.
        /// </summary>
        protected virtual void InitializeFileSystem()
        {
            if (FileSystemPath == null)
                return;

            //See ShellItem.Initialize for reasoning on SFGAO.
            Attributes |= SFGAO_FILESYSTEM;
        }

        /// <summary>
        /// Runs from the constructors, so an override executes before any derived constructor body
        /// and must not rely on fields that a derived constructor assigns.
        /// </summary>
        protected virtual void Initialize()
        {
            // The set must exist before AssociationElementList.Add further down in this method.
            _associationElementList = new ObservableSet<AssociationElement>();
            _associationElementList.PropertyChanged += OnAssociationElementListChanged;

            CanBeCached = true;

            // The store must exist before the first property write: the Attributes and date
            // setters below all write into it, so a factory returning null is turned into an
            // exception here.
            PropertyStore = CreatePropertyStore();

            if (PropertyStore == null)
                throw new InvalidOperationException();

            /*Folder/Item specific SFGAO behaviors should be enabled with extreme caution as they can (and will)
             * cause crashes if not adhered to accurately.
             */
            Attributes = DefaultItemAttributes;
            bool isFolder = this is ShellFolder;

            // Folders replace the default set rather than adding to it, so they drop STORAGE and
            // STREAM and gain FOLDER, HASSUBFOLDER, BROWSABLE and STORAGEANCESTOR, keeping CANLINK
            // and HASPROPSHEET.
            if (isFolder)
                //See https://msdn.microsoft.com/en-us/library/windows/hardware/dn614100%28v=vs.85%29.aspx
                Attributes = SFGAO_CANLINK | SFGAO_HASPROPSHEET | SFGAO_FOLDER | SFGAO_HASSUBFOLDER | SFGAO_BROWSABLE | SFGAO_STORAGEANCESTOR;

            // Every item starts with the star element, and folders also get the folder element;
            // the AssociationElements lookup in TryGetPropertyValue builds on this set.
            AssociationElementList.Add(AssociationElement.Star);

            if (isFolder)
                AssociationElementList.Add(AssociationElement.Folder);

            // Stored minimum dates give the date getters a store value to fall back to when a
            // file-system timestamp cannot be read.
            DateModified = DateTime.MinValue;
            DateCreated = DateTime.MinValue;
            DateAccessed = DateTime.MinValue;

            // Seeds the content-view layout and its property list, item name with the label
            // hidden, into the store; FreezePropertyStore later copies both keys.
            SetPropertyValue(System.LayoutPattern.ContentViewModeForBrowse, "delta");

            var propList = new PropertyDescriptionList(
                PROPDESC_VIEW_FLAGS.PDVF_HIDELABEL,
                new[] { System.ItemNameDisplay });
            SetPropertyValue(System.PropList.ContentViewModeForBrowse, propList);
        }

        #endregion

        #region Public Properties

        public ShellFolder Parent { get; }

        public ShellItemIdList IdList { get; }

        /// <summary>
        /// This item's own ID, the last entry of IdList; the null-conditional yields null if IdList
        /// is null.
        /// </summary>
        public ShellItemId Id
        {
            get { return IdList?.Last; }
        }

        /// <summary>
        /// Backing store for almost every property below, assigned once in Initialize.
        /// </summary>
        protected internal PropertyStore PropertyStore { get; private set; }

        /// <summary>
        /// Initialize sets it to true; only this class and subclasses can change it.
        /// </summary>
        public virtual bool CanBeCached { get; protected set; }

        public virtual ShellThumbnail Thumbnail { get; protected set; }

        /// <summary>
        /// When true and FileSystemPath is set, TryGetPropertyValue asks the shell property system
        /// for keys nothing else answered. Nothing in this class assigns it, so it starts false.
        /// </summary>
        public virtual bool ReadPropertiesFromShell { get; protected set; }

        #endregion

        #region Protected Virtual Methods

        /// <summary>
        /// Factory hook called once from Initialize; an override returning null makes construction
        /// throw InvalidOperationException.
        /// </summary>
        protected virtual PropertyStore CreatePropertyStore()
        {
            return new PropertyStore();
        }

        #endregion

        #region Public Virtual Methods

        /// <summary>
        /// Only file-system items have a URI, and flags is Uri_CREATE_NONE on both paths. TryCreate
        /// leaves result null when the path is not a valid absolute URI, so a null return does not
        /// by itself mean there is no path.
        /// </summary>
        public virtual Uri GetUri(out URI_CREATE_FLAGS flags)
        {
            if (FileSystemPath == null)
            {
                flags = URI_CREATE_FLAGS.Uri_CREATE_NONE;
                return null;
            }
            flags = URI_CREATE_FLAGS.Uri_CREATE_NONE;
            Uri result;
            Uri.TryCreate(FileSystemPath, UriKind.Absolute, out result);
            return result;
        }

        /// <summary>
        /// Content exists only for file-system items, wrapping the path in a FileShellContent;
        /// items without a path return null unless a subclass overrides this.
        /// </summary>
        public virtual ShellContent GetContent()
        {
            string path = FileSystemPath;

            if (path == null)
                return null;

            return new FileShellContent(path);
        }

        /// <summary>
        /// Status-code wrapper over GetContent: 0 when content exists, and a fixed negative failure
        /// code when GetContent returns null.
        /// </summary>
        public virtual int TryGetContent(out ShellContent content)
        {
            content = GetContent();

            if (content == null)
                return unchecked((int)0x80070002);
            return 0;
        }

        #endregion

        #region Public Virtual Properties

        public virtual string FileSystemPath
        {
            get { return _fileSystemPath; }
            // Nullify normalizes the value and an unchanged value returns early, before the rooted
            // check. A relative path throws, and a new non-null path also sets DisplayName to its
            // last segment: C:\docs\a.txt gives DisplayName a.txt, while docs\a.txt throws
            // ArgumentException.
            protected set
            {
                string val = value.Nullify();
                if (val == _fileSystemPath)
                    return;

                if (val != null && !Path.IsPathRooted(val))
                    throw new ArgumentException(null, nameof(value));

                _fileSystemPath = val;

                // Clearing the path to null leaves DisplayName as it was.
                if (_fileSystemPath != null)
                    DisplayName = Path.GetFileName(_fileSystemPath);

                InitializeFileSystem();
            }
        }

        /// <summary>
        /// Goes through the full lookup chain: for file-system items the file name taken from the
        /// path, otherwise the store, and failing that DisplayName.
        /// </summary>
        public virtual string FileName
        {
            get { return GetNullifiedPropertyValue(System.FileName); }
            protected set { SetPropertyValue(System.FileName, value); }
        }

        /// <summary>
        /// Precedence is the file name from FileSystemPath, then the internally set name, then
        /// DisplayName; setting the internal name has no visible effect while a path exists.
        /// </summary>
        public virtual string ParsingName
        {
            get
            {
                string path = FileSystemPath;

                if (path != null)
                    return Path.GetFileName(path);

                if (_parsingName != null)
                    return _parsingName;

                return DisplayName;
            }
            internal set
            {
                _parsingName = value;
            }
        }

        /// <summary>
        /// A file-system item returns its full path. Other items join the parent's full parsing
        /// name with ParsingName, recursing up Parent; an item with no parent passes null as the
        /// first part.
        /// </summary>
        public virtual string FullParsingName
        {
            get
            {
                string path = FileSystemPath;

                if (path == null)
                    path = IOUtilities.PathCombineNoCheck(Parent?.FullParsingName, ParsingName);

                return path;
            }
        }

        /// <summary>
        /// Always built by joining display names up the Parent chain, even for file-system items,
        /// so it can differ from FullParsingName.
        /// </summary>
        public virtual string FullDisplayName
        {
            get
            {
                return IOUtilities.PathCombineNoCheck(Parent?.FullDisplayName, DisplayName);
            }
        }

        /// <summary>
        /// Stored as System.ItemNameDisplay; when nothing is stored, TryGetPropertyValue falls back
        /// to the key value of a KeyShellItemId.
        /// </summary>
        public virtual string DisplayName
        {
            get { return GetNullifiedPropertyValue(System.ItemNameDisplay); }
            protected internal set { SetPropertyValue(System.ItemNameDisplay, value); }
        }

        /// <summary>
        /// The IsFolder default is used only when ItemType is blank. A file-system folder reports
        /// ItemType "Directory", so it also goes through GetPerceivedType, and a file with no
        /// extension reports an empty ItemType and gets the document type.
        /// </summary>
        public virtual PERCEIVED Perceived
        {
            get
            {
                PERCEIVED result = IsFolder ? PERCEIVED.PERCEIVED_TYPE_FOLDER : PERCEIVED.PERCEIVED_TYPE_DOCUMENT;
                string itemType = ItemType;

                if (!string.IsNullOrWhiteSpace(itemType))
                {
                    result = ShellUtilities.GetPerceivedType(itemType);
                    return result;
                }

                return result;
            }
        }

        /// <summary>
        /// Lazy iterator re-evaluated on each enumeration: folders yield only "folder", items with
        /// a non-blank ItemType yield the kinds ShellUtilities reports, and anything else,
        /// including a type with no kinds, yields "document". The System.Kind key returns this
        /// iterator object itself, not a list.
        /// </summary>
        public virtual IEnumerable<string> KindList
        {
            get
            {
                if (IsFolder)
                {
                    yield return "folder";
                    yield break;
                }

                string itemType = ItemType;

                if (!string.IsNullOrWhiteSpace(itemType))
                {
                    var kindList = ShellUtilities.GetKinds(itemType);

                    if (kindList.Count > 0)
                    {
                        foreach (string kind in kindList)
                            yield return kind;

                        yield break;
                    }
                }

                yield return "document";
            }
        }

        /// <summary>
        /// Observable set seeded in Initialize; changes to it raise
        /// OnAssociationElementListChanged.
        /// </summary>
        public virtual ISet<AssociationElement> AssociationElementList
        {
            get { return _associationElementList; }
        }

        /// <summary>
        /// Defaults to 0 when nothing answers; folders with a path skip the file-size lookup and
        /// fall back to the store.
        /// </summary>
        public virtual long Size
        {
            get { return GetPropertyValue(System.Size, 0L); }
            protected set { SetPropertyValue(System.Size, value); }
        }

        /// <summary>
        /// For file-system items this is the extension, such as .txt, or "Directory" for folders;
        /// otherwise the stored value or an empty string.
        /// </summary>
        public virtual string ItemType
        {
            get { return GetPropertyValue(System.ItemType, string.Empty); }
            protected set { SetPropertyValue(System.ItemType, value); }
        }

        /// <summary>
        /// File-system timestamps are read before the store, so setting a date on a file-system
        /// item only changes what is returned when the timestamp cannot be read; the same holds for
        /// the two dates below.
        /// </summary>
        public virtual DateTime DateModified
        {
            get { return GetPropertyValue(System.DateModified, DateTime.MinValue); }
            protected set { SetPropertyValue(System.DateModified, value); }
        }

        public virtual DateTime DateCreated
        {
            get { return GetPropertyValue(System.DateCreated, DateTime.MinValue); }
            protected set { SetPropertyValue(System.DateCreated, value); }
        }

        public virtual DateTime DateAccessed
        {
            get { return GetPropertyValue(System.DateAccessed, DateTime.MinValue); }
            protected set { SetPropertyValue(System.DateAccessed, value); }
        }

        /// <summary>
        /// Stored under System.SFGAOFlags. For file-system items the getter adds FILESYSTEM,
        /// FILESYSANCESTOR for folders and bits mapped from file attributes, so a read-modify-write
        /// such as Attributes |= X writes those derived bits back into the store.
        /// </summary>
        public virtual SFGAO Attributes
        {
            get { return GetPropertyValue(System.SFGAOFlags, SFGAO_NONE); }
            protected set { SetPropertyValue(System.SFGAOFlags, value); }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Each flag property below tests one SFGAO bit with a mask compare and sets or clears it
        /// by a read-modify-write of Attributes.
        /// </summary>
        public bool IsHidden
        {
            get { return (Attributes & SFGAO_HIDDEN) == SFGAO_HIDDEN; }
            protected set
            {
                if (value)
                    Attributes |= SFGAO_HIDDEN;
                else
                    Attributes &= ~SFGAO_HIDDEN;
            }
        }

        public bool IsSystem
        {
            get { return (Attributes & SFGAO_SYSTEM) == SFGAO_SYSTEM; }
            protected set
            {
                if (value)
                    Attributes |= SFGAO_SYSTEM;
                else
                    Attributes &= ~SFGAO_SYSTEM;
            }
        }

        public bool IsPlaceholder
        {
            get { return (Attributes & SFGAO_PLACEHOLDER) == SFGAO_PLACEHOLDER; }
            protected set
            {
                if (value)
                    Attributes |= SFGAO_PLACEHOLDER;
                else
                    Attributes &= ~SFGAO_PLACEHOLDER;
            }
        }

        public bool CanRename
        {
            get { return (Attributes & SFGAO_CANRENAME) == SFGAO_CANRENAME; }
            protected set
            {
                if (value)
                    Attributes |= SFGAO_CANRENAME;
                else
                    Attributes &= ~SFGAO_CANRENAME;
            }
        }

        /// <summary>
        /// True only when the move, copy and drop-target bits are all set; the setter sets or
        /// clears all three together and, unlike the other flag setters, is public.
        /// </summary>
        public bool CanPaste
        {
            get
            {
                return CanMove && CanCopy && IsDropTarget;
            }
            set
            {
                CanMove = value;
                CanCopy = value;
                IsDropTarget = value;
            }
        }

        public bool CanCopy
        {
            get { return (Attributes & SFGAO_CANCOPY) == SFGAO_CANCOPY; }
            protected set
            {
                if (value)
                    Attributes |= SFGAO_CANCOPY;
                else
                    Attributes &= ~SFGAO_CANCOPY;
            }
        }

        public bool CanDelete
        {
            get { return (Attributes & SFGAO_CANDELETE) == SFGAO_CANDELETE; }
            protected set
            {
                if (value)
                    Attributes |= SFGAO_CANDELETE;
                else
                    Attributes &= ~SFGAO_CANDELETE;
            }
        }

        public bool CanLink
        {
            get { return (Attributes & SFGAO_CANLINK) == SFGAO_CANLINK; }
            protected set
            {
                if (value)
                    Attributes |= SFGAO_CANLINK;
                else
                    Attributes &= ~SFGAO_CANLINK;
            }
        }

        public bool CanMove
        {
            get { return (Attributes & SFGAO_CANMOVE) == SFGAO_CANMOVE; }
            protected set
            {
                if (value)
                    Attributes |= SFGAO_CANMOVE;
                else
                    Attributes &= ~SFGAO_CANMOVE;
            }
        }

        public bool HasPropertySheet
        {
            get { return (Attributes & SFGAO_HASPROPSHEET) == SFGAO_HASPROPSHEET; }
            protected set
            {
                if (value)
                    Attributes |= SFGAO_HASPROPSHEET;
                else
                    Attributes &= ~SFGAO_HASPROPSHEET;
            }
        }

        public bool IsDropTarget
        {
            get { return (Attributes & SFGAO_DROPTARGET) == SFGAO_DROPTARGET; }
            protected set
            {
                if (value)
                    Attributes |= SFGAO_DROPTARGET;
                else
                    Attributes &= ~SFGAO_DROPTARGET;
            }
        }

        /// <summary>
        /// Many decisions below branch on this bit: comparison order, notification events, the size
        /// lookup, kinds and association elements.
        /// </summary>
        public bool IsFolder
        {
            get { return (Attributes & SFGAO_FOLDER) == SFGAO_FOLDER; }
        }

        #endregion

        #region Alphabetical reference

        /// <summary>
        /// Store pass-throughs: index lookups and writability see only what the store holds, not
        /// values derived from the file system or computed fallbacks.
        /// </summary>
        public virtual bool TryGetPropertyAt(int index, out PropertyKey key)
        {
            return PropertyStore.TryGetAt(index, out key);
        }

        public virtual int GetPropertyIndex(PropertyKey key)
        {
            return PropertyStore.GetIndex(key);
        }

        public virtual bool IsPropertyWritable(PropertyKey key)
        {
            return PropertyStore.IsWritable(key);
        }

        /// <summary>
        /// Writes go straight to the store, so for keys answered from the file system first, a
        /// written value is shadowed when read back.
        /// </summary>
        public virtual void SetPropertyValue(PropertyKey key, object value)
        {
            PropertyStore.SetValue(key, value);
        }

        public void SetPropertyValue(PropertyDescription property, object value)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));

            SetPropertyValue(property.PropertyKey, value);
        }

        public virtual void CommitProperties()
        {
            PropertyStore.Commit();
        }

        /// <summary>
        /// Last adjustment of file-system SFGAO flags before they are returned; the base returns
        /// them unchanged.
        /// </summary>
        protected virtual SFGAO HandleFileSystemSFGAO(SFGAO attributes)
        {
            return attributes;
        }

        /// <summary>
        /// Answers keys derivable from FileSystemPath. It returns false for keys it does not
        /// handle, and also when a timestamp, size or attribute read yields nothing, letting
        /// TryGetPropertyValue fall through to the store.
        /// </summary>
        protected virtual bool TryGetFileSystemValue(PropertyKey key, out object value)
        {
            value = null;
            string path = FileSystemPath;

            if (path == null)
                return false;

            if (key == System.SFGAOFlags)
            {
                // Starts from the stored flags rather than zero, so bits set through Attributes
                // survive; a zero result from GetAttributesByPath adds nothing.
                SFGAO attributes = PropertyStore.GetValue(key, SFGAO_NONE);

                attributes |= SFGAO_FILESYSTEM;

                if (this is ShellFolder)
                    attributes |= SFGAO_FILESYSANCESTOR;

                FileAttributes fileAttributes = FileSystemEntry.GetAttributesByPath(path);

                if (fileAttributes != 0)
                {
                    SFGAO fileAttributesToShellAttributes = ShellUtilities.FromAttributes(fileAttributes);
                    attributes |= fileAttributesToShellAttributes;
                }

                value = HandleFileSystemSFGAO(attributes);
                return true;
            }

            // Answers even when the file is not found: the value is then a fixed int code instead
            // of the path string, so readers must check the value's type.
            if (key == PropertyStore.Moniker)
            {
                if (IOUtilities.FileExists(path))
                    value = path;
                else
                    value = unchecked((int)0x80070002);

                return true;
            }

            // Each timestamp key returns false when the read gives no value, so the
            // DateTime.MinValue stored by Initialize is returned instead.
            if (key == System.DateModified)
            {
                DateTime? value2 = IOUtilities.PathGetLastWriteTime(path);

                if (value2.HasValue)
                {
                    value = value2;
                    return true;
                }

                return false;
            }

            if (key == System.DateCreated)
            {
                DateTime? value2 = IOUtilities.PathGetCreationTime(path);

                if (value2.HasValue)
                {
                    value = value2;
                    return true;
                }

                return false;
            }

            if (key == System.DateAccessed)
            {
                DateTime? value2 = IOUtilities.PathGetLastAccessTime(path);

                if (value2.HasValue)
                {
                    value = value2;
                    return true;
                }

                return false;
            }

            // Folders return false here, so their size comes from the store or the default 0.
            if (key == System.Size)
            {
                if (!IsFolder)
                {
                    long? size = IOUtilities.PathGetSize(path);

                    if (size != null)
                    {
                        value = size.Value;
                        return true;
                    }
                }

                return false;
            }

            // Derived from the extension alone, for example .jpg; folders report the folder type
            // directly.
            if (key == System.PerceivedType)
            {
                value = IsFolder ? PERCEIVED.PERCEIVED_TYPE_FOLDER : ShellUtilities.GetPerceivedType(Path.GetExtension(path));
                return true;
            }

            if (key == System.ItemType)
            {
                // Folders report the fixed text Directory and files their extension, which is
                // empty for a name without one.
                value = IsFolder ? "Directory" : Path.GetExtension(path);
                return true;
            }

            if (key == System.FileName)
            {
                value = Path.GetFileName(path);
                return true;
            }

            if (key == System.FileAttributes)
            {
                FileAttributes? value2 = IOUtilities.PathGetAttributes(path);

                if (value2.HasValue)
                {
                    value = value2;
                    return true;
                }

                return false;
            }

            if (key == System.FileExtension)
            {
                value = Path.GetExtension(path);
                return true;
            }

            if (key == System.Kind)
            {
                // Returns the lazy KindList, which for file items reads ItemType back through this
                // lookup when enumerated.
                value = KindList;
                return true;
            }

            if (key == PropertyStore.FileSystemPath)
            {
                value = path;
                return true;
            }

            return false;
        }

        protected internal virtual void MergeContextMenuTop(ShellFolder folder, IReadOnlyList<ShellItem> items, IReadOnlyList<ShellItemIdList> pidls, ShellMenu existingMenu, ShellMenu appendMenu)
        {
        }

        protected internal virtual void MergeContextMenuBottom(ShellFolder folder, IReadOnlyList<ShellItem> items, IReadOnlyList<ShellItemIdList> pidls, ShellMenu existingMenu, ShellMenu appendMenu)
        {
        }

        protected internal virtual void MergeContextMenu(ShellFolder folder, IReadOnlyList<ShellItem> items, IReadOnlyList<ShellItemIdList> pidls, ShellMenu existingMenu, ShellMenu appendMenu)
        {
        }

        protected internal virtual bool ShowDefaultContextMenu(IntPtr hwndOwner, IReadOnlyList<ShellItem> items, IReadOnlyList<ShellItemIdList> pidls)
        {
            return true;
        }

        protected internal virtual CMF ModifyContextMenuFlags(ShellFolder folder, IntPtr hwndOwner, IReadOnlyList<ShellItem> items, IReadOnlyList<ShellItemIdList> pidls, CMF flags)
        {
            return flags;
        }

        protected internal virtual void MergeViewMenu(ShellFolder folder, ShellMenu existingMenu, ShellMenu appendMenu)
        {
        }

        protected internal virtual void UnmergeViewMenu(ShellFolder folder, ShellMenu existingMenu, ShellMenu appendMenu)
        {
        }

        protected internal virtual bool MapContextMenuCommand(ShellFolder folder, IntPtr hwndOwner, string command, ref int inputId)
        {
            return false;
        }

        protected internal virtual bool MapContextMenuCommandEx(ShellFolder folder, IntPtr hwndOwner, string command, IReadOnlyList<ShellItemIdList> pidls, IReadOnlyList<ShellItem> items, ref int inputId)
        {
            return false;
        }

        /// <summary>
        /// Converts through TryChangeType with the optional format provider; a missing key gives
        /// default(T) and false, and a failed conversion returns whatever TryChangeType reports.
        /// </summary>
        public bool TryGetPropertyValue<T>(PropertyKey key, out T value, IFormatProvider provider = null)
        {
            object input;

            if (!TryGetPropertyValue(key, out input))
            {
                value = default(T);
                return false;
            }

            return input.TryChangeType(provider, out value);
        }

        /// <summary>
        /// First match wins: file-system values only when a path exists, then the store, then
        /// computed fallbacks for particular keys, then the shell property system when
        /// ReadPropertiesFromShell is set, then the full-details column list. Because the store
        /// comes second, a stored value hides every computed fallback for its key.
        /// </summary>
        public virtual bool TryGetPropertyValue(PropertyKey key, out object value)
        {
            string path = FileSystemPath;

            if (path != null)
            {
                if (TryGetFileSystemValue(key, out value))
                    return true;
            }

            if (PropertyStore.TryGetValue(key, out value))
                return true;

            if (key == System.ItemNameDisplay)
            {
                // For key-based IDs the key's text becomes the display name; when Nullify yields
                // null the lookup fails instead of returning it.
                KeyShellItemId keyId = Id as KeyShellItemId;

                if (keyId != null)
                {
                    value = string.Format("{0}", keyId.Value).Nullify();
                    return value != null;
                }
            }

            if (key == System.PerceivedType)
            {
                value = Perceived;
                return true;
            }

            if (key == System.Kind)
            {
                value = KindList;
                return true;
            }

            if (key == PropertyStore.SupportsIStream)
            {
                value = Attributes.HasFlag(SFGAO_STREAM);
                return true;
            }

            // A non-folder without a ProgID element gets a new set derived from ItemType, leaving
            // the observable list untouched. Example: ItemType .txt adds a ProgID .txt element, a
            // system .txt element and, when GetPerceivedType gives a non-blank name, a system
            // element for it. An empty set makes the lookup fail.
            if (key == PropertyStore.AssociationElements)
            {
                var associationElements = AssociationElementList;

                if (!IsFolder)
                {
                    if (!associationElements.Any(ae => ae.Type == ASSOCCLASS.ASSOCCLASS_PROGID_STR))
                    {
                        string itemType = ItemType.Nullify();

                        if (itemType != null)
                        {
                            var hashSet = new HashSet<AssociationElement>(associationElements)
                            {
                                new AssociationElement(ASSOCCLASS.ASSOCCLASS_PROGID_STR, itemType),
                                new AssociationElement(ASSOCCLASS.ASSOCCLASS_SYSTEM_STR, itemType)
                            };

                            string perceivedType;
                            ShellUtilities.GetPerceivedType(itemType, out perceivedType);

                            if (!string.IsNullOrWhiteSpace(perceivedType))
                                hashSet.Add(new AssociationElement(ASSOCCLASS.ASSOCCLASS_SYSTEM_STR, perceivedType));

                            associationElements = hashSet;
                        }
                    }
                }

                if (associationElements.Count == 0)
                    return false;

                value = associationElements;
                return true;
            }

            // Only reached when no file-system answer exists, so the extension falls back to
            // ItemType.
            if (key == System.FileExtension)
            {
                value = ItemType;
                return true;
            }

            // Info tips list the item name with its label hidden, and the tip text below is
            // DisplayName.
            if (key == System.PropList.InfoTip)
            {
                value = new PropertyDescriptionList(
                    PROPDESC_VIEW_FLAGS.PDVF_HIDELABEL,
                    new[] { System.ItemNameDisplay });
                return true;
            }

            if (key == System.InfoTipText)
            {
                value = DisplayName;
                return true;
            }

            if (key == System.PropList.FileOperationPrompt)
            {
                value = new PropertyDescriptionList(new[] { System.ItemNameDisplay });
                return true;
            }

            if (key == System.PropList.PreviewTitle)
            {
                value = new PropertyDescriptionList(new[] { System.Title });
                return true;
            }

            if (key == System.PropList.PreviewDetails)
            {
                value = new PropertyDescriptionList(new[] { System.ItemNameDisplay, System.ItemTypeText });
                return true;
            }

            // Reached only for items without a path, where the file name falls back to the display
            // name.
            if (key == System.FileName)
            {
                value = DisplayName;
                return true;
            }

            // Once ReadPropertiesFromShell applies, this branch returns in every case, so
            // FullDetails below is never reached for such items. Empty and VT_UNKNOWN results
            // count as missing, and the PropVariant is disposed after use in both the empty and
            // the successful case.
            if (path != null)
            {
                if (ReadPropertiesFromShell)
                {
                    PropVariant propVariant;

                    if (!PropertySystem.TryGetPathProperty(path, false, key, out propVariant))
                        return false;

                    if (propVariant.VarType == 0 || propVariant.VarType == PropertyType.VT_UNKNOWN)
                    {
                        propVariant.Dispose();
                        return false;
                    }

                    value = propVariant.Value;
                    propVariant.Dispose();
                    return true;
                }
            }

            // Details columns mirror the parent's visible columns in order; with no parent they
            // are the name and item type text.
            if (key == System.PropList.FullDetails)
            {
                ShellFolder parent = Parent;

                if (parent != null)
                {
                    value = new PropertyDescriptionList(
                        parent.Columns
                            .Where(c => !c.IsHidden)
                            .Select(c => c.PropertyKey));
                }

                else
                {
                    value = new PropertyDescriptionList(new[] { System.ItemNameDisplay, System.ItemTypeText });
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Both short overloads route to the three-argument form with no provider, the first with a
        /// null default.
        /// </summary>
        public string GetNullifiedPropertyValue(PropertyKey key)
        {
            return GetNullifiedPropertyValue(key, null, null);
        }

        public string GetNullifiedPropertyValue(PropertyKey key, string defaultValue)
        {
            return GetNullifiedPropertyValue(key, null, defaultValue);
        }

        /// <summary>
        /// A missing key gives defaultValue, a stored null gives null, and a non-string value also
        /// gives defaultValue rather than its text; only strings pass through formatting and
        /// Nullify. For example, a long Size read here returns defaultValue.
        /// </summary>
        public virtual string GetNullifiedPropertyValue(PropertyKey key, IFormatProvider provider, string defaultValue)
        {
            object input;

            if (!TryGetPropertyValue(key, out input))
                return defaultValue;

            if (input == null)
                return null;

            if (!(input is string))
                return defaultValue;

            return string.Format(provider, "{0}", input).Nullify();
        }

        /// <summary>
        /// Untyped read; the default is used only when no source answers, not when the answer is
        /// null.
        /// </summary>
        public virtual object GetPropertyValue(PropertyKey key, object defaultValue)
        {
            object value;

            if (!TryGetPropertyValue(key, out value))
                return defaultValue;

            return value;
        }

        /// <summary>
        /// A failed conversion also yields the default, so a value of the wrong type cannot be told
        /// apart from a missing one.
        /// </summary>
        public virtual T GetPropertyValue<T>(PropertyKey key, T defaultValue)
        {
            object input;

            if (!TryGetPropertyValue(key, out input))
                return defaultValue;

            T value;

            if (!input.TryChangeType(out value))
                return defaultValue;

            return value;
        }

        /// <summary>
        /// Same as the value overload, but the default is built only when needed; a null factory
        /// throws even when the key exists.
        /// </summary>
        public virtual T GetPropertyValue<T>(PropertyKey key, Func<T> defaultValue)
        {
            if (defaultValue == null)
                throw new ArgumentNullException(nameof(defaultValue));

            object input;

            if (!TryGetPropertyValue(key, out input))
                return defaultValue();

            T value;

            if (!input.TryChangeType(out value))
                return defaultValue();

            return value;
        }

        /// <summary>
        /// Can return null, since DisplayName may have no value.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// Compares one column's values. Items missing the value sort after those that have it, and
        /// non-comparable values after comparable ones. Example: this item has Size 10 and the
        /// other has no Size, giving LeftPrecedesRight. A throwing CompareTo yields Unspecified and
        /// false.
        /// </summary>
        protected virtual bool TryCompare(ShellItem other, ShellFolderColumn column, out CompareIdReturnValue value)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            if (column == null)
                throw new ArgumentNullException(nameof(column));

            object l, r;
            bool hasLeft = TryGetPropertyValue(column.PropertyKey, out l);
            bool hasRight = other.TryGetPropertyValue(column.PropertyKey, out r);

            if (!hasLeft)
            {
                if (!hasRight)
                {
                    value = CompareIdReturnValue.LeftEqualsRight;
                    return true;
                }

                value = CompareIdReturnValue.LeftFollowsRight;
                return true;
            }

            if (!hasRight)
            {
                value = CompareIdReturnValue.LeftPrecedesRight;
                return true;
            }

            // argR holds this item's value and argL the other's, so argR.CompareTo(argL) is
            // positive when this item follows the other.
            var argL = r as IComparable;
            var argR = l as IComparable;

            if (argR == null)
            {
                if (argL == null)
                {
                    value = CompareIdReturnValue.LeftEqualsRight;
                    return true;
                }

                value = CompareIdReturnValue.LeftFollowsRight;
                return true;
            }

            if (argL == null)
            {
                value = CompareIdReturnValue.LeftPrecedesRight;
                return true;
            }

            int result;

            try
            {
                result = argR.CompareTo(argL);
            }
            catch
            {
                value = CompareIdReturnValue.Unspecified;
                return false;
            }

            if (result > 0)
            {
                value = CompareIdReturnValue.LeftFollowsRight;
                return true;
            }

            if (result < 0)
            {
                value = CompareIdReturnValue.LeftPrecedesRight;
                return true;
            }

            value = CompareIdReturnValue.LeftEqualsRight;
            return true;
        }

        /// <summary>
        /// Needs a parent with at least one column; otherwise it reports Unspecified and false.
        /// </summary>
        protected virtual bool TryCompareAllFields(ShellItem other, out CompareIdReturnValue value)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            ShellFolder folder = Parent;

            if (folder == null)
            {
                value = CompareIdReturnValue.Unspecified;
                return false;
            }

            if (folder.Columns.Count == 0)
            {
                value = CompareIdReturnValue.Unspecified;
                return false;
            }

            // The first column sets the expected outcome. As soon as any later column gives a
            // different result, the pair is reported as LeftPrecedesRight, so the answer shows
            // only whether the items differ, not their true order. When every column agrees,
            // their common result comes back.
            if (!TryCompare(other, folder.Columns[0], out value))
                return false;

            foreach (ShellFolderColumn column in folder.Columns.Skip(1))
            {
                CompareIdReturnValue value2;

                if (!TryCompare(other, column, out value2))
                    return false;

                if (value != value2)
                {
                    value = CompareIdReturnValue.LeftPrecedesRight;
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// Subclass hook that can decide a comparison by setting handled[0] to true and placing the
        /// sign of the result in result[0]; the base does nothing, so EvtTryCompare reports the
        /// pair as unhandled.
        /// </summary>
        protected virtual void FireCompareItems(ShellItem other, string formatId, Int32 propertyId, Int32 options, Boolean[] handled, Int32[] result) { }

        /// <summary>
        /// Translates shell compare flags into the hook's arguments: options 1 for all fields, 2
        /// whenever canonical-only is set, replacing rather than adding to the all-fields value,
        /// otherwise 0. For a single column, the low 16 bits of options index Parent's columns and
        /// the column is passed as its format GUID in braces plus its property ID; with all fields
        /// the hook gets an empty string and -1.
        /// </summary>
        private bool EvtTryCompare(ShellItem other, SHCIDS options, out CompareIdReturnValue value)
        {
            value = CompareIdReturnValue.Unspecified;

            bool shcidsAllFields = (options & SHCIDS.SHCIDS_ALLFIELDS) != 0;

            int flags = 0;

            if (shcidsAllFields)
                flags|=1;
            if ((options & SHCIDS.SHCIDS_CANONICALONLY) != 0)
                flags = 2;
            ShellFolderColumn column = null;

            if (!shcidsAllFields)
            {
                var folder = Parent;
                int columnIndex = ((int)options & 0xFFFF);

                if (folder == null || columnIndex >= folder.Columns.Count || columnIndex < 0)
                    return false;

                column = folder.Columns[columnIndex];

                if (column == null)
                    return false;
            }

            // One-element arrays carry the hook's results back, standing in for out parameters.
            var handled = new Boolean[1];
            var result = new int[1];
            this.FireCompareItems(other, column==null ? "" : column.PropertyKey.FormatId.ToString("B"), column==null ? -1 : column.PropertyKey.Id, flags, handled,  result);
            if (!handled[0])
                return false;
            if (result[0] < 0)
                value = CompareIdReturnValue.LeftPrecedesRight;
            else if (result[0] > 0)
                value = CompareIdReturnValue.LeftFollowsRight;
            else
                value = CompareIdReturnValue.LeftEqualsRight;
            return true;
        }

        /// <summary>
        /// Order: the hook, when the folder server enables it and the hook handles the pair; then
        /// folders before non-folders; then all fields or the single column in the low 16 bits of
        /// options. Example: options 3 without the all-fields bit compares column 3, and a parent
        /// with three columns gives Unspecified and false.
        /// </summary>
        public virtual bool TryCompare(ShellItem other, SHCIDS options, out CompareIdReturnValue value)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            if (Parent.FolderServer.FireCompareItemsEvent && EvtTryCompare(other, options, out value))             
                return true;

            if (IsFolder)
            {
                if (!other.IsFolder)
                {
                    value = CompareIdReturnValue.LeftPrecedesRight;
                    return true;
                }
            }
            else if (other.IsFolder)
            {
                value = CompareIdReturnValue.LeftFollowsRight;
                return true;
            }

            bool shcidsAllFields = (options & SHCIDS.SHCIDS_ALLFIELDS) == SHCIDS.SHCIDS_ALLFIELDS;

            if (shcidsAllFields)
                return TryCompareAllFields(other, out value);

            var folder = Parent;
            int columnIndex = ((int)options & 0xFFFF);

            if (folder == null || columnIndex >= folder.Columns.Count || columnIndex < 0)
            {
                value = CompareIdReturnValue.Unspecified;
                return false;
            }

            var column = folder.Columns[columnIndex];
            return TryCompare(other, column, out value);
        }

        #endregion

        #region ShellNotify Public Methods and Properties

        public void RefreshShellViews()
        {
            RefreshShellViews(RefreshViewsOptions.None);
        }

        /// <summary>
        /// Folders refresh their own views by ID list; other items ask their parent folder, and an
        /// item without a parent does nothing.
        /// </summary>
        public virtual void RefreshShellViews(RefreshViewsOptions options)
        {
            if (IsFolder)
            {
                IpcServer.Default.RefreshShellViews(IdList.Data, options);
            }
            else
            {
                Parent?.RefreshShellViews(options);
            }
        }

        public virtual void ResetShellThumbnail()
        {
            IpcServer.Default.ResetShellThumbnail(true, IdList.Data);
        }

        #endregion

        #region Protected Virtual Methods

        protected virtual void OnAssociationElementListChanged(object sender, EventArgs e)
        {

        }

        protected internal virtual void OnMenuInvoke(ShellMenuInvokeEventArgs e)
        {
        }

        protected internal virtual void OnDragDropTarget(DragDropTargetEventArgs e)
        {
        }

        /// <summary>
        /// Snapshots this item's effective values into another store: parsing name and path are
        /// written unconditionally, even when null, and each other key only if TryGetPropertyValue
        /// answers it, so values computed from the file system or fallbacks become plain stored
        /// values. The file-system path key is copied only when the path is non-empty.
        /// </summary>
        protected internal virtual void FreezePropertyStore(PropertyStore frozenStore)
        {
            if (frozenStore == null)
                throw new ArgumentNullException(nameof(frozenStore));

            frozenStore.SetValue(System.ParsingName, ParsingName);
            frozenStore.SetValue(System.ParsingPath, FullParsingName);
            CopyPropertyValue(System.ItemNameDisplay, frozenStore);
            CopyPropertyValue(System.FileName, frozenStore);
            CopyPropertyValue(System.PerceivedType, frozenStore);
            CopyPropertyValue(System.Size, frozenStore);
            CopyPropertyValue(System.ItemType, frozenStore);
            CopyPropertyValue(System.DateModified, frozenStore);
            CopyPropertyValue(System.DateCreated, frozenStore);
            CopyPropertyValue(System.DateAccessed, frozenStore);
            CopyPropertyValue(System.SFGAOFlags, frozenStore);
            CopyPropertyValue(System.FileAttributes, frozenStore);
            CopyPropertyValue(System.FileExtension, frozenStore);
            CopyPropertyValue(System.Kind, frozenStore);
            CopyPropertyValue(System.PropList.InfoTip, frozenStore);
            CopyPropertyValue(System.InfoTipText, frozenStore);
            CopyPropertyValue(System.PropList.FileOperationPrompt, frozenStore);
            CopyPropertyValue(System.PropList.PreviewTitle, frozenStore);
            CopyPropertyValue(System.PropList.PreviewDetails, frozenStore);
            CopyPropertyValue(System.PropList.FullDetails, frozenStore);
            CopyPropertyValue(System.LayoutPattern.ContentViewModeForBrowse, frozenStore);
            CopyPropertyValue(System.PropList.ContentViewModeForBrowse, frozenStore);

            if (!string.IsNullOrEmpty(FileSystemPath))
                CopyPropertyValue(PropertyStore.FileSystemPath, frozenStore);
        }

        private void CopyPropertyValue(PropertyKey key, PropertyStore store)
        {
            object value;

            if (TryGetPropertyValue(key, out value))
                store.SetValue(key, value);
        }

        #endregion

        /// <summary>
        /// Announces an attribute change for this ID list; unlike the notifications below it uses
        /// the same event for folders and items.
        /// </summary>
        public virtual void NotifyAttributes()
        {
            ShellUtilities.ChangeNotify(
                SHCNE.SHCNE_ATTRIBUTES,
                SHCNF_IDLIST,
                IdList);
        }

        /// <summary>
        /// Each notification picks the folder or item event from IsFolder at call time and
        /// identifies the item by its current IdList.
        /// </summary>
        public virtual void NotifyUpdate()
        {
            if (IsFolder)
            {
                ShellUtilities.ChangeNotify(
                    SHCNE.SHCNE_UPDATEDIR,
                    SHCNF_IDLIST,
                    IdList);
            }
            else
            {
                ShellUtilities.ChangeNotify(
                    SHCNE.SHCNE_UPDATEITEM,
                    SHCNF_IDLIST,
                    IdList);
            }
        }

        public virtual void NotifyCreate()
        {
            if (IsFolder)
            {
                ShellUtilities.ChangeNotify(
                    SHCNE.SHCNE_MKDIR,
                    SHCNF_IDLIST,
                    IdList);
            }
            else
            {
                ShellUtilities.ChangeNotify(
                    SHCNE.SHCNE_CREATE,
                    SHCNF_IDLIST,
                    IdList);
            }
        }

        public virtual void NotifyDelete()
        {
            if (IsFolder)
            {
                ShellUtilities.ChangeNotify(
                    SHCNE.SHCNE_RMDIR,
                    SHCNF_IDLIST,
                    IdList);
            }
            else
            {
                ShellUtilities.ChangeNotify(
                    SHCNE.SHCNE_DELETE,
                    SHCNF_IDLIST,
                    IdList);
            }
        }

        /// <summary>
        /// The new ID replaces the last entry: it is appended to the parent part of the current ID
        /// list, so the rename stays within the same folder.
        /// </summary>
        public void NotifyRename(ShellItemId newId)
        {
            if (newId == null)
                throw new ArgumentNullException(nameof(newId));

            var newIdList = new ShellItemIdList(IdList.Parent, newId);
            NotifyRename(newIdList);
        }

        /// <summary>
        /// Sends old and new ID lists together, choosing the folder or item rename event from
        /// IsFolder.
        /// </summary>
        public virtual void NotifyRename(ShellItemIdList newIdList)
        {
            if (newIdList == null)
                throw new ArgumentNullException(nameof(newIdList));

            if (IsFolder)
            {
                ShellUtilities.ChangeNotify(
                    SHCNE.SHCNE_RENAMEFOLDER,
                    SHCNF_IDLIST,
                    IdList,
                    newIdList);
            }
            else
            {
                ShellUtilities.ChangeNotify(
                    SHCNE.SHCNE_RENAMEITEM,
                    SHCNF_IDLIST,
                    IdList,
                    newIdList);
            }
        }
    }
}
