/*
 * Declares the managed view of the shell folder view's extended COM interface, which callers use
 * to read and change a view's mode, items, selection, grouping, sorting, per-item properties and
 * folder flags. The runtime dispatches each call by vtable slot, so the methods below must keep
 * their declared order, with none inserted or removed. PreserveSig on every method means a failure
 * comes back as an HRESULT value rather than an exception, so each caller must test it. An
 * interface requested through a riid and out object pair arrives as a runtime wrapper, which the
 * caller casts to the type it asked for.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace ShellN
{
    // https://learn.microsoft.com/en-us/windows/win32/api/shobjidl_core/nn-shobjidl_core-ifolderview2
    [ComImport, Guid("1af3a467-214f-4298-908e-06b03e0b39f9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFolderView2 : IFolderView
    {
        [PreserveSig]
        HRESULT GetCurrentViewMode(out FOLDERVIEWMODE pViewMode);
        [PreserveSig]
        HRESULT SetCurrentViewMode(FOLDERVIEWMODE ViewMode);
        /// <summary>
        /// The Guid is sent as a pointer to the interface id, and the returned object implements
        /// that interface only when the HRESULT reports success.
        /// </summary>
        [PreserveSig]
        HRESULT GetFolder([MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
        /// <summary>
        /// The item id list comes back as a raw pointer that the marshaller neither tracks nor
        /// frees, so its lifetime is left to the caller.
        /// </summary>
        [PreserveSig]
        HRESULT Item(Int32 iItemIndex, out IntPtr ppidl);
        [PreserveSig]
        HRESULT ItemCount(SVGIO uFlags, out Int32 pcItems);
        [PreserveSig]
        HRESULT Items(SVGIO uFlags, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
        [PreserveSig]
        HRESULT GetSelectionMarkedItem(out Int32 piItem);
        [PreserveSig]
        HRESULT GetFocusedItem(out Int32 piItem);
        [PreserveSig]
        HRESULT GetItemPosition(IntPtr pidl, ref POINT ppt);
        [PreserveSig]
        HRESULT GetSpacing(ref POINT ppt);
        [PreserveSig]
        HRESULT GetDefaultSpacing(ref POINT ppt);
        /// <summary>
        /// The answer is carried by the HRESULT itself, and PreserveSig lets the caller read a
        /// success code other than S_OK.
        /// </summary>
        [PreserveSig]
        HRESULT GetAutoArrange();
        [PreserveSig]
        HRESULT SelectItem(Int32 iItem, SVSIF dwFlags);
        /// <summary>
        /// SizeParamIndex 0 ties both arrays to cidl, so apidl and apt must each hold cidl entries;
        /// for three items, pass cidl 3 with three pointers and three points.
        /// </summary>
        [PreserveSig]
        HRESULT SelectAndPositionItems(Int32 cidl, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[] apidl, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] POINT[] apt, SVSIF dwFlags);
        [PreserveSig]
        HRESULT SetGroupBy(ref PropertyKey key, Boolean fAscending);
        [PreserveSig]
        HRESULT GetGroupBy(out PropertyKey pkey, out Boolean pfAscending);
        [PreserveSig]
        HRESULT SetViewProperty(IntPtr pidl, ref PropertyKey propkey, [In] PropVariant propvar);
        [PreserveSig]
        HRESULT GetViewProperty(IntPtr pidl, ref PropertyKey propkey, [In, Out] PropVariant ppropvar);
        [PreserveSig]
        HRESULT SetTileViewProperties(IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] String pszPropList);
        [PreserveSig]
        HRESULT SetExtendedTileViewProperties(IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] String pszPropList);
        [PreserveSig]
        HRESULT SetText(FVTEXTTYPE iType, [MarshalAs(UnmanagedType.LPWStr)] String pwszText);
        /// <summary>
        /// Only flag bits present in dwMask are changed, each taking its value from dwFlags.
        /// </summary>
        [PreserveSig]
        HRESULT SetCurrentFolderFlags(FOLDERFLAGS dwMask, FOLDERFLAGS dwFlags);
        [PreserveSig]
        HRESULT GetCurrentFolderFlags(out FOLDERFLAGS pdwFlags);
        [PreserveSig]
        HRESULT GetSortColumnCount(out Int32 pcColumns);
        [PreserveSig]
        HRESULT SetSortColumns([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] SORTCOLUMN[] rgSortColumns, Int32 cColumns);
        /// <summary>
        /// The caller allocates the array, typically sized from GetSortColumnCount, and the Out
        /// marshalling copies the native entries back into it.
        /// </summary>
        [PreserveSig]
        HRESULT GetSortColumns([MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1), Out] SORTCOLUMN[] rgSortColumns, Int32 cColumns);
        [PreserveSig]
        HRESULT GetItem(int iItem, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
        [PreserveSig]
        HRESULT GetVisibleItem(Int32 iStart, Boolean fPrevious, out Int32 piItem);
        [PreserveSig]
        HRESULT GetSelectedItem(Int32 iStart, out Int32 piItem);
        [PreserveSig]
        HRESULT GetSelection(Boolean fNoneImpliesFolder, out IShellItemArray ppsia);
        [PreserveSig]
        HRESULT GetSelectionState(IntPtr pidl, out SVSIF pdwFlags);
        /// <summary>
        /// Unlike the other string parameters here, the verb is marshalled as an ANSI string.
        /// </summary>
        [PreserveSig]
        HRESULT InvokeVerbOnSelection([MarshalAs(UnmanagedType.LPStr)] String pszVerb);
        [PreserveSig]
        HRESULT SetViewModeAndIconSize(FOLDERVIEWMODE uViewMode, Int32 iImageSize);
        [PreserveSig]
        HRESULT GetViewModeAndIconSize(out FOLDERVIEWMODE puViewMode, out Int32 piImageSize);
        [PreserveSig]
        HRESULT SetGroupSubsetCount(Int32 cVisibleRows);
        [PreserveSig]
        HRESULT GetGroupSubsetCount(out Int32 pcVisibleRows);
        [PreserveSig]
        HRESULT SetRedraw(Boolean fRedrawOn);
        [PreserveSig]
        HRESULT IsMoveInSameFolder();
        [PreserveSig]
        HRESULT DoRename();
    }
}
