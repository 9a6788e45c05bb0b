/*
 * Wraps a shell item that can act as a folder, binding it to IShellFolder for name parsing and ID
 * list comparison, and to an item enumerator for listing children. The constructor keeps both the
 * typed folder and the raw bound object, and operations that need IShellFolder throw
 * NotSupportedException when the bound object lacks it. Each group of ParseDisplayName and
 * DesktopParseDisplayName overloads narrows to a single native call, and the ShellItemIdList
 * variants wrap the returned pointer. Absolute ID lists are compared through the shared Desktop
 * instance, while the class ID, settings and core folder wrapper are built on first use.
 */
namespace callback.ZenteVan.Core.WindowsShell
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    using callback.ZenteVan.Core.Utilities;

    using ShellN;
    using System.ComponentModel;

    public sealed class Folder : Item
    {
        private readonly IShellFolder _folder;
        private readonly Object _netFolder;
        private readonly Lazy<FolderSettings> _settings;
        private readonly Lazy<CoreShellFolder> _coreFolder;

        /// <summary>
        /// Created once on first access, with thread-safe initialisation, from the Desktop known
        /// folder; CompareAbsoluteIdLists depends on it.
        /// </summary>
        private static readonly Lazy<Folder> _desktop = new Lazy<Folder>(() => KnownFolder.Desktop.ToFolder(KNOWN_FOLDER_FLAG.KF_FLAG_DEFAULT), true);
        public static Folder Desktop => _desktop.Value;

        internal Folder(IShellItem item)
            : base(item)
        {
            // Binding happens once per instance, and obj may not implement IShellFolder; in that
            // case _folder is null while _netFolder still holds whatever object came back.
            this._item.BindToHandler(null, BHID.BHID_SFObject, typeof(IShellFolder).GUID, out Object obj);

            this._folder = obj as IShellFolder;
            this._netFolder = obj;

            // Yields null rather than throwing when no IShellFolder was bound, and the value, null
            // included, is cached after the first read.
            this._coreFolder = new Lazy<CoreShellFolder>(() =>
            {
                if (this._folder == null) return null;
                return new CoreShellFolder(this._folder);
            }, true);

            // Settings depend on ClassId, so a folder without IPersist gets null settings, and
            // that null is cached like any other value.
            this._settings = new Lazy<FolderSettings>(this.GetSettings);
        }

        /// <summary>
        /// Prefers the typed folder and falls back to the raw bound object.
        /// </summary>
        [Browsable(false)]
        public Object NativeFolderObject => (Object)this._folder ?? this._netFolder;

        public Guid? ClassId
        {
            get
            {
                // A folder that does not implement IPersist reports no class ID.
                var persist = this._folder as IPersist;
                if (persist == null) return null;

                persist.GetClassID(out Guid clsId);
                return clsId;
            }
        }

        [ShellBrowsable(ShellBrowseType.ObjectEditor)]
        public FolderSettings Settings => this._settings.Value;

        private FolderSettings GetSettings()
        {
            var clsId = this.ClassId;
            if (!clsId.HasValue) return null;

            return new FolderSettings(clsId.Value);
        }

        [Browsable(false)]
        public IEnumerable<Item> Children => this.EnumerateChildren();

        [ShellBrowsable(ShellBrowseType.ObjectEditor)]
        public CoreShellFolder CoreShellFolder => this._coreFolder.Value;

        /// <summary>
        /// Overloads without hwnd pass IntPtr.Zero, and overloads without attributes pass
        /// SFGAO_NONE and discard eaten; all of them end in the full overload at the bottom of the
        /// group. The ShellItemIdList forms return any nonzero hr unchanged with relativeIdList
        /// left null, and wrap the pointer only when the result is 0.
        /// </summary>
        public Int32 ParseDisplayName(String displayName, out ShellItemIdList relativeIdList, IBindCtx bindContext = null, Boolean throwOnError = true)
        {
            relativeIdList = null;

            var hr = this.ParseDisplayName(displayName, out IntPtr pidl, bindContext, throwOnError);
            if (hr != 0) return hr;

            relativeIdList = ShellItemIdList.FromPointer(pidl);
            return 0;
        }

        public Int32 ParseDisplayName(String displayName, out IntPtr relativePidl, IBindCtx bindContext = null, Boolean throwOnError = true)
        {
            SFGAO attributes = SFGAO.SFGAO_NONE;
            return this.ParseDisplayName(IntPtr.Zero, bindContext, displayName, out _, out relativePidl, ref attributes, throwOnError);
        }

        public Int32 ParseDisplayName(IntPtr hwnd, IBindCtx bindContext, String displayName, out ShellItemIdList relativeIdList, Boolean throwOnError = true)
        {
            relativeIdList = null;

            var hr = this.ParseDisplayName(hwnd, bindContext, displayName, out IntPtr pidl, throwOnError);
            if (hr != 0) return hr;

            relativeIdList = ShellItemIdList.FromPointer(pidl);
            return 0;
        }

        public Int32 ParseDisplayName(IntPtr hwnd, IBindCtx bindContext, String displayName, out IntPtr relativePidl, Boolean throwOnError = true)
        {
            SFGAO attributes = SFGAO.SFGAO_NONE;
            return this.ParseDisplayName(hwnd, bindContext, displayName, out _, out relativePidl, ref attributes, throwOnError);
        }

        public Int32 ParseDisplayName(IntPtr hwnd, IBindCtx bindContext, String displayName, out Int32 eaten, out ShellItemIdList relativeIdList, ref SFGAO attributes, Boolean throwOnError = true)
        {
            relativeIdList = null;

            var hr = this.ParseDisplayName(hwnd, bindContext, displayName, out eaten, out IntPtr pidl, ref attributes, throwOnError);
            if (hr != 0) return hr;

            relativeIdList = ShellItemIdList.FromPointer(pidl);
            return 0;
        }

        public Int32 ParseDisplayName(IntPtr hwnd, IBindCtx bindContext, String displayName, out Int32 eaten, out IntPtr relativePidl, ref SFGAO attributes, Boolean throwOnError = true)
        {
            if (displayName == null) throw new ArgumentNullException(nameof(displayName));
            if (this._folder == null) throw new NotSupportedException();

            // The native call takes the SFGAO mask by pointer, so a 4-byte CoTaskMem cell carries
            // the requested attributes in and the answered ones out; it is freed in finally
            // whether the call succeeds, fails or throws.
            IntPtr psfgao_InOut = Marshal.AllocCoTaskMem(4);
            Marshal.WriteInt32(psfgao_InOut, (Int32)attributes);
            try
            {
                HRESULT hr = this._folder.ParseDisplayName(hwnd, bindContext, displayName, out eaten, out relativePidl, psfgao_InOut);
                // The caller's attributes change only on success; on failure they keep the value
                // passed in.
                if (hr.IsSuccess) attributes = (SFGAO)Marshal.ReadInt32(psfgao_InOut);

                return hr.ThrowOnError(throwOnError);
            }
            finally { if (psfgao_InOut != IntPtr.Zero) { Marshal.FreeCoTaskMem(psfgao_InOut); } }
        }

        public static Int32 DesktopParseDisplayName(IBindCtx bindContext, String displayName, out ShellItemIdList relativeIdList, ref SFGAO attributes, Boolean throwOnError = true)
        {
            relativeIdList = null;

            var hr = DesktopParseDisplayName(bindContext, displayName, out IntPtr pidl, ref attributes, throwOnError);
            if (hr != 0) return hr;

            relativeIdList = ShellItemIdList.FromPointer(pidl);
            return 0;
        }

        /// <summary>
        /// Parses against the desktop namespace with SHParseDisplayName, so the resulting ID list
        /// is absolute; attributes serve as both the requested mask and the returned one.
        /// </summary>
        public static Int32 DesktopParseDisplayName(IBindCtx bindContext, String displayName, out IntPtr relativePidl, ref SFGAO attributes, Boolean throwOnError = true)
        {
            return ShellUtilities.SHParseDisplayName(displayName, bindContext, out relativePidl, attributes, out attributes).ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Requests no attributes and discards the returned mask.
        /// </summary>
        public static Int32 DesktopParseDisplayName(String displayName, out IntPtr relativePidl, IBindCtx bindContext = null, Boolean throwOnError = true)
        {
            SFGAO attributes = SFGAO.SFGAO_NONE;
            return ShellUtilities.SHParseDisplayName(displayName, bindContext, out relativePidl, attributes, out _).ThrowOnError(throwOnError);
        }

        public static Int32 DesktopParseDisplayName(String displayName, out ShellItemIdList relativeIdList, IBindCtx bindContext = null, Boolean throwOnError = true)
        {
            relativeIdList = null;

            var hr = DesktopParseDisplayName(displayName, out IntPtr pidl, bindContext, throwOnError);
            if (hr != 0) return hr;

            relativeIdList = ShellItemIdList.FromPointer(pidl);
            return 0;
        }

        /// <summary>
        /// Absolute ID lists are relative to the desktop root, so comparing them through the
        /// Desktop folder's relative comparison gives their absolute ordering.
        /// </summary>
        public static Int32 CompareAbsoluteIdLists(ShellItemIdList idList1, ShellItemIdList idList2, SHCIDS comparison = SHCIDS.SHCIDS_NONE, Boolean throwOnError = true)
        {
            return Desktop.CompareRelativeIdLists(idList1, idList2, comparison, throwOnError);
        }

        public static Int32 CompareAbsoluteIdLists(IntPtr idList1, IntPtr idList2, SHCIDS comparison = SHCIDS.SHCIDS_NONE, Boolean throwOnError = true)
        {
            return Desktop.CompareRelativeIdLists(idList1, idList2, comparison, throwOnError);
        }

        public Int32 CompareRelativeIds(ShellItemIdList relativeIdList1, ShellItemIdList relativeIdList2, SHCIDS comparison = SHCIDS.SHCIDS_NONE, Boolean throwOnError = true)
        {
            return CompareRelativeIdLists(new ShellItemIdList(relativeIdList1), new ShellItemIdList(relativeIdList2), comparison, throwOnError);
        }

        public Int32 CompareRelativeIdLists(ShellItemIdList relativeIdList1, ShellItemIdList relativeIdList2, SHCIDS comparison = SHCIDS.SHCIDS_NONE, Boolean throwOnError = true)
        {
            // Each list is copied to native memory, and a null list becomes IntPtr.Zero. The
            // nested try blocks free pIdl1 even when copying the second list or the comparison
            // throws, and free pIdl2 whenever it was allocated.
            IntPtr pIdl1 = relativeIdList1?.CopyToPointer() ?? IntPtr.Zero;
            try
            {
                IntPtr pIdl2 = relativeIdList2?.CopyToPointer() ?? IntPtr.Zero;
                try { return this.CompareRelativeIdLists(pIdl1, pIdl2, comparison, throwOnError); }
                finally { if (pIdl2 != IntPtr.Zero) { Marshal.FreeCoTaskMem(pIdl2); } }

            }
            finally { if (pIdl1 != IntPtr.Zero) { Marshal.FreeCoTaskMem(pIdl1); } }
        }

        public Int32 CompareRelativeIdLists(IntPtr relativePidl1, IntPtr relativePidl2, SHCIDS comparison = SHCIDS.SHCIDS_NONE, Boolean throwOnError = true)
        {
            if (this._folder == null) throw new NotSupportedException();
            // CompareIDs packs its signed result into the low 16 bits of the HRESULT, so casting
            // through UInt16 to Int16 drops the upper bits and restores the sign. Example:
            // 0x0000FFFF becomes -1, 0x00000001 becomes 1, and 0 means equal.
            return (Int16)(UInt16)this._folder.CompareIDs((Int32)comparison, relativePidl1, relativePidl2).ThrowOnError(throwOnError);
        }

        public IEnumerable<Item> EnumerateChildren(SHCONTF? flags = null)
        {
            // Without flags the bind context stays null; with flags they travel in a new bind
            // context under the SHCONTF key.
            IBindCtx context = null;
            if (flags.HasValue)
            {
                context = ShellUtilities.CreateBindCtx();
                ShellUtilities.AddToBindCtx(context, "SHCONTF", flags.Value);
            }

            // Because this is an iterator, binding and every native call run on the first
            // MoveNext, not when EnumerateChildren is called.
            this._item.BindToHandler(context, BHID.BHID_EnumItems, typeof(IEnumShellItems).GUID, out Object enumObj);
            if (enumObj == null) yield break;

            Int32 index = 0;

            var enumItems = (IEnumShellItems)enumObj;
            while (true)
            {
                IShellItem item;
                try
                {
                    // Items are fetched one at a time, and any result other than S_OK, including
                    // S_FALSE at the end of the list, stops the loop.
                    if (enumItems.Next(1, out item, out _) != HRESULT.S_OK) break;
                }
                catch
                {
                    // A throwing Next ends the enumeration like a failing result.
                    break;
                }

                // Items that FromItem cannot wrap are skipped without using up an index, so the
                // Index values on yielded items run 0, 1, 2 with no gaps; for example, if the
                // second native item is skipped, the third one gets Index 1.
                var wrap = Item.FromItem(item, false);
                if (wrap != null)
                {
                    wrap.Index = index++;
                    yield return wrap;
                }
            }
        }
    }
}
