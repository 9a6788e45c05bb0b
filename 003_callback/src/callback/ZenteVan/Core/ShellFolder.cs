/*
 * Represents a folder in a shell namespace hosted by a ShellFolderServer, extending ShellItem with
 * child lookup, parsing, enumeration, columns and view events. Children are resolved in one of two
 * ways. When the folder has a FileSystemPath, it probes the disk with DirectoryInfo and FileInfo
 * and builds child items through overridable factory methods. Otherwise it searches the items
 * returned by ShellFolderServer.EnumerateItems. A root folder builds its full display and parsing
 * names lazily from the server's NativeProxy, while other folders defer to the base class. The
 * server itself is inherited down the parent chain. The many On* methods only forward shell
 * callbacks to the matching public events, and the remaining virtual hooks return neutral defaults
 * for subclasses to replace.
 */
using System;
using System.IO;
using callback.ZenteVan.Core.WindowsShell;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.Client;
using callback.ZenteVan.Core.Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using nsoftware.core;

namespace callback.ZenteVan.Core
{
    public class ShellFolder : ShellItem
    {
        /// <summary>
        /// Holds the same flags that Initialize assigns. Initialize spells the flags out again
        /// rather than reading this constant, so changing one does not change the other.
        /// </summary>
        public const SFGAO DefaultFolderAttributes = SFGAO.SFGAO_CANLINK | SFGAO.SFGAO_HASPROPSHEET | SFGAO.SFGAO_FOLDER | SFGAO.SFGAO_HASSUBFOLDER | SFGAO.SFGAO_BROWSABLE | SFGAO.SFGAO_STORAGEANCESTOR;

        /// <summary>
        /// Evaluated only on the first read of FullDisplayName on a root. Lazy&lt;T&gt; in its
        /// default mode caches an exception thrown by its factory. Only the constructors call
        /// ResetRootNames, so a read made before IsRoot is set or before the server starts keeps
        /// failing for this instance.
        /// </summary>
        private Lazy<string> _fullRootDisplayName;
        /// <summary>
        /// Same caching rule as the display name, but read through FullParsingName, and only when
        /// FileSystemPath is null.
        /// </summary>
        private Lazy<string> _fullRootParsingName;

        /// <summary>
        /// Holds only a server assigned to this instance. The FolderServer getter falls back to the
        /// parent chain when this is null.
        /// </summary>
        private ShellFolderServer _folderServer;
        /// <summary>
        /// Three states, decoded by AddNewMenuTemplatePath: null means use FileSystemPath, an empty
        /// string means no template, and any other value is used as given.
        /// </summary>
        private string _addNewMenuTemplatePath;
        /// <summary>
        /// Holds at most one column per property key, because every AddColumn path removes an
        /// existing column with the same key before appending.
        /// </summary>
        private readonly List<ShellFolderColumn> _columns = new List<ShellFolderColumn>();

        public event EventHandler<MergingContextMenuEventArgs> MergingContextMenu;
        public event EventHandler<FileDialogEventArgs> FileDialogEvent;
        public event EventHandler<GetFolderSettingsEventArgs> GetFolderSettings;
        public event EventHandler<ManageColumnsEventArgs> ManageColumns;
        public event EventHandler<GetDynamicColumnDetailsEventArgs> GetDynamicColumnDetails;
        public event EventHandler<SelectAndEditItemEventArgs> SelectAndEditItem;
        public event EventHandler<GetDataObjectEventArgs> GetDataObject;
        public event EventHandler<GetOnDemandDataObjectEventArgs> GetOnDemandDataObject;
        public event EventHandler<GetDragDropParametersEventArgs> GetDragDropParameters;
        public event EventHandler<GetNameValidCharactersEventArgs> GetNameValidCharacters;
        public event EventHandler<GetNameMaxLengthEventArgs> GetNameMaxLength;
        public event EventHandler<GetFileDialogPropertiesEventArgs> GetFileDialogProperties;
        public event EventHandler<EventArgs> Refresh;
        public event EventHandler<CommandQueryStatusEventArgs> CommandQueryStatus;
        public event EventHandler<CommandExecEventArgs> CommandExec;

        /// <summary>
        /// The file-system and DirectoryInfo constructors chain to this one, so they also get fresh
        /// lazy root names.
        /// </summary>
        public ShellFolder(ShellFolder parent, ShellItemId id) : base(parent, id)
        {
            ResetRootNames();
        }

        public ShellFolder(ShellFolder parent, Guid uniqueGuid) : base(parent, uniqueGuid)
        {
            ResetRootNames();
        }

        /// <summary>
        /// Rejects a null path, unlike the DirectoryInfo overload. It leaves ItemType unset.
        /// </summary>
        public ShellFolder(ShellFolder parent, ShellItemId fileSystemId, string fileSystemPath) : this(parent, fileSystemId)
        {
            if (fileSystemPath == null)
                throw new ArgumentNullException(nameof(fileSystemPath));

            FileSystemPath = fileSystemPath;
        }

        /// <summary>
        /// Derives the id from the directory and records its full name as FileSystemPath, which
        /// later switches lookups to the disk-probing branches.
        /// </summary>
        public ShellFolder(ShellFolder parent, DirectoryInfo info) : this(parent, ShellItemId.FromFileSystem(info))
        {
            ItemType = "Folder";
            FileSystemPath = info.FullName;
        }

        /// <summary>
        /// Sets ItemType before resetting root names. Unlike the public constructors, it has no
        /// parent argument.
        /// </summary>
        protected ShellFolder(ShellItemIdList idList) : base(idList)
        {
            ItemType = "Folder";
            ResetRootNames();
        }

        /// <summary>
        /// Fire-and-forget: returns as soon as the task is queued. The command runs later only if a
        /// ZenteVanView and its CoreShellFolder exist for this folder. Failures inside the task
        /// never reach the caller.
        /// </summary>
        public void ExecuteInformationBarAction (Guid guid, string text)
        {
            ShellContext current = ShellContext.Current;
            if (current.IsEmpty)
                throw new CoreException(87, "Empty current context"); // ERROR_INVALID_PARAMETER

            // The clone is taken on the calling thread and captured by the task, so the background
            // work uses this snapshot rather than whatever ShellContext.Current is when the task
            // runs.
            ShellContext innerCurrent = current.Clone ();
            _ = Task.Run (new Func<Task>(async () => {

                // ConfigureAwait(false) lets the rest of the lambda continue on a pool thread
                // instead of returning to the caller's context.
                ZenteVanView view = await innerCurrent.GetZenteVanViewAsync (this).ConfigureAwait (false);
                if (view != null) {

                    CoreShellFolder coreFolder = view.CoreShellFolder;
                    if (coreFolder != null) {

                        Dictionary<string, object> properties = new Dictionary<string, object> ();
                        properties ["BarId"] = guid;

                        // A null or empty text closes the bar identified by guid. For example,
                        // text "Saved" sends Command "InfoBarInform" with BarMessage "Saved".
                        if (string.IsNullOrEmpty (text)) {
                            properties ["Command"] = "InfoBarCancel";
                        } else {
                            properties ["Command"] = "InfoBarInform";
                            properties ["BarMessage"] = text;
                        }

                        // The command group is Guid.Empty and the id is 0, so the request is
                        // carried entirely by the properties dictionary.
                        coreFolder.ExecCommand (IntPtr.Zero, Guid.Empty, 0, properties, OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, null, true);
                    }
                }
            }));
        }

        /// <summary>
        /// Recreates both lazies, discarding any cached name or cached exception.
        /// </summary>
        private void ResetRootNames()
        {
            _fullRootDisplayName = new Lazy<string>(GetRootFullDisplayName);
            _fullRootParsingName = new Lazy<string>(GetRootFullParsingName);
        }

        /// <summary>
        /// Guards every member that only makes sense at the top of the served hierarchy.
        /// </summary>
        private void CheckRoot()
        {
            if (!IsRoot)
                throw new ZenteVanCoreException("SHB0036: This method is supported only if this instance is a root folder.");
        }

        /// <summary>
        /// Resolves through FolderServer, so a child folder gets its ancestor's proxy. It throws if
        /// no server is set anywhere up the chain or if the server has no proxy yet.
        /// </summary>
        private NativeProxy GetNativeProxy()
        {
            NativeProxy proxy = FolderServer?.NativeProxy;
            if (proxy == null)
                throw new ZenteVanCoreException("SHB0040: This method is supported only in the context of a started ShellFolderServer.");

            return proxy;
        }

        /// <summary>
        /// Uses this folder's own DisplayName if set, else the proxy's. The parent part is the
        /// display name of the known folder given by LocationFolderId, or, when that id maps to no
        /// known folder, the desktop-absolute editing name of the parent id list.
        /// </summary>
        protected virtual string GetRootFullDisplayName()
        {
            CheckRoot();
            NativeProxy proxy = GetNativeProxy();
            string item = DisplayName ?? proxy.DisplayName;

            KnownFolder locationFolder = KnownFolder.Get(proxy.LocationFolderId);
            string path;
            if (locationFolder == null)
            {
                string parentPath = ShellUtilities.GetName(IdList.Parent, SIGDN.SIGDN_DESKTOPABSOLUTEEDITING);
                path = IOUtilities.PathCombineNoCheck(parentPath, item);
            }
            else
            {
                string parentPath = locationFolder.DisplayName;
                path = IOUtilities.PathCombineNoCheck(parentPath, item);
            }
            return path;
        }

        /// <summary>
        /// Mirrors the display-name version but uses ParsingName, the known folder's ParsingName,
        /// or the parent id list's path. The proxy's DisplayName is still the fallback for the item
        /// part.
        /// </summary>
        protected virtual string GetRootFullParsingName()
        {
            CheckRoot();
            NativeProxy proxy = GetNativeProxy();
            string item = ParsingName ?? proxy.DisplayName;

            KnownFolder locationFolder = KnownFolder.Get(proxy.LocationFolderId);
            string path;
            if (locationFolder == null)
            {
                string parentPath = IdList.Parent.GetPath();
                path = IOUtilities.PathCombineNoCheck(parentPath, item);
            }
            else
            {
                string parentPath = locationFolder.ParsingName;
                path = IOUtilities.PathCombineNoCheck(parentPath, item);
            }
            return path;
        }

        /// <summary>
        /// Only roots use the cached lazy value. Every other folder computes its name through the
        /// base class on each read.
        /// </summary>
        public override string FullDisplayName
        {
            get
            {
                if (IsRoot)
                    return _fullRootDisplayName.Value;

                return base.FullDisplayName;
            }
        }

        /// <summary>
        /// A file-system path wins even for a root, in which case the proxy and the lazy parsing
        /// name are never touched.
        /// </summary>
        public override string FullParsingName
        {
            get
            {
                string path = FileSystemPath;
                if (path != null)
                    return path;

                if (IsRoot)
                    return _fullRootParsingName.Value;

                return base.FullParsingName;
            }
        }

        /// <summary>
        /// Runs base initialization first, then assigns Attributes outright, so any flags the base
        /// set are replaced rather than merged. InitializeFileSystem later ORs in
        /// SFGAO_FILESYSANCESTOR for disk-backed folders.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            Attributes = SFGAO.SFGAO_CANLINK | SFGAO.SFGAO_HASPROPSHEET | SFGAO.SFGAO_FOLDER | SFGAO.SFGAO_HASSUBFOLDER | SFGAO.SFGAO_BROWSABLE | SFGAO.SFGAO_STORAGEANCESTOR;
            InitializeOptions = ShellFolderServer.DefaultFolderInitializationOptions;
            Thumbnail = ShellThumbnail.Folder;

            // Columns are appended in this order. Name and Type are on by default; the other four
            // are available but use the default state.
            AddColumn(WindowsPropertySystem.System.ItemNameDisplay, SHCOLSTATE.SHCOLSTATE_ONBYDEFAULT);
            AddColumn(WindowsPropertySystem.System.ItemType, SHCOLSTATE.SHCOLSTATE_ONBYDEFAULT);
            AddColumn(WindowsPropertySystem.System.Size, SHCOLSTATE.SHCOLSTATE_DEFAULT);
            AddColumn(WindowsPropertySystem.System.DateModified, SHCOLSTATE.SHCOLSTATE_DEFAULT);
            AddColumn(WindowsPropertySystem.System.PerceivedType, SHCOLSTATE.SHCOLSTATE_DEFAULT);
            AddColumn(WindowsPropertySystem.System.Kind, SHCOLSTATE.SHCOLSTATE_DEFAULT);
            // Writes the same values the getters return as defaults, so the property store holds
            // them explicitly.
            Flags = FOLDERFLAGS.FWF_USESEARCHFOLDER;
            ViewMode = FOLDERLOGICALVIEWMODE.FLVM_FIRST;
        }

        /// <summary>
        /// Set only from inside the assembly. It controls FullDisplayName, Root, and whether
        /// GetItem(ShellItemIdList) is allowed.
        /// </summary>
        public bool IsRoot
        {
            get;
            internal set;
        }

        /// <summary>
        /// Walks up the parents until one is marked root. It returns null when no ancestor is a
        /// root.
        /// </summary>
        public ShellFolder Root
        {
            get
            {
                if (IsRoot)
                    return this;

                return Parent?.Root;
            }
        }

        /// <summary>
        /// Exposes the live list, so later AddColumn or RemoveColumn calls are visible through it.
        /// </summary>
        public IReadOnlyList<ShellFolderColumn> Columns => _columns;

        /// <summary>
        /// -1 means no column is chosen; subclasses return an index into Columns.
        /// </summary>
        protected internal virtual int GetDefaultSortedColumn() => -1;

        protected internal virtual int GetDefaultDisplayColumn() => -1;

        /// <summary>
        /// Example: with no value set, a folder at C:\Data reports C:\Data. After setting "", it
        /// reports null, and AddNewMenuToMenu then adds nothing.
        /// </summary>
        public virtual string AddNewMenuTemplatePath
        {
            get
            {
                if (_addNewMenuTemplatePath == null)
                    return FileSystemPath;

                if (_addNewMenuTemplatePath.Length == 0)
                    return null;

                return _addNewMenuTemplatePath;
            }
            set => _addNewMenuTemplatePath = value;
        }

        /// <summary>
        /// Runs after the base file-system setup and marks the folder as a file-system ancestor
        /// only when it is backed by a path.
        /// </summary>
        protected override void InitializeFileSystem()
        {
            base.InitializeFileSystem();

            if (FileSystemPath == null)
                return;

            Attributes |= SFGAO.SFGAO_FILESYSANCESTOR;
        }

        public virtual ShellFolderInitializationOptions InitializeOptions
        {
            get;
            protected set;
        }

        /// <summary>
        /// Stored in the property store under PropertyStore.FolderFlags. FWF_USESEARCHFOLDER is
        /// returned when nothing is stored.
        /// </summary>
        public virtual FOLDERFLAGS Flags
        {
            get => GetPropertyValue(PropertyStore.FolderFlags, FOLDERFLAGS.FWF_USESEARCHFOLDER);
            protected set => SetPropertyValue(PropertyStore.FolderFlags, value);
        }

        public virtual FOLDERLOGICALVIEWMODE ViewMode
        {
            // Same storage pattern as Flags, with FLVM_FIRST as the default when nothing is
            // stored.
            get => GetPropertyValue(PropertyStore.FolderViewMode, FOLDERLOGICALVIEWMODE.FLVM_FIRST);
            protected set => SetPropertyValue(PropertyStore.FolderViewMode, value);
        }

        /// <summary>
        /// Getter: uses this instance's own server, else inherits the parent's. Setter: assigning
        /// the same value again is ignored, so OnSetFolderServer fires only on a real change.
        /// Assigning null makes the folder inherit again.
        /// </summary>
        public ShellFolderServer FolderServer
        {
            get => _folderServer ?? Parent?.FolderServer;
            internal set
            {
                if (_folderServer == value)
                    return;

                _folderServer = value;
                OnSetFolderServer(value);
            }
        }

        /// <summary>
        /// Resolves an absolute id list one level at a time from the root. Example: if the root's
        /// IdCount is 2 and idList has 4 ids, idList[2] is looked up in the root and must be a
        /// folder, then idList[3] is looked up in that folder and returned. A list no longer than
        /// the root's own yields null.
        /// </summary>
        public virtual ShellItem GetItem(ShellItemIdList idList)
        {
            if (idList == null)
                throw new ArgumentNullException(nameof(idList));

            // Only a root can resolve an absolute id list, since the walk assumes this folder's
            // own id list depth is where it sits.
            CheckRoot();
            // The root's own depth is taken from its IdList, so the list must point to an item
            // directly or indirectly below this root.
            ShellItemIdList rootPidl = IdList;
            ShellFolder inner = this;
            for (int i = rootPidl.IdCount; i < idList.IdCount; i++)
            {
                // Resolves through GetItem(ShellItemId), so disk probing or server enumeration
                // applies at each level.
                ShellItem item = inner.GetItem(idList[i]);
                if (i == idList.IdCount - 1)
                    return item;

                // A non-folder in the middle of the list ends the walk with null rather than an
                // exception.
                inner = item as ShellFolder;
                if (inner == null)
                    return null;
            }
            return null;
        }

        /// <summary>
        /// Returns null both when nothing is found and when the found item is not a T. A missing
        /// item and a wrong type therefore look the same to the caller.
        /// </summary>
        public T GetItem<T>(ShellItemIdList idList) where T : ShellItem
        {
            if (idList == null)
                throw new ArgumentNullException(nameof(idList));

            ShellItem item = GetItem(idList);
            if (item == null)
                return null;

            // IsAssignableFrom accepts subclasses of T as well as T itself.
            if (typeof(T).IsAssignableFrom(item.GetType()))
                return (T)item;

            return null;
        }

        /// <summary>
        /// Hook called by the FolderServer setter after the field changes, including when it is set
        /// to null.
        /// </summary>
        protected virtual void OnSetFolderServer(ShellFolderServer Folder)
        {
        }

        /// <summary>
        /// Returns false without changing the menu when there is no usable template path or when
        /// any item already holds a new-menu placeholder. Repeated calls therefore add at most one
        /// placeholder.
        /// </summary>
        public virtual bool AddNewMenuToMenu(ShellMenu menu)
        {
            if (menu == null)
                throw new ArgumentNullException(nameof(menu));

            string templatePath = AddNewMenuTemplatePath;
            if (string.IsNullOrWhiteSpace(templatePath))
                return false;

            if (menu.Items.Any(i => (i.TopNewMenuPlaceholderPath != null) || (i.NewMenuPlaceholderPath != null)))
                return false;

            menu.Items.Add(new ShellMenuItem(menu)
            {
                TopNewMenuPlaceholderPath = templatePath
            });
            return true;
        }

        /// <summary>
        /// Every pane is reported on by default, whatever guid is passed.
        /// </summary>
        public virtual EXPLORERPANESTATE GetPaneState(Guid pane)
        {
            return EXPLORERPANESTATE.EPS_DEFAULT_ON;
        }

        public ShellItem ParseItem(string displayName)
        {
            return ParseItem(displayName, out _);
        }

        /// <summary>
        /// Resolves a name relative to this folder, or a full name that begins with this folder's
        /// parsing or display name, compared case-insensitively. An empty name, or one equal to
        /// this folder's own name, returns this folder with a null relative list.
        /// </summary>
        public virtual ShellItem ParseItem(string displayName, out ShellItemIdList relativeIdList)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                relativeIdList = null;
                return this;
            }

            // Trailing separators are stripped only for the self-comparison. The later split drops
            // empty segments anyway.
            string displayNameNoTerminators = IOUtilities.StripTerminatingPathSeparators(displayName);

            string fullParsingName = FullParsingName;
            string fullDisplayName = FullDisplayName;

            if (displayNameNoTerminators.EqualsIgnoreCase(fullParsingName) || displayNameNoTerminators.EqualsIgnoreCase(fullDisplayName))
            {
                relativeIdList = null;
                return this;
            }

            // The folder's own prefix is removed so the remainder can be walked one segment at a
            // time. A name matching neither prefix is walked as given.
            if (IOUtilities.PathIsChild(fullParsingName, displayName, false, out string path))
                displayName = path;
            else
            if (IOUtilities.PathIsChild(fullDisplayName, displayName, false, out path))
                displayName = path;

            var idList = new ShellItemIdList();
            ShellFolder currentFolder = this;
            ShellItem item = null;
            // Only Path.DirectorySeparatorChar splits names, so on Windows a forward slash stays
            // part of a segment.
            string[] names = displayName.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            // Example: "A\B\c.txt" looks up A and B as folders and c.txt as the final item, giving
            // an id list of A, B and c.txt.
            for (int j = 0; j < names.Length; j++)
            {
                string name = names[j];
                if (j == names.Length - 1)
                {
                    item = currentFolder.GetItem(name);
                    // A missing final segment returns null, but the relative list still holds the
                    // ids of the folders already walked.
                    if (item == null)
                        break;

                    idList.Add(item.Id);
                    break;
                }
                else
                {
                    currentFolder = currentFolder.GetItem(name) as ShellFolder;
                    // A missing or non-folder intermediate segment makes both the item and the
                    // relative list null.
                    if (currentFolder == null)
                        break;

                    idList.Add(currentFolder.Id);
                }
            }
            relativeIdList = (currentFolder != null ? idList : null);
            return item;
        }

        /// <summary>
        /// For disk-backed folders, the file system is tried first. Any exception while probing is
        /// swallowed, and the method falls through to the name-only overload.
        /// </summary>
        public virtual bool TryParseItem(ShellBindContext context, string displayName, out int eatenCharacters, out SFGAO attributes, out ShellItemIdList relativeIdList)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (displayName == null)
                throw new ArgumentNullException(nameof(displayName));

            string fileSystemPath = FileSystemPath;
            if (fileSystemPath != null)
            {
                FileSystemInfo info = null;
                try
                {
                    // Path.Combine returns displayName unchanged when it is rooted.
                    // CreateFileSystemItem then throws ArgumentException if that path is outside
                    // this folder, and that throw is not caught here.
                    string path = Path.Combine(fileSystemPath, displayName);
                    path = IOUtilities.StripTerminatingPathSeparators(path);
                    // With STGM_CREATE the target need not exist, so it is always treated as a
                    // file, even if a directory of that name exists.
                    if (context.Mode.HasFlag(STGM.STGM_CREATE))
                    {
                        info = new FileInfo(path);
                    }
                    else
                    {
                        var dirInfo = new DirectoryInfo(path);
                        if (dirInfo.Exists)
                        {
                            info = dirInfo;
                        }
                        else
                        {
                            var fileInfo = new FileInfo(path);
                            if (fileInfo.Exists)
                                info = fileInfo;
                        }
                    }
                }
                catch
                {
                }
                if (info != null)
                {
                    // No characters are reported as eaten, and the attributes come from the built
                    // item, so they depend on the factory overrides.
                    ShellItem fsItem = CreateFileSystemItem(info, out relativeIdList);
                    eatenCharacters = 0;
                    attributes = fsItem.Attributes;
                    return true;
                }
            }

            return TryParseItem(displayName, out eatenCharacters, out attributes, out relativeIdList);
        }

        /// <summary>
        /// Hidden from IntelliSense. The base version succeeds for no name; subclasses override it
        /// to parse non-file-system names.
        /// </summary>
        [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
        public virtual bool TryParseItem(string displayName, out int eatenCharacters, out SFGAO attributes, out ShellItemIdList relativeIdList)
        {
            if (displayName == null)
                throw new ArgumentNullException(nameof(displayName));

            eatenCharacters = 0;
            attributes = SFGAO.SFGAO_NONE;
            relativeIdList = null;
            return false;
        }

        /// <summary>
        /// Only the last id in the list is read, and only if it carries a file-system name. For
        /// SHGDN_FORPARSING without SHGDN_INFOLDER, the name is joined to FileSystemPath. For
        /// example, a.txt under C:\Data becomes C:\Data\a.txt. If the folder has no path, the call
        /// fails.
        /// </summary>
        public virtual bool TryGetDisplayName(ShellItemIdList relativeIdList, SHGDNF designName, out string displayName)
        {
            if (relativeIdList == null)
                throw new ArgumentNullException(nameof(relativeIdList));

            displayName = null;
            if (relativeIdList.Last != null)
            {
                if (relativeIdList.Last.TryGetFileSystemName(out displayName) && designName.HasFlag(SHGDNF.SHGDN_FORPARSING) && !designName.HasFlag(SHGDNF.SHGDN_INFOLDER))
                {
                    string fsPath = FileSystemPath;
                    if (fsPath != null)
                        displayName = Path.Combine(fsPath, displayName);
                    else
                        displayName = null;
                }
            }
            return displayName != null;
        }

        /// <summary>
        /// Hidden overload that always fails after the null check, leaving name resolution to
        /// overrides.
        /// </summary>
        [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
        public virtual bool TryGetDisplayName(ShellItemIdList relativeIdList, out string displayName)
        {
            if (relativeIdList == null)
                throw new ArgumentNullException(nameof(relativeIdList));

            displayName = null;
            return false;
        }

        /// <summary>
        /// Attributes come only from a file-system name stored in the last id. For any other id
        /// this reports SFGAO_NONE and false.
        /// </summary>
        public virtual bool TryGetAttributes(ShellItemIdList relativeIdList, out SFGAO attributes)
        {
            if (relativeIdList == null)
                throw new ArgumentNullException(nameof(relativeIdList));

            ShellItemId id = relativeIdList.Last;
            if (id != null && id.TryGetFileSystemName(out _, out attributes))
                return true;

            attributes = SFGAO.SFGAO_NONE;
            return false;
        }

        /// <summary>
        /// Every folder reports FOLDERTYPEID_UserFiles for FolderTypeId without consulting the
        /// store. Other keys go to the base lookup.
        /// </summary>
        public override bool TryGetPropertyValue(PropertyKey key, out object value)
        {
            if (key == PropertyStore.FolderTypeId)
            {
                value = FOLDERTYPEID.FOLDERTYPEID_UserFiles;
                return true;
            }

            return base.TryGetPropertyValue(key, out value);
        }

        /// <summary>
        /// The default finds no property value for any child; subclasses supply per-child values
        /// here.
        /// </summary>
        public virtual bool TryGetPropertyValue(ShellItemIdList relativeIdList, PropertyKey key, out object value)
        {
            value = null;
            return false;
        }

        /// <summary>
        /// Enumerates through the server up to twice, first matching DisplayName, then ParsingName,
        /// ignoring case in both. Hidden and super-hidden items are included. It returns null if
        /// the enumeration is null or neither pass matches.
        /// </summary>
        protected virtual ShellItem GetItem(string displayName)
        {
            if (displayName == null)
                throw new ArgumentNullException(nameof(displayName));

            var options = new ShellItemEnumerationOptions()
            {
                Types = SHCONTF.SHCONTF_FOLDERS | SHCONTF.SHCONTF_NONFOLDERS | SHCONTF.SHCONTF_INCLUDEHIDDEN | SHCONTF.SHCONTF_FLATLIST | SHCONTF.SHCONTF_INCLUDESUPERHIDDEN
            };

            ShellItem item;
            item = ShellFolderServer.EnumerateItems(this, options)?.FirstOrDefault(i => i.DisplayName.EqualsIgnoreCase(displayName));
            if (item != null)
                return item;

            return ShellFolderServer.EnumerateItems(this, options)?.FirstOrDefault(i => i.ParsingName.EqualsIgnoreCase(displayName));
        }

        /// <summary>
        /// Disk-backed folders never enumerate. They need an id carrying a file-system name and an
        /// existing folder directory, and they check for a directory before a file. Other folders
        /// return the first enumerated item whose id matches by EqualsOrSameBeginning.
        /// </summary>
        public virtual ShellItem GetItem(ShellItemId id)
        {
            if (id == null)
                throw new ArgumentNullException(nameof(id));

            string fsPath = FileSystemPath;
            if (fsPath != null)
            {
                if (id.TryGetFileSystemName(out string name))
                {
                    var dirInfo = new DirectoryInfo(fsPath);
                    if (!dirInfo.Exists)
                        return null;

                    string path = Path.Combine(dirInfo.FullName, name);
                    if (FileSystemEntry.DirectoryExistsByPath(path))
                        return CreateFileSystemFolder(id, path);
                    else
                    if (FileSystemEntry.FileExistsByPath(path))
                        return CreateFileSystemItem(id, path);
                }
                return null;
            }
            var options = new ShellItemEnumerationOptions()
            {
                Types = SHCONTF.SHCONTF_FOLDERS | SHCONTF.SHCONTF_NONFOLDERS | SHCONTF.SHCONTF_INCLUDEHIDDEN | SHCONTF.SHCONTF_FLATLIST | SHCONTF.SHCONTF_INCLUDESUPERHIDDEN
            };

            return ShellFolderServer.EnumerateItems(this, options)?.FirstOrDefault(i => (i != null) && (i.Id != null) && (i.Id.EqualsOrSameBeginning(id)));
        }

        [System.ComponentModel.EditorBrowsable (System.ComponentModel.EditorBrowsableState.Never)]
        public ShellItem GetItemByPath (string path)
        {
            return ParseItem(path);
        }

        /// <summary>
        /// Builds the chain of items from this folder down to info. Every intermediate directory
        /// becomes a folder created through the previous folder's factory, so subclass overrides
        /// apply at each level. If info is this folder itself, the item is null and the list is
        /// empty.
        /// </summary>
        protected virtual ShellItem CreateFileSystemItem(FileSystemInfo info, out ShellItemIdList relativePidl)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            string currentFullName = FullParsingName;
            string path;
            // Example: with FullParsingName C:\Data and info C:\Data\x\y.txt, the remainder splits
            // into x and y.txt, giving an id list of x and y.txt.
            if (!IOUtilities.PathIsChild(currentFullName, info.FullName, false, out path))
                throw new ArgumentException(null, nameof(info));

            DirectoryInfo folderInfo = info as DirectoryInfo;
            FileInfo fileInfo = info as FileInfo;

            ShellItemIdList idList = new ShellItemIdList();
            ShellFolder folder = this;
            ShellItem item = null;
            string[] names = path.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < names.Length; i++)
            {
                if (i == names.Length - 1)
                {
                    // The last segment is created in the deepest folder, choosing the folder or
                    // file factory according to the runtime type of info.
                    item = (folderInfo != null ? folder.CreateFileSystemFolder(folderInfo) : folder.CreateFileSystemItem(fileInfo));
                    if (item == null)
                        throw new InvalidOperationException();

                    idList.Add(item.Id);
                    break;
                }
                else
                {
                    string name = names[i];
                    currentFullName = Path.Combine(currentFullName, name);
                    DirectoryInfo parentInfo = new DirectoryInfo(currentFullName);
                    // If an override returns a non-folder for a directory, the cast yields null
                    // and the walk throws.
                    folder = folder.CreateFileSystemFolder(parentInfo) as ShellFolder;
                    if (folder == null)
                        throw new InvalidOperationException();

                    idList.Add(folder.Id);
                }
            }
            relativePidl = ((folder != null) ? idList : null);
            return item;
        }

        protected virtual ShellItem CreateFileSystemItem(ShellItemId fileSystemId, string fileSystemPath)
        {
            return new ShellItem(this, fileSystemId, fileSystemPath);
        }

        protected virtual ShellItem CreateFileSystemFolder(ShellItemId fileSystemId, string fileSystemPath)
        {
            return new ShellFolder(this, fileSystemId, fileSystemPath);
        }

        protected virtual ShellItem CreateFileSystemItem(FileInfo info)
        {
            return new ShellItem(this, info);
        }

        protected virtual ShellItem CreateFileSystemFolder(DirectoryInfo info)
        {
            return new ShellFolder(this, info);
        }

        protected IEnumerable<FileSystemInfo> EnumerateFileSystemInfos(DirectoryInfo info)
        {
            return EnumerateFileSystemInfos(info, SHCONTF.SHCONTF_FOLDERS | SHCONTF.SHCONTF_NONFOLDERS, "*");
        }

        protected IEnumerable<FileSystemInfo> EnumerateFileSystemInfos(DirectoryInfo info, SHCONTF options)
        {
            return EnumerateFileSystemInfos(info, options, "*");
        }

        protected IEnumerable<FileSystemInfo> EnumerateFileSystemInfos(DirectoryInfo info, string searchPattern)
        {
            return EnumerateFileSystemInfos(info, SHCONTF.SHCONTF_FOLDERS | SHCONTF.SHCONTF_NONFOLDERS, searchPattern);
        }

        /// <summary>
        /// An iterator, so even the null check on info waits until enumeration starts. Both flags
        /// give one combined listing, one flag gives only that kind, and neither gives nothing.
        /// </summary>
        protected virtual IEnumerable<FileSystemInfo> EnumerateFileSystemInfos(DirectoryInfo info, SHCONTF options = SHCONTF.SHCONTF_FOLDERS | SHCONTF.SHCONTF_NONFOLDERS, string searchPattern = null)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));

            // A null pattern, or any value Nullify turns into null, falls back to "*".
            string pattern = searchPattern.Nullify() ?? "*";

            if (options.HasFlag(SHCONTF.SHCONTF_FOLDERS) && options.HasFlag(SHCONTF.SHCONTF_NONFOLDERS))
            {
                foreach (var fsInfo in info.EnumerateFileSystemInfos(searchPattern: pattern))
                    yield return fsInfo;
            }
            else
            {
                if (options.HasFlag(SHCONTF.SHCONTF_FOLDERS))
                {
                    foreach (var folderInfo in info.EnumerateDirectories(searchPattern: pattern))
                        yield return folderInfo;
                }
                if (options.HasFlag(SHCONTF.SHCONTF_NONFOLDERS))
                {
                    foreach (var fileInfo in info.EnumerateFiles(searchPattern: pattern))
                        yield return fileInfo;
                }
            }
            yield break;
        }

        /// <summary>
        /// Lists both kinds from disk and filters them afterwards by options. A missing directory,
        /// or a folder without a path, yields nothing.
        /// </summary>
        protected virtual IEnumerable<ShellItem> EnumFileSystemItems(SHCONTF options)
        {
            string fileSystemPath = FileSystemPath;
            if (fileSystemPath != null)
            {
                var info = new DirectoryInfo(fileSystemPath);
                if (!info.Exists)
                    yield break;

                foreach (FileSystemInfo fsInfo in EnumerateFileSystemInfos(info))
                {
                    ShellItem item = null;
                    if (fsInfo is DirectoryInfo folderInfo)
                    {
                        // The flag must be set, not merely overlap. Items of the excluded kind are
                        // skipped rather than returned as null.
                        if ((options & SHCONTF.SHCONTF_FOLDERS) == SHCONTF.SHCONTF_FOLDERS)
                            item = CreateFileSystemFolder(folderInfo);
                    }
                    else
                    {
                        if ((options & SHCONTF.SHCONTF_NONFOLDERS) == SHCONTF.SHCONTF_NONFOLDERS)
                            item = CreateFileSystemItem((FileInfo)fsInfo);
                    }

                    if (item != null)
                        yield return item;
                }
            }
            yield break;
        }

        /// <summary>
        /// Only disk-backed folders produce items by default. Other folders yield an empty sequence
        /// unless this is overridden.
        /// </summary>
        public virtual IEnumerable<ShellItem> EnumItems(SHCONTF options)
        {
            if (FileSystemPath != null)
            {
                foreach (ShellItem i in EnumFileSystemItems(options))
                    yield return i;
            }
            yield break;
        }

        /// <summary>
        /// Resolves the canonical name through PropertySystem, then delegates to the PropertyKey
        /// overload. All overloads end in AddColumn(ShellFolderColumn).
        /// </summary>
        protected ShellFolderColumn AddColumn(string canonicalName, SHCOLSTATE state = SHCOLSTATE.SHCOLSTATE_DEFAULT)
        {
            if (canonicalName == null)
                throw new ArgumentNullException(nameof(canonicalName));

            PropertyDescription description = PropertySystem.GetPropertyDescription(canonicalName, true);

            return AddColumn(description.PropertyKey, state);
        }

        protected ShellFolderColumn AddColumn(PropertyDescription property, SHCOLSTATE state = SHCOLSTATE.SHCOLSTATE_DEFAULT)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));

            return AddColumn(property.PropertyKey, state);
        }

        /// <summary>
        /// ORs the requested state onto whatever state the new column already has.
        /// </summary>
        protected ShellFolderColumn AddColumn(PropertyKey key, SHCOLSTATE state = SHCOLSTATE.SHCOLSTATE_DEFAULT)
        {
            var column = new ShellFolderColumn(key);
            column.State |= state;
            AddColumn(column);
            return column;
        }

        /// <summary>
        /// Replacing by key means re-adding an existing column moves it to the end of the list.
        /// </summary>
        protected virtual void AddColumn(ShellFolderColumn column)
        {
            if (column == null)
                throw new ArgumentNullException(nameof(column));

            RemoveColumn(column);
            _columns.Add(column);
        }

        protected bool RemoveColumn(string canonicalName)
        {
            if (canonicalName == null)
                throw new ArgumentNullException(nameof(canonicalName));

            // Resolves the name the same way AddColumn does, then removes by key.
            return RemoveColumn(PropertySystem.GetPropertyDescription(canonicalName, true).PropertyKey);
        }

        protected bool RemoveColumn(PropertyKey key)
        {
            // Finding nothing returns false without changing the list.
            ShellFolderColumn column = _columns.FirstOrDefault(c => key == c.PropertyKey);
            if (column == null)
                return false;

            return RemoveColumn(column);
        }

        protected virtual bool RemoveColumn(ShellFolderColumn column)
        {
            if (column == null)
                throw new ArgumentNullException(nameof(column));

            // Matching by key takes priority. List.Remove is tried only when no column has the
            // same key.
            int index = _columns.FindIndex(c => c.PropertyKey == column.PropertyKey);
            if (index >= 0)
            {
                _columns.RemoveAt(index);
                return true;
            }
            return _columns.Remove(column);
        }

        /// <summary>
        /// Clears every column, including the defaults added in Initialize.
        /// </summary>
        protected virtual void RemoveAllColumns()
        {
            _columns.Clear();
        }

        /// <summary>
        /// Each On* raiser passes the original sender through instead of this folder. With no
        /// subscribers, the call does nothing.
        /// </summary>
        protected internal virtual void OnMergingContextMenu(object sender, MergingContextMenuEventArgs e)
        {
            this.MergingContextMenu?.Invoke(sender, e);
        }

        protected internal virtual void OnFileDialogEvent(object sender, FileDialogEventArgs e)
        {
            FileDialogEvent?.Invoke(sender, e);
        }

        protected internal virtual void OnManageColumnsEvent(object sender, ManageColumnsEventArgs e)
        {
            ManageColumns?.Invoke(sender, e);
        }

        protected internal virtual void OnGetDynamicColumnDetailsEvent(object sender, GetDynamicColumnDetailsEventArgs e)
        {
            GetDynamicColumnDetails?.Invoke(sender, e);
        }

        protected internal virtual void OnSelectAndEditItemEvent(object sender, SelectAndEditItemEventArgs e)
        {
            SelectAndEditItem?.Invoke(sender, e);
        }

        protected internal virtual void OnGetDataObjectEvent(object sender, GetDataObjectEventArgs e)
        {
            GetDataObject?.Invoke(sender, e);
        }

        protected internal virtual void OnGetOnDemandDataObjectEvent(object sender, GetOnDemandDataObjectEventArgs e)
        {
            GetOnDemandDataObject?.Invoke(sender, e);
        }

        protected internal virtual void OnGetDragDropParametersEvent(object sender, GetDragDropParametersEventArgs e)
        {
            GetDragDropParameters?.Invoke(sender, e);
        }

        protected internal virtual void OnGetNameMaxLengthEvent(object sender, GetNameMaxLengthEventArgs e)
        {
            GetNameMaxLength?.Invoke(sender, e);
        }

        protected internal virtual void OnGetFileDialogPropertiesEvent(object sender, GetFileDialogPropertiesEventArgs e)
        {
            GetFileDialogProperties?.Invoke(sender, e);
        }

        /// <summary>
        /// Raises the parameterless Refresh event with the caller's sender and arguments.
        /// </summary>
        protected internal virtual void OnRefresh(object sender, EventArgs e)
        {
            Refresh?.Invoke(sender, e);
        }

        protected internal virtual void OnCommandQueryStatus(object sender, CommandQueryStatusEventArgs e)
        {
            CommandQueryStatus?.Invoke(sender, e);
        }

        /// <summary>
        /// Handlers read and update the command through e.
        /// </summary>
        protected internal virtual void OnCommandExec(object sender, CommandExecEventArgs e)
        {
            CommandExec?.Invoke(sender, e);
        }

        protected internal virtual void OnGetNameValidCharactersEvent(object sender, GetNameValidCharactersEventArgs e)
        {
            GetNameValidCharacters?.Invoke(sender, e);
        }
        
        protected internal virtual void OnGetFolderSettingsEvent(object sender, GetFolderSettingsEventArgs e)
        {
            GetFolderSettings?.Invoke(sender, e);
        }

        /// <summary>
        /// Hook left empty so subclasses can react to shell operations.
        /// </summary>
        protected internal virtual void OnOperate(ShellOperationEventArgs e)
        {

        }

        /// <summary>
        /// Returning null means the folder shows no information bar.
        /// </summary>
        protected internal virtual InformationBar GetInformationBar ()
        {
            return null;
        }

        /// <summary>
        /// Subclasses fill the information bar's menu here.
        /// </summary>
        protected internal virtual void CreateInformationBarMenu (InformationBar bar, ShellMenu menu)
        {

        }

        /// <summary>
        /// Called with the id chosen from the bar menu.
        /// </summary>
        protected internal virtual void HandleInformationBarMenu (InformationBar bar, IntPtr hwndOwner, int id)
        {

        }
    }
}
