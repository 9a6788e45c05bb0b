/*
 * Wraps a Windows Shell context menu handler (IContextMenu2) so callers can build it, read its
 * entries as a tree of MenuItem objects, and invoke its commands. The static factories get a
 * handler in one of four ways: binding an item's UI object, creating the shell New menu object,
 * creating a handler by CLSID, or calling SHCreateDefaultContextMenu. Each factory fills a
 * temporary native menu with QueryContextMenu, sends WM_INITMENUPOPUP to the handler, copies the
 * entries with ExtractMenu and then destroys the native menu. The CLSID and default-menu paths go
 * through DoMenu, which can also show the popup with TrackPopupMenu and invoke the chosen command,
 * with a private VirtualFolder as site and folder. CreateNewItem combines NewFromIDList and Invoke
 * to create a file or folder through a New verb, and finds its path by comparing directory
 * listings taken before and after.
 */
using callback.ZenteVan.Core.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using ShellN;
using static callback.ZenteVan.Core.Utilities.ShellUtilities;

namespace callback.ZenteVan.Core.WindowsShell
{
    /// <summary>
    /// Keeps the live handler for Invoke plus a copied snapshot of its entries; the native menu
    /// handle used to read them is destroyed before any factory returns, so Items never changes
    /// after construction.
    /// </summary>
    public sealed class Menu : IDisposable
    {
        /// <summary>
        /// Exposed untyped through NativeObject, and used by Invoke to run commands after
        /// extraction.
        /// </summary>
        internal IContextMenu2 _menu;

        private const int WM_INITMENUPOPUP = 0x0117;

        /// <summary>
        /// Used only by CreateDefaultContextMenu; the DEFCONTEXTMENU passed by reference must keep
        /// the native field order.
        /// </summary>
        [DllImport("shell32", CharSet = CharSet.Unicode)]
        private static extern HRESULT SHCreateDefaultContextMenu(ref DEFCONTEXTMENU pdcm, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        /// <summary>
        /// Returns a Menu unchanged, or wraps a bare IContextMenu2 in a new Menu whose item list
        /// stays empty because nothing is extracted; anything else, including null, yields null.
        /// </summary>
        public static Menu FromNativeObject(object obj)
        {
            if (obj is Menu) return (Menu)obj;
            if (obj is IContextMenu2) return new Menu((IContextMenu2)obj);
            return null;
        }

        private readonly List<MenuItem> _items = new List<MenuItem>();

        internal Menu(IContextMenu2 menu)
        {
            _menu = menu;
        }

        [Browsable(false)]
        public object NativeObject => _menu;

        public IReadOnlyList<MenuItem> Items => _items;

        /// <summary>
        /// Walks the tree depth first, yielding each top-level item and then everything its own
        /// AllItems yields, lazily. For example, A with children A1 and A2 followed by B gives A,
        /// A1, A2, B.
        /// </summary>
        public IEnumerable<MenuItem> AllItems
        {
            get
            {
                foreach (var item in Items)
                {
                    yield return item;
                    foreach (var child in item.AllItems) yield return child;
                }
            }
        }

        /// <summary>
        /// Finds the New-menu entry for a verb by turning the verb into a registry class name
        /// ("NewFolder" to "Folder", "NewLink" to ".lnk", anything else such as ".txt" kept as is),
        /// resolving that name to its registry description, and matching the description against
        /// DisplayText anywhere in the tree, ignoring case. Returns null when the verb is blank,
        /// when no registry key exists, or when no item matches.
        /// </summary>
        public MenuItem GetItemFromNewMenuVerb(string verb)
        {
            verb = verb.Nullify();
            if (verb == null) return null;

            string name;
            if (verb.EqualsIgnoreCase("NewFolder")) name = "Folder";
            else if (verb.EqualsIgnoreCase("NewLink")) name = ".lnk";
            else name = verb;

            name = GetFriendlyName(name);
            if (name == null) return null;

            return AllItems.FirstOrDefault(i => i.DisplayText.EqualsIgnoreCase(name));
        }

        /// <summary>
        /// Follows the chain of default values under HKEY_CLASSES_ROOT until a name has no key. For
        /// example, with ".abc" defaulting to "abcfile", "abcfile" defaulting to "ABC Document" and
        /// no "ABC Document" key, the innermost call returns null and each outer call returns "ABC
        /// Document". A default value that is blank, or equal to the key name, stops the chain and
        /// that value is returned as it is.
        /// </summary>
        private static string GetFriendlyName(string progid)
        {
            progid = progid.Nullify();
            if (progid == null) return null;

            string description;
            using (var key = Registry.ClassesRoot.OpenSubKey(progid, false))
            {
                // A missing key ends resolution with null, which makes GetItemFromNewMenuVerb
                // return null.
                if (key == null) return null;

                description = key.GetValue((string)null) as string;
                if (!string.IsNullOrWhiteSpace(description) && !description.EqualsIgnoreCase(progid))
                {
                    var friendly = GetFriendlyName(description);
                    if (friendly != null) return friendly;

                    return description;
                }
            }

            return description;
        }

        /// <summary>
        /// Runs a New-menu verb against TargetPath, or against a fresh temp folder when TargetPath
        /// is null, and returns the full path of the entry that was not there before, or null. The
        /// options object is changed: a temp TargetPath is written back into it, so the caller can
        /// see where the new item was created.
        /// </summary>
        public static string CreateNewItem(string verb, CreateNewItemOptions options = null, bool throwOnError = true)
        {
            if (verb == null) throw new ArgumentNullException(nameof(verb));
            options = options ?? new CreateNewItemOptions();

            var existingPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            string requiredExtension = null;
            // A verb such as ".txt" is itself the extension, and "NewLink" creates ".lnk" files. A
            // name in ExistingFileNames is recreated only when Path.GetExtension of it matches
            // this value under EqualsIgnoreCase.
            if (verb.StartsWith(".", StringComparison.Ordinal)) requiredExtension = verb;
            else if (verb.EqualsIgnoreCase("NewLink")) requiredExtension = ".lnk";

            var temp = false;
            if (options.TargetPath == null)
            {
                temp = true;
                // The "N" format gives 32 hex digits with no dashes, so each call gets its own
                // folder.
                options.TargetPath = Path.Combine(Path.GetTempPath(), "~sbcni" + Guid.NewGuid().ToString("N"));
                IOUtilities.FileCreateDirectory(Path.Combine(options.TargetPath, "dummy"), true);
                // Recreates the caller's existing names as empty files and folders in the temp
                // folder, so the handler sees them when it picks a name. Each one goes into
                // existingPaths, so the later scan neither reports it nor keeps it. Names that
                // PathIsValidFileName rejects are skipped.
                if (options.ExistingFileNames != null)
                {
                    foreach (var name in options.ExistingFileNames)
                    {
                        var trimmedName = name.Nullify();
                        if (IOUtilities.PathIsValidFileName(trimmedName) && Path.GetExtension(trimmedName).EqualsIgnoreCase(requiredExtension))
                        {
                            var path = Path.Combine(options.TargetPath, trimmedName);
                            File.WriteAllBytes(path, Array.Empty<byte>());
                            existingPaths.Add(path);
                        }
                    }
                }
                if (options.ExistingFolderNames != null)
                {
                    foreach (var name in options.ExistingFolderNames)
                    {
                        var trimmedName = name.Nullify();
                        if (IOUtilities.PathIsValidFileName(trimmedName))
                        {
                            var path = Path.Combine(options.TargetPath, trimmedName);
                            Directory.CreateDirectory(path);
                            existingPaths.Add(path);
                        }
                    }
                }
            }
            else
            {
                // With a real target, the current listing is the baseline, so whatever appears
                // after the verb runs is the new item.
                foreach (var wfd in Win32FindData.EnumerateFileSystemEntries(options.TargetPath, Win32FindDataEnumerateOptions.None, false))
                {
                    existingPaths.Add(wfd.FullName);
                }
            }

            try
            {
                // The New menu COM object must be created on an STA thread (NewFromIDList reports
                // a non-STA thread through ThrowNotSTA), so the work runs through
                // EnsureSTAThreadTask and this thread blocks on Result until it finishes.
                return TaskUtilities.EnsureSTAThreadTask(() =>
                {
                    var dest = Item.FromParsingName(options.TargetPath, null, throwOnError);
                    if (dest != null)
                    {
                        // DontIncludeTopMenuItem makes SubMenuFromIDList extract the handler's
                        // submenu rather than its single top entry; the verb is then invoked by
                        // string on that menu.
                        var menu = NewFromIDList(dest, BuildMenuOptions.DontIncludeTopMenuItem, CMF.CMF_NORMAL, null, null, throwOnError);
                        if (menu != null)
                        {
                            var invokeOptions = new MenuInvokeOptions();
                            invokeOptions.Verb = verb;
                            menu.Invoke(invokeOptions, throwOnError);
                        }
                    }

                    // Any entry missing from the baseline is the result; if several appear, the
                    // last one enumerated wins. In the temp case every baseline placeholder is
                    // deleted, which leaves only the new item in the temp folder.
                    string newPath = null;
                    foreach (var wfd in Win32FindData.EnumerateFileSystemEntries(options.TargetPath, Win32FindDataEnumerateOptions.None, false))
                    {
                        if (!existingPaths.Contains(wfd.FullName))
                        {
                            newPath = wfd.FullName;
                        }
                        else if (temp)
                        {
                            IOUtilities.FileDelete(wfd.FullName, true, throwOnError);
                        }
                    }
                    // When nothing new appeared, the temp folder is removed completely and the
                    // result is null.
                    if (newPath == null && temp) IOUtilities.DirectoryDelete(options.TargetPath, true, false);
                    return newPath;
                }).Result;
            }
            catch
            {
                // On any failure the temp folder is removed. The exception is then rethrown as it
                // came out of the task's Result, or swallowed with a null result.
                if (temp && options.TargetPath != null)
                {
                    IOUtilities.DirectoryDelete(options.TargetPath, true, false);
                }
                if (throwOnError) throw;
                return null;
            }
        }

        /// <summary>
        /// Fills a CMINVOKECOMMANDINFOEX from the options and passes it to the handler's
        /// InvokeCommand, returning the HRESULT through ThrowOnError. Each optional field is set,
        /// and its CMIC_MASK bit raised, only when the option holds a value, so the handler ignores
        /// fields left at zero.
        /// </summary>
        public int Invoke(MenuInvokeOptions options, bool throwOnError = true)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));

            var commandInfo = new CMINVOKECOMMANDINFOEX();
            commandInfo.cbSize = Marshal.SizeOf<CMINVOKECOMMANDINFOEX>();
            commandInfo.fMask = options.Mask;
            commandInfo.hwnd = options.Hwnd;

            var ownsVerb = false;
            // A blank verb with no VerbAsid leaves both verb fields at zero.
            if (string.IsNullOrWhiteSpace(options.Verb))
            {
                if (options.VerbAsid != null)
                {
                    // The numeric id goes into both verb fields as a pointer-sized integer rather
                    // than as a string address, in the same way DoMenu passes command offsets;
                    // nothing is allocated, so nothing is freed.
                    commandInfo.lpVerbW = (IntPtr)options.VerbAsid.Value;
                    commandInfo.lpVerb = commandInfo.lpVerbW;
                }
            }
            else
            {
                // A text verb is copied twice, as UTF-16 for the wide field and as ANSI for the
                // narrow field, each in CoTaskMem memory that the finally block frees.
                commandInfo.lpVerbW = Marshal.StringToCoTaskMemUni(options.Verb);
                commandInfo.lpVerb = Marshal.StringToCoTaskMemAnsi(options.Verb);
                // Records that the verb pointers are allocations, so the finally block frees them
                // but never frees an integer id placed in the same fields.
                ownsVerb = true;
                commandInfo.fMask |= CMIC_MASK.CMIC_MASK_UNICODE | CMIC_MASK.CMIC_MASK_UNICODE;
            }
            if (!string.IsNullOrWhiteSpace(options.Directory))
            {
                commandInfo.lpDirectoryW = Marshal.StringToCoTaskMemUni(options.Directory);
                commandInfo.fMask |= CMIC_MASK.CMIC_MASK_UNICODE;
            }
            if (!string.IsNullOrWhiteSpace(options.Parameters))
            {
                commandInfo.lpParametersW = Marshal.StringToCoTaskMemUni(options.Parameters);
                commandInfo.fMask |= CMIC_MASK.CMIC_MASK_UNICODE;
            }
            if (options.IconHandle != IntPtr.Zero)
            {
                commandInfo.hIcon = options.IconHandle;
                commandInfo.fMask |= CMIC_MASK.CMIC_MASK_ICON;
            }
            if (options.HotKey != 0)
            {
                commandInfo.dwHotKey = options.HotKey;
                commandInfo.fMask |= CMIC_MASK.CMIC_MASK_HOTKEY;
            }
            if (options.Point != null)
            {
                commandInfo.ptInvoke = options.Point.Value;
                commandInfo.fMask |= CMIC_MASK.CMIC_MASK_PTINVOKE;
            }
            commandInfo.nShow = options.Show;

            try
            {
                HRESULT hr = _menu.InvokeCommand(ref commandInfo);
                return hr.ThrowOnError(throwOnError);
            }
            finally
            {
                // Runs whether InvokeCommand returns or throws, freeing every string copied into
                // CoTaskMem above; the handler gets these buffers only for the duration of the
                // call.
                if (commandInfo.lpDirectoryW != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(commandInfo.lpDirectoryW);
                if (commandInfo.lpParametersW != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(commandInfo.lpParametersW);
                if (ownsVerb)
                {
                    if (commandInfo.lpVerb != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(commandInfo.lpVerb);
                    if (commandInfo.lpVerbW != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(commandInfo.lpVerbW);
                }
            }
        }

        /// <summary>
        /// Gets the item's context menu handler by binding BHID_SFUIObject for IContextMenu and
        /// requiring IContextMenu2. A failed cast throws when throwOnError is set and returns null
        /// otherwise. The menu is built inside ShellUtilities.WithSite with the given site object.
        /// </summary>
        public static Menu ContextFromItem(Item item, BuildMenuOptions options = BuildMenuOptions.None, IBindCtx context = null, CMF flags = CMF.CMF_NORMAL, object site = null, bool throwOnError = true)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            item._item.BindToHandler(context, BHID.BHID_SFUIObject, typeof(IContextMenu).GUID, out var value).ThrowOnError(throwOnError);
            if (value == null) return null;

            IContextMenu2 cm;

            if (throwOnError) cm = (IContextMenu2)value;
            else cm = value as IContextMenu2;

            if (cm == null) return null;

            return ShellUtilities.WithSite(cm, site, BuildContextMenu, throwOnError);

            Menu BuildContextMenu()
            {
                var menu = CreateMenu();
                try
                {
                    // Command ids start at 0 here, so each extracted Id is already the handler's
                    // command offset and needs no shifting, unlike in DoMenu.
                    cm.QueryContextMenu(menu, 0, 0, 32767, flags).ThrowOnError(throwOnError);
                    var throwOnInitError = throwOnError;
                    // A failed WM_INITMENUPOPUP throws only when throwOnError is set and the
                    // caller also asked for ThrowOnWM_INITMENUPOPUPFailures; otherwise its HRESULT
                    // is ignored.
                    if (throwOnInitError && !options.HasFlag(BuildMenuOptions.ThrowOnWM_INITMENUPOPUPFailures)) throwOnInitError = false;
                    cm.HandleMenuMsg(WM_INITMENUPOPUP, menu, IntPtr.Zero).ThrowOnError(throwOnInitError);

                    var m = new Menu(cm);
                    // Extraction always runs with throwOnError true, whatever the caller passed.
                    ExtractMenu(m, m._items, menu, options.HasFlag(BuildMenuOptions.IncludeBitmaps), cm, true);
                    return m;
                }
                finally
                {
                    // The native menu is destroyed on every path; the returned Menu holds only
                    // copied text, ids, states and verbs.
                    DestroyMenu(menu);
                }
            }
        }

        /// <summary>
        /// Resolves the ID list to an Item (throwing on failure) and builds its context menu with
        /// ContextFromItem.
        /// </summary>
        public static Menu ContextFromIDList(IWithIdList idList, BuildMenuOptions options = BuildMenuOptions.None, IBindCtx context = null, CMF flags = CMF.CMF_NORMAL, object site = null, bool throwOnError = true)
        {
            var item = Item.FromIDList(idList, true);
            if (item == null) return null;

            return ContextFromItem(item, options, context, flags, site, throwOnError);
        }

        /// <summary>
        /// Same as the IWithIdList overload, for a raw PIDL pointer that the caller keeps owning.
        /// </summary>
        public static Menu ContextFromIDList(IntPtr pidl, BuildMenuOptions options = BuildMenuOptions.None, IBindCtx context = null, CMF flags = CMF.CMF_NORMAL, object site = null, bool throwOnError = true)
        {
            var item = Item.FromIDList(pidl, true);
            if (item == null) return null;

            return ContextFromItem(item, options, context, flags, site, throwOnError);
        }

        /// <summary>
        /// Builds a menu from a shell extension that must be initialized with a folder PIDL and
        /// optional data object before QueryContextMenu. The handler's entries are read from the
        /// first submenu of the native menu, and WM_INITMENUPOPUP is sent for that submenu. With
        /// DontIncludeTopMenuItem the submenu's entries become the top-level items; otherwise the
        /// top menu is extracted, with its entry holding the submenu as children.
        /// </summary>
        private static Menu SubMenuFromIDList(IShellExtInit init, IntPtr pidl, BuildMenuOptions options, CMF flags, IDataObject dataObject, object site, bool avoidNewMenuHang, bool throwOnError)
        {
            IContextMenu2 cm;
            if (throwOnError) cm = (IContextMenu2)init;
            else cm = init as IContextMenu2;
            if (cm == null) return null;
            init.Initialize(pidl, dataObject, IntPtr.Zero).ThrowOnError(throwOnError);
            return ShellUtilities.WithSite(cm, site, BuildSubMenu, throwOnError);

            Menu BuildSubMenu()
            {
                var menu = CreateMenu();
                try
                {
                    var hr = cm.QueryContextMenu(menu, 0, 0, 32767, flags);
                    hr.ThrowOnError(throwOnError);
                    var submenu = GetSubMenu(menu, 0);

                    var throwOnInitError = throwOnError;
                    if (throwOnInitError && !options.HasFlag(BuildMenuOptions.ThrowOnWM_INITMENUPOPUPFailures)) throwOnInitError = false;

                    // Signals the named event if it exists. Any failure to open or set it is
                    // swallowed, so a missing event never stops the menu from being built.
                    if (avoidNewMenuHang)
                    {
                        try
                        {
                            var ev = EventWaitHandle.OpenExisting("ShellNewConsolidationEvent64");
                            ev?.Set();
                        }
                        catch
                        {
                        }
                    }

                    hr = cm.HandleMenuMsg(WM_INITMENUPOPUP, submenu, IntPtr.Zero);
                    hr.ThrowOnError(throwOnInitError);

                    var m = new Menu(cm);
                    ExtractMenu(m, m._items, options.HasFlag(BuildMenuOptions.DontIncludeTopMenuItem) ? submenu : menu, options.HasFlag(BuildMenuOptions.IncludeBitmaps), cm, true);
                    return m;
                }
                finally
                {
                    DestroyMenu(menu);
                }
            }
        }

        /// <summary>
        /// Converts the ID list to a native PIDL that is disposed as soon as the pointer overload
        /// returns; the menu keeps no reference to it.
        /// </summary>
        public static Menu NewFromIDList(IWithIdList idList, BuildMenuOptions options = BuildMenuOptions.None, CMF flags = CMF.CMF_NORMAL, IDataObject dataObject = null, object site = null, bool throwOnError = true)
        {
            if (idList == null) throw new ArgumentNullException(nameof(idList));
            if (idList.IdList == null) throw new ArgumentException(null, nameof(idList));

            using (var pidl = idList.ToPIDL())
            {
                return NewFromIDList(pidl.Pointer, options, flags, dataObject, site, throwOnError);
            }
        }

        public static Menu NewFromIDList(IntPtr pidl, BuildMenuOptions options = BuildMenuOptions.None, CMF flags = CMF.CMF_NORMAL, IDataObject dataObject = null, object site = null, bool throwOnError = true)
        {
            // Creates the shell New menu object. Casting it to IShellExtInit fails with
            // InvalidCastException off an STA thread, and that exception is passed to ThrowNotSTA.
            if (pidl == IntPtr.Zero) throw new ArgumentException(null, nameof(pidl));

            IShellExtInit init = null;
            try
            {
                init = (IShellExtInit)new NewMenu();
            }
            catch (InvalidCastException e)
            {
                ShellUtilities.ThrowNotSTA(e);
            }

            return SubMenuFromIDList(init, pidl, options, flags, dataObject, site, avoidNewMenuHang: true, throwOnError);
        }

        /// <summary>
        /// Copies each entry of a native menu into items, recursing into submenus. Text takes two
        /// GetMenuItemInfo calls: the first returns the length in cch without a terminator, and the
        /// second fills a buffer. Index is the position within the list being filled, so an entry
        /// skipped after a failure (when not throwing) shifts the indexes of later entries down by
        /// one.
        /// </summary>
        private static void ExtractMenu(Menu menu, IList<MenuItem> items, IntPtr menuHandle, bool includeBitmaps, IContextMenu2 cm, bool throwOnError = true)
        {
            var count = ShellUtilities.GetMenuItemCount(menuHandle);
            for (var i = 0; i < count; i++)
            {
                var item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(typeof(MENUITEMINFO));
                item.fMask = MIIM.MIIM_STATE | MIIM.MIIM_ID | MIIM.MIIM_SUBMENU | MIIM.MIIM_DATA | MIIM.MIIM_STRING | MIIM.MIIM_BITMAP | MIIM.MIIM_FTYPE;
                // The first call asks for state, id, submenu, data, string, bitmap and type.
                // dwTypeData is still empty here, so the string part only reports its length.
                if (!GetMenuItemInfo(menuHandle, i, true, ref item))
                {
                    if (throwOnError) throw new Win32Exception(Marshal.GetLastWin32Error());
                    continue;
                }
                else if (item.fType == MFT.MFT_STRING)
                {
                    // Allocates a buffer for the text plus its terminator and counts the
                    // terminator in cch. For "Paste", cch 5 becomes 6 and the buffer has 12
                    // characters, so the second call has room. Items whose type is not exactly
                    // MFT_STRING keep dwTypeData as the first call left it.
                    item.dwTypeData = new string('\0', (item.cch + 1) * 2);
                    item.cch++;
                    var succeeded = GetMenuItemInfo(menuHandle, i, true, ref item);
                    if (!succeeded)
                    {
                        if (!throwOnError) continue;
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                }
                var mi = new MenuItem(menu);
                // Children are extracted into the new item's own list before its fields are set,
                // so a whole submenu tree is copied depth first.
                if (item.hSubMenu != IntPtr.Zero)
                    ExtractMenu(menu, mi._items, item.hSubMenu, includeBitmaps, cm, throwOnError);
                mi.Text = item.dwTypeData;
                mi.Id = item.wID;
                mi.Type = item.fType;
                mi.State = item.fState;
                mi.Index = items.Count;
                // hbmpItem is stored as an HBMMENU code only when IsBitmap says it is not a real
                // bitmap handle.
                if (!ShellMenuItem.IsBitmap(item.hbmpItem)) mi.BitmapCode = (HBMMENU)(int)item.hbmpItem;
                // Each non-separator entry gets its verb by asking the handler for the command
                // string of its Id.
                if (!mi.IsSeparator) mi.Verb = ShellUtilities.GetCommandString(cm, mi.Id);

                items.Add(mi);
            }
        }

        /// <summary>
        /// Disposes every top-level item, swallowing any exception so that one failure does not
        /// stop the rest.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in _items)
            {
                try
                {
                    item.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Class ids for the shell Send To and New menu objects, created by CLSID in
        /// CreateContextMenu, where New menu objects get a different initialization.
        /// </summary>
        private static readonly Guid CLSID_SendToMenu = new Guid("7ba4c740-9e81-11cf-99d3-00aa004ae837");
        private static readonly Guid CLSID_NewMenu = new Guid("d969a300-e7ff-11d0-a93b-00a0c90f2719");

        /// <summary>
        /// The CreateNewMenu and CreateSendToMenu overloads run the menu without extracting it
        /// (ExtractMenu is set to false on the caller's options object) and return the HRESULT from
        /// CreateContextMenu.
        /// </summary>
        public static int CreateNewMenu(IWithIdList idList, ContextMenuOptions options = null, bool throwOnError = true)
        {
            options = options ?? new ContextMenuOptions();
            options.ExtractMenu = false;
            return CreateContextMenu(CLSID_NewMenu, idList, out var _, options, throwOnError);
        }

        public static int CreateNewMenu(IDataObject dataObject, ContextMenuOptions options = null, bool throwOnError = true)
        {
            options = options ?? new ContextMenuOptions();
            options.ExtractMenu = false;
            return CreateContextMenu(CLSID_NewMenu, dataObject, out var _, options, throwOnError);
        }

        public static int CreateSendToMenu(IWithIdList idList, ContextMenuOptions options = null, bool throwOnError = true)
        {
            options = options ?? new ContextMenuOptions();
            options.ExtractMenu = false;
            return CreateContextMenu(CLSID_SendToMenu, idList, out var _, options, throwOnError);
        }

        public static int CreateSendToMenu(IDataObject dataObject, ContextMenuOptions options = null, bool throwOnError = true)
        {
            options = options ?? new ContextMenuOptions();
            options.ExtractMenu = false;
            return CreateContextMenu(CLSID_SendToMenu, dataObject, out var _, options, throwOnError);
        }

        public static int CreateContextMenu(Guid clsid, IWithIdList idList, ContextMenuOptions options = null, bool throwOnError = true)
        {
            options = options ?? new ContextMenuOptions();
            options.ExtractMenu = false;
            return CreateContextMenu(clsid, idList, out var _, options, throwOnError);
        }

        /// <summary>
        /// Uses idList directly when it already is an Item, otherwise resolves it. It then gets the
        /// item's data object and continues with the data-object overload. Either lookup failing
        /// returns a failure HRESULT instead of throwing, unless the lookups themselves throw.
        /// </summary>
        public static int CreateContextMenu(Guid clsid, IWithIdList idList, out Menu menu, ContextMenuOptions options = null, bool throwOnError = true)
        {
            menu = null;

            var item = idList as Item;
            if (item == null)
            {
                item = Item.FromIDList(idList, throwOnError);
                if (item == null)
                {
                    return unchecked((int)0x80004005);
                }
            }
            IDataObject dataObject;
            dataObject = item.GetDataObject(null, throwOnError);
            if (dataObject == null)
            {
                return unchecked((int)0x80004005);
            }

            return CreateContextMenu(clsid, dataObject, out menu, options, throwOnError);
        }

        /// <summary>
        /// Same as the out overload, with extraction turned off and the menu discarded.
        /// </summary>
        public static int CreateContextMenu(Guid clsid, IDataObject dataObject, ContextMenuOptions options = null, bool throwOnError = true)
        {
            options = options ?? new ContextMenuOptions();
            options.ExtractMenu = false;
            return CreateContextMenu(clsid, dataObject, out var _, options, throwOnError);
        }

        /// <summary>
        /// Creates the COM object for clsid and initializes it through IShellExtInit. The New menu
        /// object gets the PIDL of the item held by the data object, and any other object gets the
        /// data object itself. A nonzero HRESULT stops before the menu is built. Otherwise the menu
        /// runs through DoMenu, with a VirtualFolder for the owner window as its fallback site.
        /// </summary>
        public static int CreateContextMenu(Guid clsid, IDataObject dataObject, out Menu menu, ContextMenuOptions options = null, bool throwOnError = true)
        {
            int hr;
            menu = null;
            var type = Type.GetTypeFromCLSID(clsid);
            var obj = (IShellExtInit)Activator.CreateInstance(type);
            if (clsid == CLSID_NewMenu)
            {
                hr = unchecked((int)0x80004005);
                var item = Item.FromDataObject(dataObject, DATAOBJ_GET_ITEM_FLAGS.DOGIF_DEFAULT, false);
                if (item == null)
                {
                    return hr;
                }
                // Initialize runs inside WithPointer, so the item's PIDL is only valid during the
                // callback; the lambda writes its HRESULT into hr for the check below.
                item.WithPointer(ptr => hr = obj.Initialize(ptr, null, IntPtr.Zero).ThrowOnError(throwOnError));
            }
            else
            {
                hr = obj.Initialize(IntPtr.Zero, dataObject, IntPtr.Zero).ThrowOnError(throwOnError);
            }
            if (hr != 0) return hr;

            var cm = (IContextMenu)obj;

            options = options ?? new ContextMenuOptions();

            var handle = options.Hwnd;

            // The VirtualFolder, and the empty PIDL it allocates, live only while DoMenu runs and
            // are freed when it returns.
            using (var folder = new VirtualFolder(handle))
            {
                return DoMenu(handle, cm, out menu, options, folder, throwOnError);
            }
        }

        /// <summary>
        /// A minimal folder object that handlers can query while a menu is built or invoked. It
        /// supplies the owner window, an empty ID list, association handlers for a single PIDL and
        /// data objects, and returns failure codes for everything else. NotHandled from
        /// ICustomQueryInterface leaves interface lookups to the runtime's default behavior.
        /// </summary>
        private class VirtualFolder : IShellFolder, ShellN.IPersist, ShellUtilities.IPersistIDList, ShellUtilities.IPersist, IOleWindow, ShellN.IServiceProvider, IDisposable, ICustomQueryInterface
        {
            private IntPtr _pidl;
            private readonly IntPtr _hwnd;

            CustomQueryInterfaceResult ICustomQueryInterface.GetInterface(ref Guid iid, out IntPtr ppv)
            {
                ppv = IntPtr.Zero;
                return CustomQueryInterfaceResult.NotHandled;
            }

            public VirtualFolder(IntPtr hwnd)
            {
                _hwnd = hwnd;

                // Eight zero bytes start with a zero size field, which makes this an empty ID
                // list; GetIDList hands out clones of it, and SHCreateDataObject uses it as the
                // parent folder.
                _pidl = Marshal.AllocCoTaskMem(8);

                Marshal.WriteInt64(_pidl, 0);
            }

            /// <summary>
            /// Answers only two requests. IQueryAssociations needs exactly one non-zero PIDL, which
            /// becomes a shell item bound to its association array handler. IDataObject is built by
            /// SHCreateDataObject from the given PIDLs under this folder's empty ID list. Bad
            /// arguments or any other interface return failure codes.
            /// </summary>
            public HRESULT GetUIObjectOf(IntPtr hwndOwner, int cidl, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] IntPtr[] apidl, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, IntPtr rgfReserved, [MarshalAs(UnmanagedType.IUnknown)] out object ppv)
            {
                ppv = null;
                if (riid == typeof(ShellUtilities.IQueryAssociations).GUID)
                {
                    if (cidl != 1 || apidl == null || apidl[0] == IntPtr.Zero)
                        return unchecked((HRESULT)(int)0x80070057);

                    ShellUtilities.IShellItem item;
                    HRESULT hr = ShellUtilities.SHCreateItemFromIDList(apidl[0], typeof(ShellN.IShellItem).GUID, out item);
                    if (hr != (HRESULT)0) return hr;

                    hr = item.BindToHandler(null, ShellUtilities.BHID_AssociationArray, riid, out ppv);
                    return hr;
                }
                if (riid == typeof(IDataObject).GUID)
                {
                    return ShellDataObject.SHCreateDataObject(_pidl, cidl, apidl, null, riid, out ppv);
                }

                return unchecked((HRESULT)(int)0x80004002);
            }

            /// <summary>
            /// ANDs the attributes of every resolvable PIDL into the requested mask. PIDLs that do
            /// not resolve leave the mask as it is. For example, a request for CANCOPY and
            /// CANDELETE, where one item has both and another has only CANCOPY, returns CANCOPY.
            /// </summary>
            public HRESULT GetAttributesOf(int cidl, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[] apidl, ref SFGAO rgfInOut)
            {
                var attrs = rgfInOut;
                for (var i = 0; i < cidl; i++)
                {
                    var item = Item.FromIDList(apidl[i], false);
                    if (item != null)
                        attrs &= item.Attributes;
                }
                rgfInOut = attrs;
                return (HRESULT)0;
            }

            public HRESULT GetIDList(out IntPtr ppidl)
            {
                // Returns a clone so the caller owns and frees its own copy, while _pidl stays
                // owned by Dispose.
                ppidl = ShellUtilities.ILClone(_pidl);
                return (HRESULT)0;
            }

            /// <summary>
            /// Handlers get the ContextMenuOptions window from here, the same window DoMenu tracks
            /// the popup on.
            /// </summary>
            public HRESULT GetWindow(out IntPtr phwnd)
            {
                phwnd = _hwnd;
                return (HRESULT)0;
            }

            public HRESULT QueryService([MarshalAs(UnmanagedType.LPStruct)] Guid siid, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out object ppvObj)
            {
                ppvObj = IntPtr.Zero;
                return unchecked((HRESULT)(int)0x80004002);
            }

            public HRESULT BindToObject(IntPtr pidl, IBindCtx pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv)
            {
                ppv = null;
                return unchecked((HRESULT)(int)0x80004002);
            }

            public HRESULT BindToStorage(IntPtr pidl, IBindCtx pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv)
            {
                ppv = null;
                return unchecked((HRESULT)(int)0x80004002);
            }

            public HRESULT CompareIDs(nint lParam, IntPtr pidl1, IntPtr pidl2)
            {
                return unchecked((HRESULT)1);
            }

            public HRESULT CreateViewObject(IntPtr hwndOwner, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv)
            {
                ppv = null;
                return unchecked((HRESULT)(int)0x80004002);
            }

            public HRESULT EnumObjects(IntPtr hwnd, SHCONTF grfFlags, out IEnumIDList ppenumIDList)
            {
                ppenumIDList = null;
                return unchecked((HRESULT)(int)0x80004002);
            }

            public HRESULT ParseDisplayName(IntPtr hwnd, IBindCtx pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, out int pchEaten, out IntPtr ppidl, IntPtr pdwAttributes)
            {
                pchEaten = 0;
                ppidl = IntPtr.Zero;
                return unchecked((HRESULT)(int)0x80004001);
            }

            public HRESULT SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, SHGDNF uFlags, out IntPtr ppidlOut)
            {
                ppidlOut = IntPtr.Zero;
                return unchecked((HRESULT)(int)0x80004005);
            }

            public HRESULT GetClassID(out Guid pClassID)
            {
                pClassID = Guid.Empty;
                return (HRESULT)0;
            }

            public HRESULT SetIDList(byte[] pidl)
            {
                return unchecked((HRESULT)(int)0x80004005);
            }

            public HRESULT ContextSensitiveHelp(bool fEnterMode)
            {
                return (HRESULT)0;
            }

            /// <summary>
            /// Writes a zeroed STRRET of the layout for the process's pointer size so the caller's
            /// buffer is defined, then still reports failure.
            /// </summary>
            public HRESULT GetDisplayNameOf(IntPtr pidl, SHGDNF uFlags, IntPtr pName)
            {
                if (pName != IntPtr.Zero)
                {
                    if (IntPtr.Size == 8) Marshal.StructureToPtr(new STRRET_64(), pName, false);
                    else Marshal.StructureToPtr(new STRRET_32(), pName, false);
                }
                return unchecked((HRESULT)(int)0x80004005);
            }

            /// <summary>
            /// Frees the empty ID list once; the zeroed field makes a second Dispose do nothing.
            /// </summary>
            public void Dispose()
            {
                if (_pidl != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(_pidl);
                    _pidl = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Passed by reference to SHCreateDefaultContextMenu; the field order must match the native
        /// structure. psf is marshalled as an interface pointer to the VirtualFolder, and apidl
        /// points to a CoTaskMem array of cidl PIDL pointers.
        /// </summary>
        private struct DEFCONTEXTMENU
        {
            public IntPtr hwnd;
            public IntPtr pcmcb;
            public IntPtr pidlFolder;
            public IShellFolder psf;
            public int cidl;
            public IntPtr apidl;
            public IntPtr punkAssociationInfo;
            public int cKeys;
            public IntPtr aKeys;
        }

        /// <summary>
        /// Sets the handler's site, fills a popup menu, and can extract and track it. The handler's
        /// IUnknown address is stored as a window property named after this type. The reference
        /// added by GetIUnknownForObject is released at once, so the property holds the address
        /// without keeping the object alive. Returns an HRESULT or Win32 error code; menu is set
        /// only when options.ExtractMenu is true.
        /// </summary>
        private static int DoMenu(IntPtr handle, IContextMenu cm, out Menu menu, ContextMenuOptions options, object folder, bool throwOnError)
        {
            menu = null;
            var addr = Marshal.GetIUnknownForObject(cm);
            WindowsUtilities.SetProp(handle, typeof(Menu).FullName, addr);
            Marshal.Release(addr);
            Menu m = null;
            var result = ShellUtilities.WithSite(cm, options.Site ?? folder, () =>
            {
                var hmenu = CreatePopupMenu();
                if (hmenu == IntPtr.Zero) { if (throwOnError) throw new Win32Exception(Marshal.GetLastWin32Error()); return Marshal.GetLastWin32Error(); }
                try
                {
                    // Ids start at 1 so that TrackPopupMenu's return of 0 can only mean that
                    // nothing was chosen. A handler offset of 2 appears as id 3 and is turned back
                    // into 2 at cmd - 1.
                    var hr = cm.QueryContextMenu(hmenu, 0, 1, 32767, options.QueryContextMenuFlags).ThrowOnError(throwOnError);
                    // Reached only when not throwing: a failed query returns its HRESULT without
                    // extraction or tracking.
                    if (hr < 0) return hr;
                    if (options.ExtractMenu)
                    {
                        m = new Menu((IContextMenu2)cm);
                        ExtractMenu(m, m._items, hmenu, false, (IContextMenu2)cm);
                        // Extraction saw 1-based ids, so they are shifted to handler offsets
                        // before the Menu is handed out.
                        ShiftItemIds(m, (IContextMenu2)cm);
                    }

                    // A zero InvokeCommandShow only builds (and maybe extracts) the menu without
                    // showing it.
                    if (options.InvokeCommandShow != 0)
                    {
                        var flags = options.TrackPopupMenuFlags;
                        // let's not confuse matters here... invoke the command ourselves
                        flags |= TPM.TPM_RETURNCMD;
                        var cmd = TrackPopupMenu(hmenu, flags, options.TrackPopupMenuX, options.TrackPopupMenuY, 0, handle, IntPtr.Zero);
                        if (cmd != 0)
                        {
                            var cmdinfo = new CMINVOKECOMMANDINFOEX();
                            cmdinfo.cbSize = Marshal.SizeOf<CMINVOKECOMMANDINFOEX>();
                            // The chosen command's offset from the first id goes in the verb field as an integer.
                            cmdinfo.lpVerb = (IntPtr)(cmd - 1);
                            cmdinfo.hwnd = handle;
                            cmdinfo.nShow = options.InvokeCommandShow;
                            // Unicode, icon and hotkey bits are removed because this structure
                            // holds no wide strings, icon or hotkey; only the verb offset, window,
                            // show state and optional point are filled in.
                            var mask = options.InvokeCommandFlags & ~CMIC_MASK.CMIC_MASK_UNICODE & ~CMIC_MASK.CMIC_MASK_ICON & ~CMIC_MASK.CMIC_MASK_HOTKEY;
                            if (options.InvokeCommandPoint.HasValue)
                            {
                                mask |= CMIC_MASK.CMIC_MASK_PTINVOKE;
                                cmdinfo.ptInvoke = options.InvokeCommandPoint.Value;
                            }
                            cmdinfo.fMask = mask;
                            return cm.InvokeCommand(ref cmdinfo).ThrowOnError(throwOnError);
                        }
                    }
                    return 0;
                }
                finally
                {
                    DestroyMenu(hmenu);
                }
            }, throwOnError);
            // m is written inside the callback, so it stays null unless extraction ran and
            // succeeded.
            menu = m;
            return result;
        }

        /// <summary>
        /// Subtracts 1 from every id in the tree so that each Id equals the handler's command
        /// offset, then reads each non-separator verb again. The verbs read during extraction were
        /// looked up with the unshifted ids.
        /// </summary>
        private static void ShiftItemIds(Menu menu, IContextMenu2 cm)
        {
            foreach (var item in menu.AllItems)
            {
                item.Id--;
                if (!item.IsSeparator) item.Verb = ShellUtilities.GetCommandString(cm, item.Id);
            }
        }

        public static int CreateDefaultContextMenu(IWithIdList idList, ContextMenuOptions options = null, bool throwOnError = true)
        {
            if (idList == null) throw new ArgumentNullException(nameof(idList));
            // Wraps the single ID list in a one-element array for the multi-item overload.
            return CreateDefaultContextMenu(new IWithIdList[] { idList }, options, throwOnError);
        }

        /// <summary>
        /// Runs the default menu without extraction (ExtractMenu is set to false on the caller's
        /// options object) and drops the out menu.
        /// </summary>
        public static int CreateDefaultContextMenu(IEnumerable<IWithIdList> idLists, ContextMenuOptions options = null, bool throwOnError = true)
        {
            options = options ?? new ContextMenuOptions();
            options.ExtractMenu = false;
            return CreateDefaultContextMenu(idLists, out var _, options, throwOnError);
        }

        /// <summary>
        /// Builds the shell's default context menu for several ID lists under a VirtualFolder and
        /// runs it through DoMenu. The out menu is assigned in the outer finally, so it is set on
        /// every exit, as null when nothing was extracted.
        /// </summary>
        public static int CreateDefaultContextMenu(IEnumerable<IWithIdList> idLists, out Menu menu, ContextMenuOptions options = null, bool throwOnError = true)
        {
            options = options ?? new ContextMenuOptions();
            var handle = options.Hwnd;
            using (var folder = new VirtualFolder(handle))
            {
                Menu m = null;
                try
                {
                    // WithPointers supplies native PIDLs for the lists during the callback only,
                    // so the DEFCONTEXTMENU is built, used and released inside it.
                    return idLists.WithPointers(ptrs =>
                    {
                        var context = new DEFCONTEXTMENU();
                        context.hwnd = handle;
                        context.cidl = ptrs.Count;
                        context.psf = folder;
                        if (ptrs.Count > 0)
                        {
                            // The pointer array is this method's own CoTaskMem allocation and is
                            // freed in the finally below. The PIDLs it points to still belong to
                            // WithPointers. An empty list leaves apidl at zero with cidl 0.
                            context.apidl = Marshal.AllocCoTaskMem(ptrs.Count * IntPtr.Size);
                            var p = context.apidl;
                            foreach (var ptr in ptrs)
                            {
                                Marshal.WriteIntPtr(p, ptr);
                                p += IntPtr.Size;
                            }
                        }
                        try
                        {
                            int hr;
                            hr = SHCreateDefaultContextMenu(ref context, typeof(IContextMenu).GUID, out var unk).ThrowOnError(throwOnError);
                            // A failed HRESULT that ThrowOnError did not throw for is returned
                            // before any cast or DoMenu call.
                            if (hr != 0) return hr;
                            var cm = (IContextMenu)unk;
                            return DoMenu(handle, cm, out m, options, folder, throwOnError);
                        }
                        finally
                        {
                            if (context.apidl != IntPtr.Zero)
                                Marshal.FreeCoTaskMem(context.apidl);
                        }
                    });
                }
                finally
                {
                    menu = m;
                }
            }
        }
    }
}
