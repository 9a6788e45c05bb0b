/*
 * Wraps a native shell folder COM object and exposes its calls as overloads that take either raw
 * item-ID-list pointers or IWithIdList objects. The IWithIdList overloads pass the pointer from
 * WithPointer or WithPointers to the matching pointer overload. Each native HRESULT goes through
 * ThrowOnError with the caller's throwOnError flag. When that flag is false, typed results use
 * `as` casts, so a wrong interface gives null instead of an InvalidCastException. The folder's own
 * ID list, its parent and its Item are each computed once, on first use. The parent is found by
 * binding to the parent of the folder's own ID list, and the display-name properties depend on
 * that parent lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Linq.Expressions;
using callback.ZenteVan.Core.Utilities;
using static callback.ZenteVan.Core.Utilities.Extensions;

namespace callback.ZenteVan.Core.WindowsShell
{
    /// <summary>
    /// Holds only the native folder; every other member derives from it on demand.
    /// </summary>
    public sealed class CoreShellFolder : IWithIdList
    {
        /// <summary>
        /// Null when the folder can't report its own location through IPersistFolder2; see
        /// GetIdList.
        /// </summary>
        private readonly Lazy<ShellItemIdList> _idList;
        private readonly Lazy<CoreShellFolder> _parent;
        private readonly Lazy<Item> _item;
        internal readonly ShellN.IShellFolder _folder;
        /// <summary>
        /// Passing true to each Lazy lets only one thread run a factory, so concurrent first reads
        /// share a single result.
        /// </summary>
        internal CoreShellFolder(ShellN.IShellFolder folder)
        {
            _folder = folder;
            _idList = new Lazy<ShellItemIdList>(GetIdList, true);
            // A single argument binds to the public GetParent(bool throwOnError), so a failed
            // lookup caches null instead of throwing.
            _parent = new Lazy<CoreShellFolder>(() => GetParent(false), true);
            _item = new Lazy<Item>(() => Item.FromShellFolder(_folder, false), true);
        }

        [Browsable(false)]
        public object NativeObject => _folder;

        [Browsable(false)]
        public ShellItemIdList IdList => _idList.Value;

        /// <summary>
        /// Null only when the folder does not implement IPersist.
        /// </summary>
        public Guid? ClassId
        {
            get
            {
                var persist = _folder as ShellN.IPersist;
                if (persist == null)
                    return null;
                persist.GetClassID(out var guid);
                return guid;
            }
        }

        public CoreShellFolder Parent => _parent.Value;

        /// <summary>
        /// No id list is given, so the pointer overload receives a zero pidl and resolves the name
        /// through the parent; these properties return null instead of throwing.
        /// </summary>
        public string SHGDN_NORMAL => GetDisplayNameOf(flags: SHGDNF.SHGDN_NORMAL, throwOnError: false);

        public string SHGDN_FORADDRESSBAR => GetDisplayNameOf(flags: SHGDNF.SHGDN_FORADDRESSBAR, throwOnError: false);

        public string SHGDN_FOREDITING => GetDisplayNameOf(flags: SHGDNF.SHGDN_FOREDITING, throwOnError: false);

        public string SHGDN_FORPARSING => GetDisplayNameOf(flags: SHGDNF.SHGDN_FORPARSING, throwOnError: false);

        /// <summary>
        /// Can return null, for example when the parent can't be resolved.
        /// </summary>
        public override string ToString() => SHGDN_NORMAL;

        public Item Item => _item.Value;


        #region Parent and Children
        /// <summary>
        /// Skips fetching the last ID; returns null on failure when throwOnError is false.
        /// </summary>
        public CoreShellFolder GetParent(bool throwOnError = true)
            => GetParent(false, throwOnError)?.Item1;
        /// <summary>
        /// pidlLast is the relative ID of this folder within the returned parent, ready to pass
        /// back to that parent's methods.
        /// </summary>
        public CoreShellFolder GetParent(out ShellItemIdList pidlLast, bool throwOnError = true)
        {
            var ret = GetParent(true, throwOnError);
            if (ret != null)
            {
                pidlLast = ret.Item2;
                return ret.Item1;
            }
            pidlLast = null;
            return null;
        }
        /// <summary>
        /// Binds to the parent of this folder's full ID list, which stays pinned by WithPointer for
        /// the whole call.
        /// </summary>
        private Tuple<CoreShellFolder, ShellItemIdList> GetParent(bool withLast, bool throwOnError)
        {
            return IdList.WithPointer(p =>
            {
                // SHBindToParent writes the last-ID pointer into a caller-supplied pointer-sized
                // slot; the slot is allocated only when that pointer is wanted.
                if (withLast)
                    using (var bufPtrs = new ShellN.ComMemory(IntPtr.Size))
                    {
                        ShellN.Extensions.SHBindToParent(p, typeof(ShellN.IShellFolder).GUID, out var ppv, bufPtrs.Pointer)
                            .ThrowOnError(throwOnError);
                        if (ppv is ShellN.IShellFolder folder)
                        {
                            // The pointer read here points into p rather than into a separate
                            // allocation, so it is read while p is still pinned.
                            var ptrLast = Marshal.ReadIntPtr(bufPtrs.Pointer);
                            return new Tuple<CoreShellFolder, ShellItemIdList>(
                                new CoreShellFolder(folder),
                                ShellItemIdList.FromPointer(ptrLast));
                        }
                    }
                else
                {
                    ShellN.Extensions.SHBindToParent(p, typeof(ShellN.IShellFolder).GUID, out var ppv, IntPtr.Zero)
                        .ThrowOnError(throwOnError);
                    if (ppv is ShellN.IShellFolder folder)
                    {
                        return new Tuple<CoreShellFolder, ShellItemIdList>(new CoreShellFolder(folder), null);
                    }
                }
                // Reached when binding fails without throwing or yields something other than an
                // IShellFolder.
                return null;
            });
        }
        #endregion

        #region IPersist (derived)
        public void Initialize(IWithIdList idList, bool throwOnError = true)
            => idList.WithPointer(p => Initialize(p, throwOnError));
        /// <summary>
        /// With throwOnError true, a folder lacking IPersistFolder fails at the hard cast; with
        /// false, the call silently does nothing.
        /// </summary>
        public void Initialize(IntPtr pidl, bool throwOnError = true)
        {
            var persist = throwOnError
                      ? (ShellN.IPersistFolder)_folder
                      : _folder as ShellN.IPersistFolder;
            if (persist == null)
                return;
            persist.Initialize(pidl).ThrowOnError(throwOnError);
        }
        #endregion
        #region IShellFolder
        #region Binde/Storage
        public T BindToObject<T>(IWithIdList idList, IBindCtx context = null, bool throwOnError = true)
            where T : class
            => idList.WithPointer(p => BindToObject<T>(p, context, throwOnError));
        /// <summary>
        /// T's GUID is used as the requested IID, so T must be a COM interface type that carries a
        /// Guid.
        /// </summary>
        public T BindToObject<T>(IntPtr pidl, IBindCtx context = null, bool throwOnError = true)
            where T : class
        {
            _folder.BindToObject(pidl, context, typeof(T).GUID, out var ppv)
                .ThrowOnError(throwOnError);
            return throwOnError ? (T)ppv : ppv as T;
        }

        public object BindToObject(IWithIdList idList, Guid iid, IBindCtx context = null, bool throwOnError = true)
            => idList.WithPointer(p => BindToObject(p, iid, context, throwOnError));
        /// <summary>
        /// Returns the bound object uncast; the caller interprets it according to iid.
        /// </summary>
        public object BindToObject(IntPtr pidl, Guid iid, IBindCtx context = null, bool throwOnError = true)
        {
            _folder.BindToObject(pidl, context, iid, out var ppv)
                .ThrowOnError(throwOnError);
            return ppv;
        }

        public T BindToStorage<T>(IWithIdList idList, IBindCtx context = null, bool throwOnError = true)
            where T : class
            => idList.WithPointer(p => BindToStorage<T>(p, context, throwOnError));
        public T BindToStorage<T>(IntPtr pidl, IBindCtx context = null, bool throwOnError = true)
            where T : class
        {
            _folder.BindToStorage(pidl, context, typeof(T).GUID, out var ppv)
                .ThrowOnError(throwOnError);
            return throwOnError ? (T)ppv : ppv as T;
        }

        public object BindToStorage(IWithIdList idList, Guid iid, IBindCtx context = null, bool throwOnError = true)
            => idList.WithPointer(p => BindToStorage(p, iid, context, throwOnError));
        public object BindToStorage(IntPtr pidl, Guid iid, IBindCtx context = null, bool throwOnError = true)
        {
            _folder.BindToStorage(pidl, context, iid, out var ppv)
                .ThrowOnError(throwOnError);
            return ppv;
        }
        #endregion

        #region CreateViewObject
        public T CreateViewObject<T>(bool throwOnError = true)
            where T : class
            => CreateViewObject<T>(IntPtr.Zero, throwOnError);
        /// <summary>
        /// A zero hwnd requests a view object with no owner window.
        /// </summary>
        public T CreateViewObject<T>(IntPtr hwnd, bool throwOnError = true)
            where T : class
        {
            _folder.CreateViewObject(hwnd, typeof(T).GUID, out var ppv)
                .ThrowOnError(throwOnError);
            return throwOnError ? (T)ppv : ppv as T;
        }

        public object CreateViewObject(Guid iid, bool throwOnError = true)
            => CreateViewObject(IntPtr.Zero, iid, throwOnError);
        public object CreateViewObject(IntPtr hwnd, Guid iid, bool throwOnError = true)
        {
            _folder.CreateViewObject(hwnd, iid, out var ppv)
                .ThrowOnError(throwOnError);
            return ppv;
        }
        #endregion

        #region GetUIObjectOf
        public T GetUIObjectOf<T>(IEnumerable<IWithIdList> idLists, bool throwOnError = true)
            where T : class
            => GetUIObjectOf<T>(IntPtr.Zero, idLists, throwOnError);
        public T GetUIObjectOf<T>(IntPtr hwnd, IEnumerable<IWithIdList> idLists, bool throwOnError = true)
            where T : class
            => idLists.WithPointers(ptrs => GetUIObjectOf<T>(hwnd, ptrs, throwOnError));

        public T GetUIObjectOf<T>(IEnumerable<IntPtr> pidls, bool throwOnError = true)
           where T : class
           => GetUIObjectOf<T>(IntPtr.Zero, pidls, throwOnError);
        /// <summary>
        /// The pidls are relative to this folder; a null sequence is sent as a count of 0 and a
        /// null array, and the reserved argument is always zero.
        /// </summary>
        public T GetUIObjectOf<T>(IntPtr hwnd, IEnumerable<IntPtr> pidls, bool throwOnError = true)
           where T : class
        {
            var apidls = pidls?.ToArray();
            _folder.GetUIObjectOf(hwnd, apidls?.Length ?? 0, apidls, typeof(T).GUID, IntPtr.Zero, out var ppv)
                .ThrowOnError(throwOnError);
            return throwOnError ? (T)ppv : ppv as T;
        }

        public object GetUIObjectOf(IEnumerable<IWithIdList> idLists, Guid iid, bool throwOnError = true)
            => GetUIObjectOf(IntPtr.Zero, idLists, iid, throwOnError);
        public object GetUIObjectOf(IntPtr hwnd, IEnumerable<IWithIdList> idLists, Guid iid, bool throwOnError = true)
            => idLists.WithPointers(ptrs => GetUIObjectOf(hwnd, ptrs, iid, throwOnError));

        public object GetUIObjectOf(IEnumerable<IntPtr> pidls, Guid iid, bool throwOnError = true)
           => GetUIObjectOf(IntPtr.Zero, pidls, iid, throwOnError);
        public object GetUIObjectOf(IntPtr hwnd, IEnumerable<IntPtr> pidls, Guid iid, bool throwOnError = true)
        {
            var apidls = pidls?.ToArray();
            _folder.GetUIObjectOf(hwnd, apidls?.Length ?? 0, apidls, iid, IntPtr.Zero, out var ppv)
                .ThrowOnError(throwOnError);
            return ppv;
        }
        #endregion
        #region ParseDisplayName
        public Tuple<int, ShellItemIdList, SFGAO> ParseDisplayName(string displayName, IBindCtx context = null, SFGAO attributesMask = SFGAO.SFGAO_NONE, bool throwOnError = true)
            => ParseDisplayName(IntPtr.Zero, displayName, context, attributesMask, throwOnError);
        /// <summary>
        /// Returns (characters consumed, parsed ID list, attributes), or null on failure when
        /// throwOnError is false; a null name throws ArgumentNullException regardless of the flag.
        /// </summary>
        public Tuple<int, ShellItemIdList, SFGAO> ParseDisplayName(IntPtr hwnd, string displayName, IBindCtx context = null, SFGAO attributesMask = SFGAO.SFGAO_NONE, bool throwOnError = true)
        {
            if (displayName == null)
                throw new ArgumentNullException(nameof(displayName));
            ShellN.HRESULT hr;
            SFGAO outAttrs;
            // An empty mask passes a null attributes pointer, so the folder is not asked for any
            // attributes.
            if (attributesMask == SFGAO.SFGAO_NONE)
            {
                hr = _folder.ParseDisplayName(hwnd, context, displayName, out var chEaten, out var pidl, IntPtr.Zero);
                hr.ThrowOnError(throwOnError);
                outAttrs = SFGAO.SFGAO_NONE;
                if (hr.IsError)
                    return null;
                return new Tuple<int, ShellItemIdList, SFGAO>(chEaten, ShellItemIdList.FromPointer(pidl), outAttrs);
            }
            else
            {
                // The 4-byte buffer is in/out: the mask written here tells the folder which bits
                // to fill, and the same slot holds the answer. For example, asking for
                // SFGAO_FOLDER on a file returns a value with that bit clear.
                using (var bufSfgao = new ShellN.ComMemory(4))
                {
                    Marshal.WriteInt32(bufSfgao.Pointer, (int)attributesMask);
                    hr = _folder.ParseDisplayName(hwnd, context, displayName, out var chEaten, out var pidl, bufSfgao.Pointer);
                    hr.ThrowOnError(throwOnError);
                    outAttrs = (SFGAO)Marshal.ReadInt32(bufSfgao.Pointer);
                    if (hr.IsError)
                        return null;
                    return new Tuple<int, ShellItemIdList, SFGAO>(chEaten, ShellItemIdList.FromPointer(pidl), outAttrs);
                }
            }
        }
        #endregion
        #region EnumObjects
        public IEnumerable<ShellItemIdList> EnumObjects(SHCONTF flags = SHCONTF.SHCONTF_FOLDERS | SHCONTF.SHCONTF_NONFOLDERS, bool throwOnError = true)
            => EnumObjects(IntPtr.Zero, flags, throwOnError);
        /// <summary>
        /// Lazy throughout: EnumObjectsPidls is an iterator, so not even the native EnumObjects
        /// call runs until enumeration starts.
        /// </summary>
        public IEnumerable<ShellItemIdList> EnumObjects(IntPtr hwnd, SHCONTF flags = SHCONTF.SHCONTF_FOLDERS | SHCONTF.SHCONTF_NONFOLDERS, bool throwOnError = true)
            => EnumObjectsPidls(hwnd, flags, throwOnError)
                .Select(p => ShellItemIdList.FromPointer(p));
        public IEnumerable<IntPtr> EnumObjectsPidls(SHCONTF flags = SHCONTF.SHCONTF_FOLDERS | SHCONTF.SHCONTF_NONFOLDERS, bool throwOnError = true)
            => EnumObjectsPidls(IntPtr.Zero, flags, throwOnError);
        /// <summary>
        /// Ownership of each yielded pidl passes to the caller under the IEnumIDList contract;
        /// EnumObjects wraps each one in a ShellItemIdList.
        /// </summary>
        public IEnumerable<IntPtr> EnumObjectsPidls(IntPtr hwnd, SHCONTF flags = SHCONTF.SHCONTF_FOLDERS | SHCONTF.SHCONTF_NONFOLDERS, bool throwOnError = true)
        {
            _folder.EnumObjects(hwnd, flags, out var penum).ThrowOnError(throwOnError);
            // A folder may return no enumerator, for example when it has nothing to show, which
            // ends the sequence empty.
            if (penum == null)
                yield break;
            while (true)
            {
                var pidls = new IntPtr[1];
                // Fetches one ID per call; S_FALSE marks the end, and an error also stops the
                // sequence when not throwing.
                var hr = penum.Next(1, pidls, IntPtr.Zero);
                hr.ThrowOnError(throwOnError);
                if (hr.IsFalse || hr.IsError)
                    break;
                yield return pidls[0];
            }
        }
        #endregion
        #region GetDisplayNameOf
        public string GetDisplayNameOf(IWithIdList idList = null, SHGDNF flags = SHGDNF.SHGDN_NORMAL, bool throwOnError = true)
            => idList.WithPointer(p => GetDisplayNameOf(p, flags, throwOnError));
        /// <summary>
        /// A zero pidl names the folder itself: the parent is asked about this folder's last ID.
        /// Null is returned when there is no parent to ask.
        /// </summary>
        public string GetDisplayNameOf(IntPtr pidl, SHGDNF flags = SHGDNF.SHGDN_NORMAL, bool throwOnError = true)
        {
            if (pidl == IntPtr.Zero)
            {
                var parent = GetParent(out var idLast, throwOnError);
                if (parent == null || idLast == null)
                    return null;
                return parent.GetDisplayNameOf(idLast, flags, throwOnError);
            }
            ShellN.HRESULT hr;
            string name;
            // The STRRET buffer is allocated with the struct layout that matches the process
            // bitness.
            if (IntPtr.Size == 8)
            {
                using (var strret = new ShellN.ComMemory(new ShellN.STRRET_64()))
                {
                    hr = _folder.GetDisplayNameOf(pidl, flags, strret.Pointer);
                    hr.ThrowOnError(throwOnError);
                    // StrRetToBSTR converts whichever form the folder chose (wide string, offset
                    // into the pidl, or ANSI) into a string, and needs the pidl for the offset
                    // form.
                    hr = ShellN.Extensions.StrRetToBSTR(strret.Pointer, pidl, out var nameResult);
                    hr.ThrowOnError(throwOnError);
                    name = nameResult;
                }
            }
            else
            {
                using (var strret = new ShellN.ComMemory(new ShellN.STRRET_32()))
                {
                    hr = _folder.GetDisplayNameOf(pidl, flags, strret.Pointer);
                    hr.ThrowOnError(throwOnError);
                    hr = ShellN.Extensions.StrRetToBSTR(strret.Pointer, pidl, out var nameResult);
                    hr.ThrowOnError(throwOnError);
                    name = nameResult;
                }
            }
            return name;
        }

        #endregion
        #region GetAttributesOf
        /// <summary>
        /// Attributes is in/out: the caller sets the bits to query, and the folder keeps only those
        /// bits that hold for every item. For example, querying FOLDER|LINK on a folder and a file
        /// clears FOLDER.
        /// </summary>
        public SFGAO GetAttributesOf(IWithIdList idList, SFGAO attributes = SFGAO.SFGAO_NONE, bool throwOnError = true)
            => idList.WithPointer(p => GetAttributesOf(p, attributes, throwOnError));
        public SFGAO GetAttributesOf(IntPtr pidl, SFGAO attributes = SFGAO.SFGAO_NONE, bool throwOnError = true)
            => GetAttributesOf(new[] { pidl }, attributes, throwOnError);

        public SFGAO GetAttributesOf(IEnumerable<IWithIdList> idLists, SFGAO attributes = SFGAO.SFGAO_NONE, bool throwOnError = true)
            => idLists.WithPointers(ptrs => GetAttributesOf(ptrs, attributes, throwOnError));
        /// <summary>
        /// A null or empty set returns SFGAO_NONE without calling the folder.
        /// </summary>
        public SFGAO GetAttributesOf(IEnumerable<IntPtr> pidls, SFGAO attributes = SFGAO.SFGAO_NONE, bool throwOnError = true)
        {
            if (pidls == null)
                return SFGAO.SFGAO_NONE;
            var apidls = pidls.ToArray();
            if (apidls.Length == 0)
                return SFGAO.SFGAO_NONE;
            _folder.GetAttributesOf(apidls.Length, apidls, ref attributes).ThrowOnError(throwOnError);
            return attributes;
        }
        #endregion
        #region CompareIDs
        /// <summary>
        /// The ordering comes back inside the HRESULT instead of through an out value; lParam is
        /// narrowed or widened to pointer size with nint.
        /// </summary>
        public int CompareIds(long lParam, IntPtr pidl1, IntPtr pidl2, bool throwOnError = true)
            => _folder.CompareIDs((nint)lParam, pidl1, pidl2).ThrowOnError(throwOnError);
        public int CompareIds(long lParam, IWithIdList idList1, IWithIdList idList2, bool throwOnError = true)
            => idList1.WithPointer(p1 => idList2.WithPointer(p2 => _folder.CompareIDs((nint)lParam, p1, p2).ThrowOnError(throwOnError)));
        #endregion
        #region SetNameOf
        public ShellItemIdList SetNameOf(IntPtr pidl, string name, SHGDNF flags = SHGDNF.SHGDN_NORMAL, bool throwOnError = true)
            => SetNameOf(IntPtr.Zero, pidl, name, flags, throwOnError);
        /// <summary>
        /// Renaming can change the item's ID, so the new ID list the folder reports is returned.
        /// </summary>
        public ShellItemIdList SetNameOf(IntPtr hwnd, IntPtr pidl, string name, SHGDNF flags = SHGDNF.SHGDN_NORMAL, bool throwOnError = true)
        {
            _folder.SetNameOf(hwnd, pidl, name, flags, out var ppidlNew).ThrowOnError(throwOnError);
            return ShellItemIdList.FromPointer(ppidlNew);
        }

        public ShellItemIdList SetNameOf(IWithIdList idList, string name, SHGDNF flags = SHGDNF.SHGDN_NORMAL, bool throwOnError = true)
            => SetNameOf(IntPtr.Zero, idList, name, flags, throwOnError);
        public ShellItemIdList SetNameOf(IntPtr hwnd, IWithIdList idList, string name, SHGDNF flags = SHGDNF.SHGDN_NORMAL, bool throwOnError = true)
        {
            return idList.WithPointer(p =>
            {
                _folder.SetNameOf(hwnd, p, name, flags, out var ppidlNew).ThrowOnError(throwOnError);
                return ShellItemIdList.FromPointer(ppidlNew);
            });
        }
        #endregion
        #endregion

        #region IOleCommandTarget (derived)
        public object ExecCommand(IWithIdList idList, Guid commandGroup, int commandId, object input = null,
            OLECMDEXECOPT options = OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, IBindCtx bindContext = null, bool throwOnError = true)
            => idList.WithPointer(p => ExecCommand(p, commandGroup, commandId, input, options, bindContext, throwOnError));
        /// <summary>
        /// Without input, the command target is bound through the IOleCommandTargetPtr form and
        /// Exec receives a zero input pointer; the output is converted with Item.ExecRet. With
        /// input, the call goes to Item.ExecCommand.
        /// </summary>
        public object ExecCommand(IntPtr pidl, Guid commandGroup, int commandId, object input = null,
            OLECMDEXECOPT options = OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT, IBindCtx bindContext = null, bool throwOnError = true)
        {
            if (input == null)
            {
                var unknown = BindToObject<ShellN.IOleCommandTargetPtr>(pidl, bindContext, throwOnError);
                if (unknown == null)
                    return null;
                var output = new object();
                var hr = unknown.Exec(commandGroup, commandId, options, IntPtr.Zero, ref output);
                hr.ThrowOnError(throwOnError);
                if (hr.IsError)
                    return null;
                return Item.ExecRet(output);
            }
            else
            {
                var command = BindToObject<ShellN.IOleCommandTarget>(pidl, bindContext, throwOnError);
                return Item.ExecCommand(command, commandGroup, commandId, input, options, throwOnError);
            }
        }
        #endregion

        /// <summary>
        /// Creates the COM class and asks it for IShellFolder; returns null on failure when
        /// throwOnError is false.
        /// </summary>
        public static CoreShellFolder FromClsid(
            Guid clsid, CLSCTX context = CLSCTX.CLSCTX_ALL, bool throwOnError = true)
        {
            var folder = ShellUtilities.CreateInstance(clsid, typeof(ShellN.IShellFolder).GUID, context, throwOnError);
            if (folder == null)
                return null;
            ShellN.IShellFolder interfaceFolder = throwOnError ? (ShellN.IShellFolder)folder : folder as ShellN.IShellFolder;
            if (interfaceFolder == null)
                return null;
            return new CoreShellFolder(interfaceFolder);
        }

        #region Grubbing
        /// <summary>
        /// Backs IdList; returns null if IPersistFolder2 is missing, GetCurFolder fails, or it
        /// reports a zero pointer.
        /// </summary>
        private ShellItemIdList GetIdList()
        {
            var persistFolder2 = _folder as ShellN.IPersistFolder2;
            if (persistFolder2 == null)
                return null;
            if (persistFolder2.GetCurFolder(out var ptr).IsError || ptr == IntPtr.Zero)
                return null;
            return ShellItemIdList.FromPointer(ptr);
        }
        #endregion
    }
}
