using callback.ZenteVan.Core.WindowsPropertySystem;
using ShellN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

#nullable enable

namespace callback.ZenteVan.Core.WindowsShell;

    /// <summary>
    /// Represents a Windows Explorer folder view.
    /// </summary>
    public sealed class FolderView
    {
        /// <summary>
        /// Creates a FolderView object from a native object.
        /// </summary>
        public static FolderView? FromNativeObject(object? obj)
        {
            // An existing wrapper is returned as is, so calling this twice never wraps a wrapper.
            if (obj is FolderView view) return view;

            // Both interfaces must be on the same object: the view needs IFolderView for item and
            // selection calls and IShellView for the event sink and the View wrapper. If either is
            // missing the result is null, not a partial wrapper.
            if (obj is IFolderView v
                && obj is IShellView sv)
            {
                return new FolderView(sv, v);
            }

            return null;
        }

        /// <summary>
        /// Returned by the methods that need IFolderView2 when throwOnError is false and the native
        /// view lacks that interface, so callers get an HRESULT-shaped failure instead of an
        /// exception.
        /// </summary>
        private const int HRESULT_ERROR_NOT_SUPPORTED = unchecked((int)0x80070032);

        private readonly IFolderView _view;
        /// <summary>
        /// Optional interfaces are probed once here. Null means the native view does not implement
        /// them, and every member that depends on them falls back to a neutral value or a no-op.
        /// </summary>
        private readonly IFolderView2? _view2;
        internal readonly IShellView _shellView;
        private readonly IFolderViewOptions? _options;

        internal FolderView(IShellView shellView, IFolderView view)
        {
            _shellView = shellView;
            _view = view;
            // An as-cast on a COM object runs QueryInterface, so a view that implements only
            // IFolderView still constructs.
            _view2 = view as IFolderView2;
            _options = view as IFolderViewOptions;
        }

        /// <summary>
        /// Gets the provider specific raw object
        /// </summary>
        [Browsable(false)]
        public object NativeObject => _view;

        /// <summary>
        /// Gets whether items in the folder view are automatically arranged.
        /// </summary>
        public bool AutoArrange => _view.GetAutoArrange().IsOk;

        /// <summary>
        /// Gets or sets how the items in this folder are to be displayed. This value can be one of
        /// the values defined in the <see cref="FOLDERVIEWMODE"/> enumeration or an owner-drawn
        /// mode.
        /// </summary>
        public FOLDERVIEWMODE ViewMode
        {
            get
            {
                // The HRESULT is not checked. If the call fails, the out value is whatever the
                // interop layer leaves in it, usually the default enum value.
                _view.GetCurrentViewMode(out var mode);
                return mode;
            }

            set => _view.SetCurrentViewMode(value);
        }

        /// <summary>
        /// Gets a view of the folder view.
        /// </summary>
        public View View => new View(_shellView, null);

        /// <summary>
        /// Gets or sets the size of icons in the folder view.
        /// </summary>
        public int IconSize
        {
            // Without IFolderView2 this reports 0 instead of throwing, so 0 also means "unknown".
            get
            {
                if (_view2 == null)
                {
                    return 0;
                }

                _view2.GetViewModeAndIconSize(out _, out var iconSize);
                return iconSize;
            }

            set
            {
                if (_view2 == null)
                {
                    return;
                }

                // The current view mode is read and passed back, so setting the icon size keeps
                // the mode unchanged. This costs an extra native read before the write.
                _view2.SetViewModeAndIconSize(ViewMode, value);
            }
        }

        /// <summary>
        /// Gets or sets the flags for the folder view.
        /// </summary>
        public FOLDERFLAGS Flags
        {
            // FWF_NONE is returned when IFolderView2 is missing, which cannot be told apart from a
            // view that really has no flags.
            get
            {
                if (_view2 == null)
                {
                    return FOLDERFLAGS.FWF_NONE;
                }

                _view2.GetCurrentFolderFlags(out var value);
                return value;
            }

            set
            {
                if (_view2 == null)
                {
                    return;
                }

                // The mask covers every flag bit. Every flag bit is written, so
                // bits absent from value are cleared, not left as they were.
                _view2.SetCurrentFolderFlags(~FOLDERFLAGS.FWF_NONE, value);
            }
        }

        /// <summary>
        /// Gets or sets the options for the folder view.
        /// </summary>
        public FOLDERVIEWOPTIONS Options
        {
            // FVO_DEFAULT stands in for "not supported" when IFolderViewOptions is missing.
            get
            {
                if (_options == null)
                {
                    return FOLDERVIEWOPTIONS.FVO_DEFAULT;
                }

                _options.GetFolderViewOptions(out var options);
                return options;
            }

            set
            {
                if (_options == null)
                {
                    return;
                }

                // As with Flags, the mask covers every bit, so the whole option set is replaced.
                _options.SetFolderViewOptions(~FOLDERVIEWOPTIONS.FVO_DEFAULT, value);
            }
        }

        /// <summary>
        /// Gets or sets how many sort columns will be used in grouping.
        /// </summary>
        public int GroupSubsetCount
        {
            get
            {
                if (_view2 == null)
                {
                    return 0;
                }

                _view2.GetGroupSubsetCount(out var count);
                return count;
            }

            set
            {
                if (_view2 == null)
                {
                    return;
                }

                _view2.SetGroupSubsetCount(value);
            }
        }

        /// <summary>
        /// Gets or sets the value to group by. Use null to clear grouping.
        /// </summary>
        public PropertyKey? GroupByKey
        {
            get
            {
                if (_view2 == null)
                {
                    return null;
                }

                // The HRESULT is checked here, unlike most getters, because a view with no
                // grouping may fail this call. Null then covers both "not grouped" and "not
                // supported".
                var result = _view2.GetGroupBy(out var key, out var fAscending);
                if (result.IsError) return null;
                return key;
            }

            set
            {
                if (_view2 == null)
                {
                    return;
                }

                if (value.HasValue)
                {
                    var key = value.Value;
                    // The direction is read back from the current grouping so that changing only
                    // the key keeps the existing ascending/descending choice. With no current
                    // grouping, GroupByDirection is SORT_NONE, which compares unequal to ascending
                    // and so sets descending.
                    _view2.SetGroupBy(ref key, GroupByDirection == SORTDIRECTION.SORT_ASCENDING);
                }
                else
                {
                    // An all-default PropertyKey together with false is how this class clears
                    // grouping. The same pair is used in GroupByDirection.
                    var key = new PropertyKey();
                    _view2.SetGroupBy(ref key, false);
                }
            }
        }

        /// <summary>
        /// Gets whether or not the move operation happens in the same folder.
        /// </summary>
        public bool IsMoveInSameFolder => _view2?.IsMoveInSameFolder().IsOk == true;

        /// <summary>
        /// Gets or sets in which direction the grouping is done, ascending or descending.
        /// </summary>
        public SORTDIRECTION GroupByDirection
        {
            get
            {
                if (_view2 == null)
                {
                    return SORTDIRECTION.SORT_NONE;
                }

                var result = _view2.GetGroupBy(out _, out var fAscending);
                // A failed GetGroupBy is reported as SORT_NONE, the same value used when
                // IFolderView2 is missing.
                if (result.IsError) return SORTDIRECTION.SORT_NONE;
                return fAscending ? SORTDIRECTION.SORT_ASCENDING : SORTDIRECTION.SORT_DESCENDING;
            }

            set
            {
                if (_view2 == null)
                {
                    return;
                }

                // The current key is read first because SetGroupBy always takes key and direction
                // together. Setting a direction is really a re-apply of the existing key.
                var key = GroupByKey;
                // SORT_NONE, or having no key to re-apply, clears grouping completely. Setting a
                // direction on an ungrouped view therefore never creates a grouping.
                if (value != SORTDIRECTION.SORT_NONE
                    && key.HasValue)
                {
                    var k = key.Value;
                    _view2.SetGroupBy(ref k, value == SORTDIRECTION.SORT_ASCENDING);
                }
                else
                {
                    var k = new PropertyKey();
                    _view2.SetGroupBy(ref k, false);
                }
            }
        }

        /// <summary>
        /// Gets how many sort columns are in use.
        /// </summary>
        public int SortColumnCount
        {
            get
            {
                if (_view2 == null)
                {
                    return 0;
                }

                _view2.GetSortColumnCount(out var count);
                return count;
            }
        }

        /// <summary>
        /// Gets the default initial spacing between icons. Use for large and small icon view modes
        /// only. As the end user resizes window columns this size will change and re-arrage all
        /// icons.
        /// </summary>
        public POINT DefaultSpacing
        {
            get
            {
                var point = new POINT();
                // The POINT is passed by ref and starts zeroed. If the call fails, (0,0) is
                // returned with no error raised.
                _view.GetDefaultSpacing(ref point);
                return point;
            }
        }

        /// <summary>
        /// Gets the current spacing between icons. Use for large and small icon view modes only.
        /// </summary>
        public POINT Spacing
        {
            get
            {
                var point = new POINT();
                _view.GetSpacing(ref point);
                return point;
            }
        }

        /// <summary>
        /// Gets the item with the focus.
        /// </summary>
        public Item? FocusedItem
        {
            get
            {
                // A failed lookup, for example when no item has focus, gives null rather than
                // throwing. The index is then resolved through GetItem, which may throw.
                if (_view.GetFocusedItem(out var index).IsError) return null;
                return GetItem(index);
            }
        }

        /// <summary>
        /// Gets The item that is currently marked as a continuous multiple-selection operation.
        /// This is the "anchor."
        /// </summary>
        public Item? SelectionMarkedItem
        {
            get
            {
                if (_view.GetSelectionMarkedItem(out var pidl).IsError) return null;
                // The pidl from the view is handed to GetItem(pidl), whose code is not in this
                // class. Its ownership and release are handled there.
                return GetItem(pidl);
            }
        }

        /// <summary>
        /// Enumerates the selected items.
        /// </summary>
        public IEnumerable<Item> Selection
        {
            get
            {
                if (_view2 == null) return Enumerable.Empty<Item>();
                // The boolean is false, so the view's own selection is returned as is. The
                // Enumerate call defers the item walk until the caller iterates.
                _view2.GetSelection(false, out var array);
                return Enumerate(array);
            }
        }

        /// <summary>
        /// Enumerates the columns used by the sort process.
        /// </summary>
        public IReadOnlyList<SORTCOLUMN> SortColumns => GetSortColumns();

        /// <summary>
        /// Enumerates the items within the folder view.
        /// </summary>
        public IEnumerable<Item> Items => EnumerateItems(SVGIO.SVGIO_FLAG_VIEWORDER);

        private SORTCOLUMN[] GetSortColumns()
        {
            if (_view2 == null)
            {
                return Array.Empty<SORTCOLUMN>();
            }

            // The count is fetched first so the array can be sized exactly. A count of 0 avoids a
            // native call with an empty buffer.
            _view2.GetSortColumnCount(out var count);

            if (count == 0)
            {
                return Array.Empty<SORTCOLUMN>();
            }

            var columns = new SORTCOLUMN[count];

            // The native call fills the caller-allocated array in place. Its HRESULT is not
            // checked, so a failure leaves default SORTCOLUMN entries.
            _view2.GetSortColumns(columns, columns.Length);

            return columns;
        }

        /// <summary>
        /// This is a lazy iterator. The array is read only when the caller iterates, so a change to
        /// the view between the call and the iteration is visible. A null array yields nothing.
        /// </summary>
        internal static IEnumerable<Item> Enumerate(IShellItemArray? array)
        {
            if (array == null)
            {
                yield break;
            }

            array.GetCount(out var count);

            for (var i = 0; i < count; i++)
            {
                array.GetItemAt(i, out var item);
                // Null items and items that Item.FromItem cannot wrap are skipped silently, so the
                // number yielded can be smaller than count.
                if (item != null)
                {
                    var wp = Item.FromItem(item, false);
                    if (wp != null)
                    {
                        yield return wp;
                    }
                }
            }
        }

        /// <summary>
        /// Enumerates the items in the view.
        /// </summary>
        /// <param name="flags">SVGIO flags</param>
        /// <param name="throwOnError">Determines if this method throws an exception if the operation fails.</param>
        public IEnumerable<Item> EnumerateItems(SVGIO flags = SVGIO.SVGIO_FLAG_VIEWORDER, bool throwOnError = true)
        {
            // With throwOnError false, a failed Items call leaves obj null or not an
            // IShellItemArray, and the result is an empty sequence.
            _view.Items(flags, typeof(IShellItemArray).GUID, out var obj).ThrowOnError(throwOnError);
            return Enumerate(obj as IShellItemArray);
        }

        /// <summary>
        /// Invokes a verb on the selected items.
        /// </summary>
        /// <param name="verb">The canonical verb name.</param>
        /// <param name="throwOnError">Determines if this method throws an exception if the operation fails.</param>
        public int InvokeVerbOnSelection(string verb, bool throwOnError = true)
        {
            // The verb is validated before the interface check, so a null verb throws even when
            // throwOnError is false.
            if (verb == null) throw new ArgumentNullException(nameof(verb));
            if (_view2 == null)
            {
                if (throwOnError) throw new NotSupportedException();
                return HRESULT_ERROR_NOT_SUPPORTED;
            }

            return _view2.InvokeVerbOnSelection(verb).ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Gets the item in a folder view that is to be displayed or selected.
        /// </summary>
        /// <param name="startIndex">Starting item index position.</param>
        /// <param name="previous">Determines whether the previous item visible is to be found. If TRUE,
        /// the previous item visible. Otherwise, the next item is visible.</param>
        /// <param name="throwOnError">Determines if this method throws an exception if the operation fails.</param>
        public Item? GetVisibleItem(int startIndex, bool previous, bool throwOnError = true)
        {
            if (_view2 == null)
            {
                if (throwOnError) throw new NotSupportedException();
                return null;
            }

            // startIndex is passed to the native call unchanged. previous selects the search
            // direction.
            var hr = _view2.GetVisibleItem(startIndex, previous, out var pidl);

            if (hr.IsError)
            {
                // ThrowOnError throws only when throwOnError is true. Otherwise the code falls
                // through to return null.
                hr.ThrowOnError(throwOnError);
                return null;
            }

            return GetItem(pidl);
        }

        /// <summary>
        /// Selects the specified items.
        /// </summary>
        /// <param name="pidls">Collection of items to select.</param>
        /// <param name="flags">The selection flags.</param>
        /// <param name="throwOnError">Determines if this method throws an exception if the operation fails.</param>
        public int SelectItems(IEnumerable<Item>? pidls,
            SVSIF flags = SVSIF.SVSI_SELECT,
            bool throwOnError = true)
        {
            // Each Item is projected to its IdList lazily. The overload below materializes them.
            return SelectItems(pidls?.Select(p => p.IdList), flags, throwOnError);
        }

        /// <summary>
        /// Selects the specified items.
        /// </summary>
        /// <param name="pidls">Collection of items to select.</param>
        /// <param name="flags">The selection flags.</param>
        /// <param name="throwOnError">Determines if this method throws an exception if the operation fails.</param>
        public int SelectItems(IEnumerable<ShellItemIdList>? pidls,
            SVSIF flags = SVSIF.SVSI_SELECT,
            bool throwOnError = true)
        {
            // Native copies are collected here so the finally block can release every one,
            // including the copies made before an exception stops the loop.
            var list = new List<IntPtr>();

            try
            {
                foreach (var pidl in pidls ?? Enumerable.Empty<ShellItemIdList>())
                {
                    // CopyToPointer gives a CoTaskMem-allocated pidl owned by this method. The
                    // native select call only reads it, so it must be freed afterwards.
                    list.Add(pidl.CopyToPointer());
                }

                return SelectItems(list, flags, throwOnError);
            }
            finally
            {
                // This runs after the select call returns, so the pidls stay valid for the whole
                // native call. Zero pointers are skipped because nothing was allocated for them.
                foreach (var pidl in list)
                {
                    if (pidl != IntPtr.Zero)
                    {
                        try
                        {
                            Marshal.FreeCoTaskMem(pidl);
                        }
                        catch
                        {
                            // Exceptions are ignored
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects items in a folder view.
        /// </summary>
        /// <param name="pidls">Must be PIDLs relative to the folder of the folder view. If null or empty,
        /// nothing is done.</param>
        /// <param name="flags">The selection flags.</param>
        /// <param name="throwOnError">Determines if this method throws an exception if the operation fails.</param>
        public int SelectItems(IEnumerable<IntPtr>? pidls,
            SVSIF flags = SVSIF.SVSI_SELECT,
            bool throwOnError = true)
        {
            // This overload does not free the caller's pointers. The caller keeps ownership of
            // pidls passed as IntPtr.
            return SelectItems(pidls?.ToArray(), flags, throwOnError);
        }

        private int SelectItems(IntPtr[]? pidls, SVSIF flags, bool throwOnError)
        {
            // A null or empty input returns 0 (S_OK) without touching the view, so an empty
            // selection request never deselects anything.
            if (pidls == null
                || pidls.Length == 0)
            {
                return 0;
            }

            // Null is passed for the positions argument, so items are selected without being
            // moved.
            return _view.SelectAndPositionItems(pidls?.Length ?? 0, pidls, null, flags).ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Deselects all items in the folder view.
        /// </summary>
        /// <param name="throwOnError">Determines if this method throws an exception if the operation fails.</param>
        public int DeselectAllItems(bool throwOnError = true)
        {
            // Index -1 with SVSI_DESELECTOTHERS targets no item and clears the selection of all
            // others, which deselects everything.
            return SelectItem(-1, SVSIF.SVSI_DESELECTOTHERS, throwOnError);
        }

        /// <summary>
        /// Selects, deselects, removes the selection, or sets the focus on an item in the folder view.
        /// </summary>
        /// <param name="index">Index of the item.</param>
        /// <param name="flags">A combination of selection flags.</param>
        /// <param name="throwOnError">Determines if this method throws an exception if the operation fails.</param>
        public int SelectItem(int index, SVSIF flags = SVSIF.SVSI_SELECT, bool throwOnError = true)
        {
            return _view.SelectItem(index, flags).ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Gets the PIDL of a selected item in a folder view.
        /// </summary>
        /// <param name="startIndex">Index to start searching at.</param>
        /// <param name="throwOnError">Determines if this method throws an exception if the operation fails.</param>
        public Item? GetSelectedItem(int startIndex, bool throwOnError = true)
        {
            if (_view2 == null)
            {
                if (throwOnError) throw new NotSupportedException();
                return null;
            }

            var hr = _view2.GetSelectedItem(startIndex, out var pidl);

            if (hr.IsError)
            {
                hr.ThrowOnError(throwOnError);
                return null;
            }

            return GetItem(pidl);
        }

        /// <summary>
        /// Gets the index of the first item that matches specified criteria.
        /// </summary>
        /// <param name="predicate">Specifies the criteria to be matched.</param>
        /// <param name="flags">The SVGIO flags.</param>
        /// <param name="throwOnError">Determines if this method throws an exception if the operation fails.</param>
        /// <returns>A zero-based index of the first item that matches the provided criteria, or -1 if
        /// there is no such item.</returns>
        public int GetItemIndex(Func<Item, bool> predicate,
            SVGIO flags = SVGIO.SVGIO_FLAG_VIEWORDER,
            bool throwOnError = true)
        {
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));

            // With throwOnError false, each failed step below is ignored and the search goes on. A
            // missing array gives -1.
            _view.Items(flags, typeof(IShellItemArray).GUID, out var objItems).ThrowOnError(throwOnError);
            var items = objItems as IShellItemArray;

            if (items == null)
            {
                return -1;
            }

            items.GetCount(out var count).ThrowOnError(throwOnError);

            // The returned index is the position in the array for the given flags. It matches view
            // indices only for SVGIO_FLAG_VIEWORDER, the default.
            for (var i = 0; i < count; i++)
            {
                items.GetItemAt(i, out var item).ThrowOnError(throwOnError);
                if (item != null)
                {
                    // An exception from wrapping an item or from the predicate is swallowed and
                    // the item is skipped. Even with throwOnError true, the predicate's exceptions
                    // are never seen by the caller.
                    try
                    {
                        var wp = Item.FromItem(item, false);
                        if (wp == null) continue;
                        if (predicate(wp))
                        {
                            return i;
                        }
                    }
                    catch
                    {
                        // Ignore invlid items.
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Determines if an item is selected or not.
        /// </summary>
        /// <param name="item">The item to evaluate.</param>
        /// <param name="throwOnError">Determines if this method throws an exception if the operation fails.</param>
        /// <returns>A value that represents the selection state of the item in the folder view.</returns>
        public SVSIF? GetSelectionState(Item item, bool throwOnError = true)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (_view2 == null)
            {
                if (throwOnError) throw new NotSupportedException();
                return null;
            }

            // The pidl wrapper is disposed when the block ends, after the native call that reads
            // it has returned.
            using (var pidl = item.GetPidl(throwOnError))
            {
                var hr = _view2.GetSelectionState(pidl.Pointer, out var state);

                if (hr.IsError)
                {
                    hr.ThrowOnError(throwOnError);
                    return null;
                }

                return state;
            }
        }

        /// <summary>
        /// Gets an item from its zero-based index in the view.
        /// </summary>
        /// <param name="index">The item index.</param>
        /// <param name="throwOnError">Determines if this method throws an exception if the operation fails.</param>
        public Item? GetItem(int index, bool throwOnError = true)
        {
            // IFolderView2 is tried first and yields an IShellItem directly. Its HRESULT is not
            // checked. A failure or a non-IShellItem result falls through to the pidl path below.
            if (_view2 != null)
            {
                _view2.GetItem(index, typeof(IShellItem).GUID, out var item);

                if (item is IShellItem si)
                {
                    return Item.FromItem(si, false);
                }
            }

            // IFolderView.Item returns a pidl owned by the caller. With throwOnError false, a
            // failure leaves it zero and null is returned.
            _view.Item(index, out var pidl).ThrowOnError(throwOnError);

            if (pidl == IntPtr.Zero) return null;

            try
            {
                return Item.FromIDList(pidl, throwOnError);
            }
            finally
            {
                // Freed in finally so the pidl is released even when FromIDList throws. FromIDList
                // must therefore not keep this pointer.
                Marshal.FreeCoTaskMem(pidl);
            }
        }

        /// <summary>
        /// Gets the total number of items in a folder view.
        /// </summary>
        /// <param name="options">Options that determine which items are to be counted.</param>
        /// <param name="throwOnError">Determines if this method throws an exception if the operation fails.</param>
        public int GetItemCount(SVGIO options, bool throwOnError = true)
        {
            // With throwOnError false, a failed call gives whatever the out parameter holds,
            // normally 0, so 0 is ambiguous.
            _view.ItemCount(options, out var count).ThrowOnError(throwOnError);
            return count;
        }

        /// <summary>
        /// Allow or prevent redrawing as items are changed, inserted, or deleted.
        /// </summary>
        /// <param name="redrawOn">TRUE to enable redraw, FALSE to disable redraw.</param>
        /// <param name="throwOnError">Determines if this method throws an exception if the operation fails.</param>
        public int SetRedraw(bool redrawOn, bool throwOnError = true)
        {
            if (_view2 == null)
            {
                if (throwOnError) throw new NotSupportedException();
                return HRESULT_ERROR_NOT_SUPPORTED;
            }

            return _view2.SetRedraw(redrawOn).ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Sets the contents of a status bar or column text control.
        /// </summary>
        /// <param name="type">Identifies the part of the status bar or column to which the text will be written.</param>
        /// <param name="text">The text for the status bar or column.</param>
        /// <param name="throwOnError">Determines if this method throws an exception if the operation fails.</param>
        public int SetText(FVTEXTTYPE type, string text, bool throwOnError = true)
        {
            if (_view2 == null)
            {
                if (throwOnError) throw new NotSupportedException();
                return HRESULT_ERROR_NOT_SUPPORTED;
            }

            return _view2.SetText(type, text).ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Gets the position of an item in a folder view.
        /// </summary>
        /// <param name="item">The item to get the position of.</param>
        /// <param name="throwOnError">Determines if this method throws an exception if the operation fails.</param>
        public POINT? GetItemPosition(Item item, bool throwOnError = true)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            using (var pidl = item.GetPidl(throwOnError))
            {
                var ppt = new POINT();
                // The POINT starts zeroed and is filled in place. The pidl wrapper stays alive
                // until the native call returns.
                var hr = _view.GetItemPosition(pidl.Pointer, ref ppt);

                if (hr.IsError)
                {
                    hr.ThrowOnError(throwOnError);
                    return null;
                }

                return ppt;
            }
        }

        /// <summary>
        /// Starts in-place renaming of the item that has the focus in an Explorer folder view control.
        /// </summary>
        /// <param name="throwOnError">Determines if this method throws an exception if the operation fails.</param>
        public int DoRename(bool throwOnError = true)
        {
            if (_view2 == null)
            {
                if (throwOnError) throw new NotSupportedException();
                return HRESULT_ERROR_NOT_SUPPORTED;
            }

            return _view2.DoRename().ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Sets the sort columns to use in a folder view.
        /// </summary>
        /// <param name="columns">A collection of SORTCOLUMN structures. Use NULL, if specified, hColumns
        /// is ignored. When NULL is passed and the <see cref="FOLDERFLAGS.FWF_SNAPTOGRID"/> flag
        /// was used earlier, the folder will continue sorting the items in the previous order.</param>
        /// <param name="throwOnError">Determines if this method throws an exception if the operation fails.</param>
        public int SetSortColumns(
            IEnumerable<SORTCOLUMN>? columns,
            bool throwOnError = true)
        {
            if (_view2 == null)
            {
                if (throwOnError) throw new NotSupportedException();
                return HRESULT_ERROR_NOT_SUPPORTED;
            }

            // Null passes a null array with a count of 0 to the native call. This is the case the
            // parameter docs describe.
            if (columns == null)
            {
                return _view2.SetSortColumns(null, 0).ThrowOnError(throwOnError);
            }
            else
            {
                // The enumerable is materialized so the native call gets a contiguous array and an
                // exact length. An empty input sends a zero-length array, not null.
                var array = columns.ToArray();
                return _view2.SetSortColumns(array, array.Length).ThrowOnError(throwOnError);
            }
        }

        /// <inheritdoc/>
        public override string ToString() => ViewMode.ToString();
    }
