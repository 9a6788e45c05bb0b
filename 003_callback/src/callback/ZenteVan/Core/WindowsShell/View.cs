using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using ShellN;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsPropertySystem;
using IShellView = ShellN.IShellView;
using IShellFolder = ShellN.IShellFolder;
using IFolderView = ShellN.IFolderView;
using IColumnManager = ShellN.IColumnManager;
using IPersistFolder2 = ShellN.IPersistFolder2;
using IServiceProvider = ShellN.IServiceProvider;
using INameSpaceTreeControl = ShellN.INameSpaceTreeControl;
using IContextMenuSite = ShellN.IContextMenuSite;
using ShellUtils = callback.ZenteVan.Core.Utilities.ShellUtilities;
using IFolderType = ShellN.IFolderType;
using IVisualProperties = ShellN.IVisualProperties;

namespace callback.ZenteVan.Core.WindowsShell
{
    /// <summary>
    /// A shell view.
    /// </summary>
    public class View
    {
        internal IShellView _view;
        internal IShellView2 _view2;

        internal static readonly Guid CLSID_ShellWindows = new Guid("9ba05972-f6a8-11cf-a442-00a0c90a8f39");

        /// <summary>
        /// Gets a View object from a native shell object.
        /// </summary>
        /// <param name="obj">The native shell object.</param>
        /// <returns>The View object.</returns>
        public static View FromNativeObject(object obj)
        {
            // An existing View is returned as is; a raw IShellView is wrapped; otherwise the
            // object is tried as a browser and then as a folder view, and null means none of these
            // matched.
            if (obj is View view) return view;
            if (obj is IShellView shellView) return new View(shellView);
            var browser = Browser.FromNativeObject(obj);
            if (browser != null) return browser.View;
            var folderView = FolderView.FromNativeObject(obj);
            if (folderView != null) return folderView.View;
            return null;
        }

        /// <summary>
        /// Opens a dialog window and navigates to the ID list.
        /// </summary>
        /// <param name="idList">The ID list object to open.</param>
        /// <param name="options">The shell folder open options.</param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>An HRESULT value which indicates success or failure.</returns>
        public static int Open(IWithIdList idList, OFASI options = OFASI.OFASI_NONE, bool throwOnError = true)
        {
            if (idList is null) throw new ArgumentNullException(nameof(idList));
            return OpenAndSelect(new IWithIdList[] { idList }, options, throwOnError);
        }

        /// <summary>
        /// Opens a dialog window and navigates to the ID list.
        /// </summary>
        /// <param name="pidl">An ID list pointer.</param>
        /// <param name="options">The shell folder open options.</param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>An HRESULT value which indicates success or failure.</returns>
        public static int Open(IntPtr pidl, OFASI options = OFASI.OFASI_NONE, bool throwOnError = true)
        {
            if (pidl == IntPtr.Zero) throw new ArgumentException(null, nameof(pidl));
            return OpenAndSelect(new IntPtr[] { pidl }, options, throwOnError);
        }

        /// <summary>
        /// Opens a dialog window and navigates to ID list.
        /// </summary>
        /// <param name="children">A collection of ID list pointers. The first item must be the parent item.</param>
        /// <param name="options">The shell folder open options.</param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>An HRESULT value which indicates success or failure.</returns>
        public static int OpenAndSelect(IEnumerable<IntPtr> children, OFASI options = OFASI.OFASI_NONE, bool throwOnError = true)
        {
            if (children is null) throw new ArgumentNullException(nameof(children));
            return OpenAndSelect(children.Select(p => ShellItemIdList.FromPointer(p)), options, throwOnError);
        }

        /// <summary>
        /// Opens a dialog window and navigates to the ID list.
        /// </summary>
        /// <param name="children">A collection of ID list objects.</param>
        /// <param name="options">The shell folder open options.</param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>An HRESULT value which indicates success or failure.</returns>
        public static int OpenAndSelect(IEnumerable<IWithIdList> children, OFASI options = OFASI.OFASI_NONE, bool throwOnError = true)
        {
            if (children is null) throw new ArgumentNullException(nameof(children));
            var idLists = children.ToArray();
            // With OFASI_OPENFOLDER and a single item, that item itself is opened as the folder
            // and also passed as the one child, so no common parent is needed.
            if (options.HasFlag(OFASI.OFASI_OPENFOLDER) && idLists.Length == 1) return idLists[0].WithPointer(p => OpenAndSelect(p, new IntPtr[] { p }, options, throwOnError));
            // For several items, or without OFASI_OPENFOLDER, all items must share a parent; if
            // they have none in common the input is rejected.
            var parent = idLists.GetCommonParent();
            if (parent == null) throw new ArgumentException(null, nameof(children));
            // Both the parent pointer and the child pointers are only valid inside these
            // callbacks, so the native call has to run within them.
            return parent.WithPointer(p => children.WithPointers(ps => OpenAndSelect(p, ps, options, throwOnError)));
        }

        private static int OpenAndSelect(IntPtr pidl, IEnumerable<IntPtr> children, OFASI options, bool throwOnError)
        {
            // The flag is cleared here because the callers have already dealt with it by choosing
            // which pidl to pass as the folder.
            options &= ~OFASI.OFASI_OPENFOLDER;
            var children2 = children?.ToArray();
            // An empty or null child list opens the folder with no selection, passing a zero count
            // and a null array.
            if (children2 == null || children2.Length == 0)
                return ShellN.Extensions.SHOpenFolderAndSelectItems(pidl, 0, null, options).ThrowOnError(throwOnError);
            else
                return ShellN.Extensions.SHOpenFolderAndSelectItems(pidl, children2.Length, children2, options).ThrowOnError(throwOnError);
        }

        internal View(IShellView view, IShellBrowser browser = null)
        {
            // The process is loaded lazily, so nothing is resolved until Process is first read.
            _process = new Lazy<Process>(() => ShellContext.LoadProcess(ProcessId));
            // If no browser is given, it is looked up from the view; when none is found, Browser
            // and NamespaceTreeControl stay null.
            browser = browser ?? Browser.FromView(view);
            if (browser != null) Browser = new Browser(browser);
            var serviceProvider = browser as IServiceProvider;
            if (serviceProvider != null)
            {
                // The tree control is asked for as a service of the browser; if the lookup fails,
                // objNtc is not an INameSpaceTreeControl and the property stays null.
                serviceProvider.QueryService(typeof(INameSpaceTreeControl).GUID, typeof(INameSpaceTreeControl).GUID, out var objNtc);
                var ntc = objNtc as INameSpaceTreeControl;
                if (ntc != null) NamespaceTreeControl = new NamespaceTreeControl(ntc);
            }
            _view = view;
            // IShellView2 is optional; when it is missing, SelectItem falls back to plain
            // selection and ignores any position.
            _view2 = view as IShellView2;
            // All columns are enumerated once, on first access, and then cached; VisibleColumns is
            // read fresh on every call instead.
            _columns = new Lazy<List<ShellColumn>>(() => GetColumns(CM_ENUM_FLAGS.CM_ENUM_ALL, false));
        }

        /// <summary>
        /// Gets the native shell object as an object.
        /// </summary>
        [Browsable(false)]
        public object NativeObject => _view;

        /// <summary>
        /// Gets the namespace tree control. This property only applies to Explorer windows.
        /// </summary>
        [ShellBrowsable("ObjectEditor")]
        public NamespaceTreeControl NamespaceTreeControl { get; }

        /// <summary>
        /// Gets a Browser object which provides methods for browser navigation.
        /// </summary>
        [ShellBrowsable("ObjectEditor")]
        public Browser Browser { get; }

        private int _processId;
        private Lazy<Process> _process;

        /// <summary>
        /// Gets the view window process ID.
        /// </summary>
        public int ProcessId
        {
            // A process ID set through DialogWindows takes precedence; zero means it is taken from
            // the owner of the view window each time.
            get => _processId != 0 ? _processId : WindowsUtilities.GetWindowProcessId(Hwnd);
            internal set
            {
                // Setting the same value again keeps the already loaded Process.
                if (_processId == value) return;
                _processId = value; 
                // A new ID resets the lazy Process so it matches the new owner.
                _process = new Lazy<Process>(() => ShellContext.LoadProcess(ProcessId));
            }
        }

        /// <summary>
        /// The process which owns the window.
        /// </summary>
        public Process Process => _process.Value;

        /// <summary>
        /// Gets current shell folder.
        /// </summary>
        [ShellBrowsable("ObjectEditor")]
        public Folder Folder
        {
            get
            {
                if (!(_view is IFolderView folderView)) return null;
                folderView.GetFolder(typeof(IShellFolder).GUID, out var objFolder);
                if (!(objFolder is IShellFolder shellFolder)) return null;
                if (!(shellFolder is IPersistFolder2 persistFolder)) return null;
                // A failed HRESULT or a null pidl both give null instead of an exception.
                if (persistFolder.GetCurFolder(out var pidl).IsError || pidl == IntPtr.Zero) return null;
                try
                {
                    // The pidl belongs to this getter and is freed in the finally block; the
                    // result is null when the item is not a Folder.
                    return Item.FromIDList(pidl) as Folder;
                }
                finally
                {
                    Marshal.FreeCoTaskMem(pidl);
                }
            }
        }

        /// <summary>
        /// Gets current shell folder as a CoreShellFolder object.
        /// </summary>
        [ShellBrowsable("ObjectEditor")]
        public CoreShellFolder CoreShellFolder
        {
            get
            {
                if (!(_view is IFolderView folderView)) return null;
                folderView.GetFolder(typeof(IShellFolder).GUID, out var objFolder);
                if (!(objFolder is IShellFolder shellFolder)) return null;
                return new CoreShellFolder(shellFolder);
            }
        }

        /// <summary>
        /// Gets the folder view.
        /// </summary>
        [ShellBrowsable("ObjectEditor")]
        public FolderView FolderView
        {
            get
            {
                if (!(_view is IFolderView folderView)) return null;
                return new FolderView(_view, folderView);
            }
        }


        /// <summary>
        /// Gets the folder view mode.
        /// </summary>
        public FOLDERVIEWMODE FolderViewMode
        {
            get
            {
                // The return value of GetCurrentInfo is not checked, so on failure the settings
                // are whatever the out struct holds.
                _view.GetCurrentInfo(out var settings);
                return settings.ViewMode;
            }
        }

        /// <summary>
        /// Gets the folder flags.
        /// </summary>
        public FOLDERFLAGS FolderFlags
        {
            get
            {
                _view.GetCurrentInfo(out var settings);
                return settings.fFlags;
            }
        }

        /// <summary>
        /// Gets the folder type.
        /// </summary>
        public Guid? FolderType
        {
            get
            {
                if (!(_view is IFolderType fv)) return null;
                if (fv.GetFolderType(out var type).IsError) return null;
                return type;
            }
        }

        /// <summary>
        /// Gets the visual properties object.
        /// </summary>
        [Browsable(false)]
        public VisualProperties VisualProperties
        {
            get
            {
                if (!(_view is IVisualProperties vp)) return null;
                return new VisualProperties(vp);
            }
        }

        /// <summary>
        /// Gets the view window handle.
        /// </summary>
        public IntPtr Hwnd
        {
            get
            {
                _view.GetWindow(out var hWnd);
                return hWnd;
            }
        }

        private readonly Lazy<List<ShellColumn>> _columns;

        /// <summary>
        /// Gets a list of all columns in the current view.
        /// </summary>
        public IReadOnlyList<ShellColumn> Columns => _columns.Value;

        /// <summary>
        /// Gets a list of visible columns in the current view.
        /// </summary>
        public IReadOnlyList<ShellColumn> VisibleColumns => GetColumns(CM_ENUM_FLAGS.CM_ENUM_VISIBLE, false);

        /// <summary>
        /// Gets the handle of the first parent Explorer window of a window.
        /// </summary>
        /// <param name="windowHandle">The window handle.</param>
        /// <returns>The Explorer window handle, or zero if none was found.</returns>
        public static IntPtr GetOwnerViewHandle(IntPtr windowHandle) => 
            windowHandle.EnumerateParentWindows().FirstOrDefault(w => w.GetWindowClass() == "CabinetWClass");

        /// <summary>
        /// Gets the views published in the running object table.
        /// </summary>
        public static IEnumerable<View> DialogWindows
        {
            get
            {
                // Items are produced lazily; entries that are not views, or that cannot be
                // wrapped, are skipped.
                foreach (var obj in RunningObjectTable.EnumerateZenteVanPublicObjects())
                {
                    var view = obj.GetObject<IShellView>();
                    if (view == null) continue;
                    var v = FromNativeObject(view);
                    if (v == null) continue;
                    // The process ID comes from the table entry rather than from the window
                    // lookup.
                    v.ProcessId = obj.ProcessId;
                    yield return v;
                }
            }
        }

        List<ShellColumn> GetColumns(CM_ENUM_FLAGS flags, bool throwOnError)
        {
            var columns = new List<ShellColumn>();
            // Without IColumnManager the result is an empty list unless throwOnError is set.
            if (!(_view is IColumnManager cm))
            {
                if (throwOnError) throw new NotSupportedException();
                return columns;
            }
            cm.GetColumnCount(flags, out var count).ThrowOnError(throwOnError);
            // A zero count skips allocation, so an empty list is returned.
            if (count > 0)
            {
                var pks = new PropertyKey[count];
                cm.GetColumns(flags, pks, pks.Length).ThrowOnError(throwOnError);
                for (var i = 0; i < pks.Length; i++)
                {
                    // cbSize must hold the struct size, and dwMask chooses which fields
                    // GetColumnInfo fills.
                    var ci = new CM_COLUMNINFO
                    {
                        cbSize = Marshal.SizeOf<CM_COLUMNINFO>(),
                        dwMask = CM_MASK.CM_MASK_WIDTH | CM_MASK.CM_MASK_DEFAULTWIDTH | CM_MASK.CM_MASK_IDEALWIDTH | CM_MASK.CM_MASK_NAME | CM_MASK.CM_MASK_STATE
                    };
                    cm.GetColumnInfo(ref pks[i], ref ci).ThrowOnError(throwOnError);
                    var column = new ShellColumn(pks[i]);
                    column.DefaultWidth = ci.uDefaultWidth;
                    column.IdealWidth = ci.uIdealWidth;
                    column.Name = ci.wszName;
                    column.State = ci.dwState;
                    column.Width = ci.uWidth;
                    // Cleared last, because the assignments above it may mark the column as
                    // changed.
                    column.HasChanged = false;
                    columns.Add(column);
                }
            }
            return columns;
        }

        /// <summary>
        /// Shows a context menu.
        /// </summary>
        /// <param name="contextMenu">The shell context menu object.</param>
        /// <param name="flags">Context menu flags.</param>
        /// <param name="position">The location of the context menu.</param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>An HRESULT value which indicates success or failure.</returns>
        public int DoContextMenuPopup(object contextMenu, CMF flags = CMF.CMF_NORMAL, POINT? position = null, bool throwOnError = true)
        {
            if (contextMenu == null) throw new ArgumentNullException("contextMenu");
            var cms = _view as IContextMenuSite;
            // 0x80004002 is E_NOINTERFACE; it is returned even when throwOnError is true.
            if (cms == null) return unchecked((int)0x80004002);
            // A missing position is passed as the point (0,0).
            return cms.DoContextMenuPopup(contextMenu, flags, position ?? new POINT()).ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Sets the accessible name of the view.
        /// </summary>
        /// <param name="name">The accessible name.</param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>An HRESULT value which indicates success or failure.</returns>
        public int SetAccessibleName(string name, bool throwOnError = true) => ShellUtils.SetAccessibleName(_view, name, throwOnError);

        /// <summary>
        /// Refreshes the current view.
        /// </summary>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>An HRESULT value which indicates success or failure.</returns>
        public int Refresh(bool throwOnError = true)
        {
            return _view.Refresh().ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Deselects all items.
        /// </summary>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>An HRESULT value which indicates success or failure.</returns>
        public int DeselectAllItems(bool throwOnError = true)
        {
            // A zero pidl together with SVSI_DESELECTOTHERS clears the selection without selecting
            // anything.
            return SelectItem(IntPtr.Zero, SVSIF.SVSI_DESELECTOTHERS, throwOnError: throwOnError);
        }

        /// <summary>
        /// Selects an item.
        /// </summary>
        /// <param name="item">The item to select.</param>
        /// <param name="flags">Selection flags.</param>
        /// <param name="newPosition">
        /// A POINT structure that defines the new position of the item if SVSI_POSITIONITEM is 
        /// included in the flags parameter; otherwise, NULL. In the latter case, pt is ignored.
        /// </param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>An HRESULT value which indicates success or failure.</returns>
        public int SelectItem(Item item, SVSIF flags = SVSIF.SVSI_SELECT, POINT? newPosition = null, bool throwOnError = true)
        {
            if (item == null)
                return SelectItem(IntPtr.Zero, flags, newPosition, throwOnError);
            // Only the last ID of the item is passed, so it must be a direct child of the folder
            // in the view.
            var idList = new ShellItemIdList(new[] { item.IdList.Last });
            return SelectItem(idList, flags, newPosition, throwOnError);
        }

        /// <summary>
        /// Selects an item.
        /// </summary>
        /// <param name="idList">The ID list of the item to select.</param>
        /// <param name="flags">Selection flags.</param>
        /// <param name="newPosition">
        /// A POINT structure that defines the new position of the item if SVSI_POSITIONITEM is 
        /// included in the flags parameter; otherwise, NULL. In the latter case, pt is ignored.
        /// </param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>An HRESULT value which indicates success or failure.</returns>
        public int SelectItem(ShellItemIdList idList, SVSIF flags = SVSIF.SVSI_SELECT, POINT? newPosition = null, bool throwOnError = true)
        {
            if (idList is null)
                return SelectItem(IntPtr.Zero, flags, newPosition, throwOnError);
            // The copied pidl is freed when the using block ends, after the native call returns.
            using (var mem = new ComMemory(idList.CopyToPointer()))
                return SelectItem(mem.Pointer, flags, newPosition, throwOnError);
        }

        /// <summary>
        /// Selects an item.
        /// </summary>
        /// <param name="pidl">The ID list pointer of the item to select.</param>
        /// <param name="flags">Selection flags.</param>
        /// <param name="newPosition">
        /// A POINT structure that defines the new position of the item if SVSI_POSITIONITEM is 
        /// included in the flags parameter; otherwise, NULL. In the latter case, pt is ignored.
        /// </param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>An HRESULT value which indicates success or failure.</returns>
        /// <remarks>
        /// Open the folder, and select one or more of its subfolders. The selection and positioning flag
        /// combinations can be used only with this method.
        /// MoveSelection and other mouse actions on list objects are influenced by SVSI_KEYBOARDSEL.
        /// This flag indicates whether new items in a view are considered selected.
        /// </remarks>
        public int SelectItem(IntPtr pidl, SVSIF flags = SVSIF.SVSI_SELECT, POINT? newPosition = null, bool throwOnError = true)
        {
            // A position is only used when IShellView2 exists; otherwise it is silently dropped.
            if (newPosition.HasValue && _view2 != null)
            {
                // The point is marshalled to native memory, which lives only until the call
                // returns.
                using (var mem = new ComMemory(newPosition.Value))
                {
                    var hresult = _view2.SelectAndPositionItem(pidl, flags, mem.Pointer);
                    return hresult.ThrowOnError(throwOnError);
                }
            }
            else
            {
                var hresult = _view.SelectItem(pidl, flags);
                return hresult.ThrowOnError(throwOnError);
            }
        }

        /// <summary>
        /// Sets the visible columns of the current view.
        /// </summary>
        /// <param name="columns">The columns to show.</param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>An HRESULT value which indicates success or failure.</returns>
        public int SetVisibleColumns(IEnumerable<ShellColumn> columns, bool throwOnError = true)
        {
            // A null list does nothing and returns success; an empty list is passed on as is.
            if (columns == null) return 0;
            var cm = _view as IColumnManager;
            if (cm == null)
            {
                if (throwOnError) throw new NotSupportedException();
                // 0x80070032 is the HRESULT form of ERROR_NOT_SUPPORTED.
                return unchecked((int)0x80070032);
            }
            var arr = columns.ToArray();
            var pks = arr.Select(c => c.PropertyKey).ToArray();
            // SetColumns fixes which columns are shown and in what order; their sizes, state and
            // names are then set one at a time.
            var hresult = cm.SetColumns(pks, pks.Length);
            if (hresult.IsError) return hresult.ThrowOnError(throwOnError);
            var res = 0;
            for (var i = 0; i < pks.Length; i++)
            {
                var hr = SetColumn(cm, arr[i]).ThrowOnError(throwOnError);
                // The first non-zero result is kept, while every later column is still applied.
                if (hr != 0 && res == 0) res = hr;
            }
            return res;
        }

        HRESULT SetColumn(IColumnManager cm, ShellColumn column)
        {
            var ci = new CM_COLUMNINFO
            {
                cbSize = Marshal.SizeOf<CM_COLUMNINFO>(),
                dwMask = CM_MASK.CM_MASK_WIDTH | CM_MASK.CM_MASK_DEFAULTWIDTH | CM_MASK.CM_MASK_IDEALWIDTH | CM_MASK.CM_MASK_STATE
            };
            // The name is only sent when it is set, so a null name leaves the current header text
            // alone.
            if (column.Name != null) ci.dwMask |= CM_MASK.CM_MASK_NAME;
            ci.dwState = column.State;
            ci.uDefaultWidth = column.DefaultWidth;
            ci.uIdealWidth = column.IdealWidth;
            ci.uWidth = column.Width;
            ci.wszName = column.Name;
            var pk = column.PropertyKey;
            return cm.SetColumnInfo(ref pk, ref ci);
        }

        /// <summary>
        /// Shows a column or updates it if it is already visible.
        /// </summary>
        /// <param name="column">The column to show.</param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>An HRESULT value which indicates success or failure.</returns>
        public int SetVisibleColumn(ShellColumn column, bool throwOnError = true)
        {
            if (column == null) throw new ArgumentNullException(nameof(column));
            var columns = GetColumns(CM_ENUM_FLAGS.CM_ENUM_VISIBLE, throwOnError);
            // A column that is not yet visible is added at the end and the whole set is written
            // again; a column that is already visible is only updated.
            if (!columns.Any(c => c.PropertyKey == column.PropertyKey))
            {
                columns.Add(column);
                return SetVisibleColumns(columns, throwOnError: throwOnError);
            }
            var cm = _view as IColumnManager;
            if (cm == null)
            {
                if (throwOnError) throw new NotSupportedException();
                return unchecked((int)0x80070032);
            }
            return SetColumn(cm, column).ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Removes a column from the visible columns.
        /// </summary>
        /// <param name="key">The property key of the column.</param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>True if the column was removed.</returns>
        public bool RemoveVisibleColumn(PropertyKey key, bool throwOnError = true)
        {
            var columns = GetColumns(CM_ENUM_FLAGS.CM_ENUM_VISIBLE, throwOnError);
            var c = columns.FirstOrDefault(c2 => c2.PropertyKey == key);
            if (c == null) return false;
            // Removal is by reference, so it works on the very instance found above.
            if (!columns.Remove(c)) return false;
            // Any non-negative HRESULT, S_FALSE included, counts as success.
            return SetVisibleColumns(columns, throwOnError) >= 0;
        }

        /// <summary>
        /// Destroys the view window.
        /// </summary>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>An HRESULT value which indicates success or failure.</returns>
        public int DestroyViewWindow(bool throwOnError = true)
        {
            return _view.DestroyViewWindow().ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Saves the view state.
        /// </summary>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>An HRESULT value which indicates success or failure.</returns>
        public int SaveViewState(bool throwOnError = true)
        {
            return _view.SaveViewState().ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Activates or deactivates the current shell view.
        /// </summary>
        /// <param name="state">The activation state.</param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>An HRESULT value which indicates success or failure.</returns>
        public int UIActivate(SVUIA_STATUS state, bool throwOnError = true)
        {
            return _view.UIActivate(state).ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Processes message data from translate accelerator function.
        /// </summary>
        /// <param name="hwnd">The window handle.</param>
        /// <param name="message">The message.</param>
        /// <param name="wParam">The message wParam.</param>
        /// <param name="lParam">The message lParam.</param>
        /// <param name="time">The message time.</param>
        /// <param name="pt">The cursor position.</param>
        /// <param name="throwOnError">True to throw an exception if an error occurs.</param>
        /// <returns>An HRESULT value which indicates success or failure.</returns>
        public int TranslateAccelerator(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam, int time = 0, POINT? pt = null, bool throwOnError = true)
        {
            var msg = new MSG
            {
                message = message,
                hwnd = hwnd,
                wParam = wParam,
                lParam = lParam,
                time = time,
                pt_x = pt.GetValueOrDefault().x,
                pt_y = pt.GetValueOrDefault().y,
            };
            return _view.TranslateAcceleratorW(ref msg).ThrowOnError(throwOnError);
        }
    }

    /// <summary>
    /// Provides data for shell window registration events.
    /// </summary>
    public sealed class ViewEventArgs : DispatchEventArgs
    {
        internal ViewEventArgs(int dispId, int cookie) : base(dispId, Array.Empty<object>())
        {
            Cookie = cookie;
        }

        /// <summary>
        /// Gets the window registration cookie.
        /// </summary>
        public int Cookie { get; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A <see cref="T:System.String"></see> that represents the current object.</returns>
        public override string ToString() => DispId + " " + Cookie;
    }

    /// <summary>
    /// Specifies event handling for DShellWindowsEvents interface.
    /// </summary>
    public class ViewEvents : DispatchEvents
    {
        private static Guid DIID_DShellWindowsEvents = new Guid("fe4106e0-399a-11d0-a48c-00a0c90a8f39");

        const int DISPID_WINDOWREGISTERED = 200;
        const int DISPID_WINDOWREVOKED = 201;

        /// <summary>
        /// Occurs when a shell window is registered.
        /// </summary>
        public event EventHandler<ViewEventArgs> WindowRegistered;

        /// <summary>
        /// Occurs when a shell window is revoked.
        /// </summary>
        public event EventHandler<ViewEventArgs> WindowRevoked;

        /// <summary>
        /// Initializes a new instance of the ViewEvents class.
        /// </summary>
        public ViewEvents() : base(DIID_DShellWindowsEvents, new ShellUtils.ShellWindows())
        {

        }

        /// <summary>
        /// Called when an event is raised.
        /// </summary>
        /// <param name="sender">The underlying object to which the event applies.</param>
        /// <param name="e">The event arguments.</param>
        protected override void OnEvent(object sender, DispatchEventArgs e)
        {
            base.OnEvent(sender, e);
            switch (e.DispId)
            {
                case DISPID_WINDOWREGISTERED:
                    // The first event argument is the cookie of the window; the cast assumes it is
                    // boxed as an int.
                    WindowRegistered?.Invoke(this, new ViewEventArgs(e.DispId, (int)e.Arguments[0]));
                    break;
                case DISPID_WINDOWREVOKED:
                    WindowRevoked?.Invoke(this, new ViewEventArgs(e.DispId, (int)e.Arguments[0]));
                    break;
            }
        }
    }
}
