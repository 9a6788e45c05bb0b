/*
 * Declares the COM interfaces this code uses to drive Windows Shell objects: an Explorer browser
 * control and its event sink, context menus, item and ID-list enumerators, column and pane
 * settings, bind data, folder views, placeholders and folder types. Every interface is
 * IUnknown-based, so the runtime calls methods purely by vtable slot, and member order must match
 * the native layout exactly. Every method is PreserveSig, so a failure comes back as the returned
 * HRESULT and no exception is thrown; callers must check each result themselves.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;
using callback.ZenteVan.Core;

namespace ShellN
{
    /// <summary>
    /// Declared IUnknown-based rather than dispatch-based, so the four members below take the
    /// vtable slots right after IUnknown and are called directly, not through late binding.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00020400-0000-0000-C000-000000000046")]
    internal interface IDispatch
    {
        [PreserveSig]
        HRESULT GetTypeInfoCount(out int pctinfo);
        [PreserveSig]
        HRESULT GetTypeInfo(int iTInfo, int lcid, out System.Runtime.InteropServices.ComTypes.ITypeInfo ppTInfo);
        /// <summary>
        /// SizeParamIndex 2 ties both arrays to cNames, so the caller must allocate rgDispId with
        /// at least cNames elements before the call; with cNames 3, three IDs are written back.
        /// </summary>
        [PreserveSig]
        HRESULT GetIDsOfNames([MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr, SizeParamIndex = 2)] string[] names, int cNames, int lcid, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] int[] rgDispId);
        /// <summary>
        /// The result, exception info and argument-error slots are raw pointers, so the caller owns
        /// that memory and can pass IntPtr.Zero for any slot it does not need.
        /// </summary>
        [PreserveSig]
        HRESULT Invoke(int dispIdMember, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, int lcid, System.Runtime.InteropServices.ComTypes.INVOKEKIND wFlags, ref System.Runtime.InteropServices.ComTypes.DISPPARAMS pDispParams, IntPtr  pvarResult, IntPtr pExcepInfo, IntPtr  puArgErr);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("dfd3b6b5-c10c-4be9-85f6-a66969f402f6")]
    interface IExplorerBrowser
    {
        /// <summary>
        /// pfs is a raw pointer, so folder settings can be left out here and applied later through
        /// SetFolderSettings.
        /// </summary>
        [PreserveSig]
        HRESULT Initialize(IntPtr hwndParent, ref RECT prc, IntPtr pfs);
        [PreserveSig]
        HRESULT Destroy ();
        /// <summary>
        /// Unlike Initialize, the rectangle is passed by value, and phdwp is a raw handle the
        /// caller may leave as zero.
        /// </summary>
        [PreserveSig]
        HRESULT SetRect(IntPtr phdwp, RECT rcBrowser);
        [PreserveSig]
        HRESULT SetPropertyBag(
        [MarshalAs(UnmanagedType.LPWStr)] string pszPropertyBag);
        [PreserveSig]
        HRESULT SetEmptyText(
        [MarshalAs(UnmanagedType.LPWStr)] string pszEmptyText);
        [PreserveSig]
        HRESULT SetFolderSettings(ref FOLDERSETTINGS pfs);
        /// <summary>
        /// The cookie written to pdwCookie is the only handle to this registration, so it must be
        /// kept and passed unchanged to Unadvise.
        /// </summary>
        [PreserveSig]
        HRESULT Advise(
            [MarshalAs(UnmanagedType.Interface)] 
            IExplorerBrowserEvents psbe,
            out uint pdwCookie);
        [PreserveSig]
        HRESULT Unadvise(uint dwCookie);
        [PreserveSig]
        HRESULT SetOptions(EXPLORER_BROWSER_OPTIONS dwFlag);
        [PreserveSig]
        HRESULT GetOptions(out EXPLORER_BROWSER_OPTIONS pdwFlag);
        [PreserveSig]
        HRESULT BrowseToIDList(
        IntPtr pidl, 
        SBSP uFlags);
        [PreserveSig]
        HRESULT BrowseToObject(
        [MarshalAs(UnmanagedType.IUnknown)] 
        object punk, 
        SBSP uFlags);
        [PreserveSig]
        HRESULT FillFromObject(
        [MarshalAs(UnmanagedType.IUnknown)] 
        object punk, 
        EXPLORER_BROWSER_FILL_FLAGS dwFlags);
        [PreserveSig]
        HRESULT RemoveAll();
        /// <summary>
        /// riid is marshalled as a pointer to the GUID, and the view comes back as a plain IUnknown
        /// object that the caller casts to the interface it asked for.
        /// </summary>
        [PreserveSig]
        HRESULT GetCurrentView(
        [MarshalAs(UnmanagedType.LPStruct)] 
        Guid riid, 
        [MarshalAs(UnmanagedType.IUnknown)] 
        out object ppv);
    }

    /// <summary>
    /// The sink passed to IExplorerBrowser.Advise; the browser calls these members during
    /// navigation, and each returns an HRESULT to the browser.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("361bbdc7-e6ee-4e13-be58-58e2240c810f")]
    interface IExplorerBrowserEvents
    {
        [PreserveSig]
        HRESULT OnNavigationPending(IntPtr pidlFolder);
        [PreserveSig]
        HRESULT OnViewCreated(IShellView psv);
        [PreserveSig]
        HRESULT OnNavigationComplete(IntPtr pidlFolder);
        [PreserveSig]
        HRESULT OnNavigationFailed(IntPtr pidlFolder);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214e4-0000-0000-c000-000000000046")]
    interface IContextMenu
    {
        /// <summary>
        /// Command IDs the menu adds must fall in the range idCmdFirst to idCmdLast, so the caller
        /// can map a chosen ID back to this handler by subtracting idCmdFirst.
        /// </summary>
        [PreserveSig]
        HRESULT QueryContextMenu(
        IntPtr hmenu,
        Int32 indexMenu,
        Int32 idCmdFirst,
        Int32 idCmdLast,
        CMF uFlags);
        [PreserveSig]
        HRESULT InvokeCommand(
        ref CMINVOKECOMMANDINFOEX pici);
        /// <summary>
        /// pszName is an unmanaged buffer the caller allocates with room for cchMax characters;
        /// nothing is marshalled back automatically.
        /// </summary>
        [PreserveSig]
        HRESULT GetCommandString(
        IntPtr idCmd,
        Int32 uType,
        IntPtr pReserved,
        IntPtr pszName,
        Int32 cchMax);
    }

    /// <summary>
    /// An IUnknown-based interop interface does not inherit its base's vtable slots, so the base
    /// members are declared again with new, in native order, ahead of HandleMenuMsg.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214f4-0000-0000-c000-000000000046")]
    interface IContextMenu2 : IContextMenu
    {
    
        [PreserveSig]
        new HRESULT QueryContextMenu(
        IntPtr hmenu,
        Int32 indexMenu,
        Int32 idCmdFirst,
        Int32 idCmdLast,
        CMF uFlags);
        [PreserveSig]
        new HRESULT InvokeCommand(
        ref CMINVOKECOMMANDINFOEX pici);
        [PreserveSig]
        new HRESULT GetCommandString(
        IntPtr idCmd,
        Int32 uType,
        IntPtr pReserved,
        IntPtr pszName,
        Int32 cchMax);
        [PreserveSig]
        HRESULT HandleMenuMsg(
        Int32 uMsg,
        IntPtr wParam,
        IntPtr lParam);
    }

    /// <summary>
    /// Repeats all IContextMenu2 members in order before adding HandleMenuMsg2, keeping the vtable
    /// aligned.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("bcfce0a0-ec17-11d0-8d10-00a0c90f2719")]
    interface IContextMenu3 : IContextMenu2
    {
        [PreserveSig]
        new HRESULT QueryContextMenu(
        IntPtr hmenu,
        Int32 indexMenu,
        Int32 idCmdFirst,
        Int32 idCmdLast,
        CMF uFlags);
        [PreserveSig]
        new HRESULT InvokeCommand(
        ref CMINVOKECOMMANDINFOEX pici);
        [PreserveSig]
        new HRESULT GetCommandString(
        IntPtr idCmd,
        Int32 uType,
        IntPtr pReserved,
        IntPtr pszName,
        Int32 cchMax);
        [PreserveSig]
        new HRESULT HandleMenuMsg(
        Int32 uMsg,
        IntPtr wParam,
        IntPtr lParam);
        [PreserveSig]
        HRESULT HandleMenuMsg2(
        Int32 uMsg,
        IntPtr wParam,
        IntPtr lParam,
        out IntPtr plResult);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("000214f2-0000-0000-c000-000000000046")]
    interface IEnumIDList
    {
        /// <summary>
        /// rgelt must have room for celt entries. pceltFetched is a raw pointer, so the caller
        /// supplies the address that receives the fetched count.
        /// </summary>
        [PreserveSig]
        HRESULT Next(
            int celt,
            [In, Out, MarshalAs(UnmanagedType.LPArray)] nint[] rgelt,
            nint pceltFetched);
        [PreserveSig]
        HRESULT Skip(
        Int32 celt);
        [PreserveSig]
        HRESULT Reset();
        [PreserveSig]
        HRESULT Clone(
        out IEnumIDList ppenum);
    }

    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("d8ec27bb-3f3b-4042-b10a-4acfd924d453")]
    interface IColumnManager
    {
        [PreserveSig]
        HRESULT SetColumnInfo(
        ref PropertyKey propkey,
        ref CM_COLUMNINFO pcmci);
        [PreserveSig]
        HRESULT GetColumnInfo(
        ref PropertyKey propkey,
        ref CM_COLUMNINFO pcmci);
        /// <summary>
        /// Pass the same flags here and to GetColumns, so the array sized from this count matches
        /// what GetColumns fills.
        /// </summary>
        [PreserveSig]
        HRESULT GetColumnCount(
        CM_ENUM_FLAGS dwFlags,
        [Out] out int puCount);
        /// <summary>
        /// SizeParamIndex 2 sizes rgkeyOrder by cColumns; the caller allocates it, and the keys are
        /// written back into it.
        /// </summary>
        [PreserveSig]
        HRESULT GetColumns(
        CM_ENUM_FLAGS dwFlags,
        [Out, In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=2)] PropertyKey[] rgkeyOrder,
        int cColumns);
        /// <summary>
        /// cVisible gives both the array length and the number of columns shown; with three keys,
        /// pass 3.
        /// </summary>
        [PreserveSig]
        HRESULT SetColumns(
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=1)] PropertyKey[] rgkeyOrder,
        int cVisible);
    }

    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("e07010ec-bc17-44c0-97b0-46c7c95b9edc")]
    interface IExplorerPaneVisibility
    {
        /// <summary>
        /// ep is marshalled as a pointer to the pane GUID, and the pane's state comes back in peps.
        /// </summary>
        [PreserveSig]
        HRESULT GetPaneState(
            [MarshalAs(UnmanagedType.LPStruct)] Guid ep,
            out EXPLORERPANESTATE peps);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("70629033-e363-4a28-a567-0db78006e6d7")]
    interface IEnumShellItems
    {
        /// <summary>
        /// rgelt is declared as a single out item, which fits a request with celt of 1;
        /// pceltFetched reports how many items came back.
        /// </summary>
        [PreserveSig]
        HRESULT Next(
        int celt,
        [Out] out IShellItem rgelt,
        [Out] out int pceltFetched);
        [PreserveSig]
        HRESULT Skip(
        Int32 celt);
        [PreserveSig]
        HRESULT Reset();
        [PreserveSig]
        HRESULT Clone(
        out IEnumShellItems ppenum);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("0811aebe-0b87-4c54-9e72-548cf649016b")]
    interface IContextMenuSite
    {
        /// <summary>
        /// The point is passed by value, and the menu object goes across as a bare IUnknown for the
        /// site to query.
        /// </summary>
        [PreserveSig]
        HRESULT DoContextMenuPopup(
        [MarshalAs(UnmanagedType.IUnknown)] 
        object punkContextMenu, 
        CMF fFlags, 
        POINT pt);
    }

    [ComImport, GuidAttribute("01E18D10-4D8B-11d2-855D-006008059367"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    interface IFileSystemBindData
    {
        /// <summary>
        /// Both members pass WIN32_FIND_DATA by reference, so GetFindData fills a structure the
        /// caller already owns.
        /// </summary>
        [PreserveSig]
        HRESULT SetFindData(ref WIN32_FIND_DATA pfd);
        [PreserveSig]
        HRESULT GetFindData(ref WIN32_FIND_DATA pfd);
    }

    /// <summary>
    /// Redeclares the two base members first so that the file ID and junction CLSID members land in
    /// the correct vtable slots.
    /// </summary>
    [ComImport, GuidAttribute("3acf075f-71db-4afa-81F0-3fc4fdf2a5b8"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    interface IFileSystemBindData2 : IFileSystemBindData
    {
        [PreserveSig]
        new HRESULT SetFindData(ref WIN32_FIND_DATA pfd);
        [PreserveSig]
        new HRESULT GetFindData(ref WIN32_FIND_DATA pfd);
        [PreserveSig]
        HRESULT SetFileID(UInt64 liFileID);
        [PreserveSig]
        HRESULT GetFileID([Out] out UInt64 pliFileID);
        [PreserveSig]
        HRESULT SetJunctionCLSID([MarshalAs(UnmanagedType.LPStruct)] Guid clsid);
        [PreserveSig]
        HRESULT GetJunctionCLSID([Out] out Guid pclsid);
    }

    [ComImport, GuidAttribute("cde725b0-ccc9-4519-917e-325d72fab4ce"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    interface IFolderView
    {
        [PreserveSig]
        HRESULT GetCurrentViewMode(
        [Out] out FOLDERVIEWMODE pViewMode);
        [PreserveSig]
        HRESULT SetCurrentViewMode(
        FOLDERVIEWMODE ViewMode);
        [PreserveSig]
        HRESULT GetFolder(
        [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid, 
        [Out, MarshalAs(UnmanagedType.IUnknown)] out object ppv);
        /// <summary>
        /// iItemIndex is the view's item index, and ppidl receives a raw ID list pointer for that
        /// item.
        /// </summary>
        [PreserveSig]
        HRESULT Item(
        int iItemIndex,
        [Out] out IntPtr ppidl);
        [PreserveSig]
        HRESULT ItemCount(
        SVGIO uFlags,
        [Out] out int pcItems);
        /// <summary>
        /// uFlags picks which items are returned, such as all items or only the selection, and the
        /// collection is returned as IUnknown for the caller to cast to riid.
        /// </summary>
        [PreserveSig]
        HRESULT Items(
        SVGIO uFlags,
        [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid, 
        [Out, MarshalAs(UnmanagedType.IUnknown)] out object ppv);
        [PreserveSig]
        HRESULT GetSelectionMarkedItem(
        [Out] out int piItem);
        [PreserveSig]
        HRESULT GetFocusedItem(
        [Out] out int piItem);
        [PreserveSig]
        HRESULT GetItemPosition(
        IntPtr pidl,
        ref POINT ppt);
        [PreserveSig]
        HRESULT GetSpacing(
        ref POINT ppt);
        [PreserveSig]
        HRESULT GetDefaultSpacing(
        ref POINT ppt);
        [PreserveSig]
        HRESULT GetAutoArrange();
        [PreserveSig]
        HRESULT SelectItem(
        int iItem,
        SVSIF dwFlags);
        /// <summary>
        /// Both arrays are sized by cidl, so apidl and apt must have the same length, and entries
        /// are matched by index.
        /// </summary>
        [PreserveSig]
        HRESULT SelectAndPositionItems(
        int cidl,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[] apidl,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] POINT[] apt,
        SVSIF dwFlags);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("4d947a6d-e807-424c-94b0-a5d005fa4dcc")]
    interface IFilePlaceholder
    {
        [PreserveSig]
        HRESULT GetPlaceholderStates(
            out PLACEHOLDER_STATES states);
        /// <summary>
        /// The async members take an IFilePlaceholderCallback, and each WithQos variant takes the
        /// same arguments plus an IQosRecorder.
        /// </summary>
        [PreserveSig]
        HRESULT SetPlaceholderStatesAsync(
            PLACEHOLDER_STATES state1,
            PLACEHOLDER_STATES state2,
            IFilePlaceholderCallback callback);
        [PreserveSig]
        HRESULT SetPlaceholderStatesAsyncWithQos(
            PLACEHOLDER_STATES state1,
            PLACEHOLDER_STATES state2,
            IFilePlaceholderCallback callback,
            IQosRecorder recorder);
        [PreserveSig]
        HRESULT OpenPrimaryStreamAsync(
        FILE_PLACEHOLDER_STREAM_HANDLER hander,
        FILE_PLACEHOLDER_OPEN_OPTION options,
        uint i,
        IFilePlaceholderCallback callback);
        [PreserveSig]
        HRESULT OpenPrimaryStreamAsyncWithQos(
        FILE_PLACEHOLDER_STREAM_HANDLER handler,
        FILE_PLACEHOLDER_OPEN_OPTION options,
        uint i,
        IFilePlaceholderCallback callback,
        IQosRecorder recorder);
        [PreserveSig]
        HRESULT GetExtrinsicPropertyStore(
            out IPropertyStore store);
        /// <summary>
        /// name is passed as a null-terminated UTF-16 string alongside the save option.
        /// </summary>
        [PreserveSig]
        HRESULT Save(
            [MarshalAs(UnmanagedType.LPWStr)] string name,
            PLACEHOLDER_SAVE_OPTION option);
        [PreserveSig]
        HRESULT ClearPrimaryStream();
        [PreserveSig]
        HRESULT PopulateFolder();
    }

    [ComImport, Guid("3bbe1335-5937-4ba2-b42e-93fc3d6227d9"),
     InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    interface IFilePlaceholderCallback
    {
        /// <summary>
        /// Each member returns an HRESULT to the caller on the placeholder side, and the completion
        /// members receive the operation's own HRESULT as hr.
        /// </summary>
        [PreserveSig]
        HRESULT ShouldContinue();
        [PreserveSig]
        HRESULT OnProgress(ulong total, ulong progress);
        [PreserveSig]
        HRESULT OnComplete(HRESULT hr);
        [PreserveSig]
        HRESULT OnCompleteWithResult(HRESULT hr, [MarshalAs(UnmanagedType.IUnknown)] object result);
        [PreserveSig]
        HRESULT OnCompleteForThumbnail(HRESULT hr, uint ui1, uint ui2);
    };

    [ComImport, Guid("053B4A86-0DC9-40A3-B7ED-BC6A2E951F48"),
     InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
    interface IFolderType
    {
        /// <summary>
        /// The folder type comes back as a GUID in pTypeId.
        /// </summary>
        [PreserveSig]
        HRESULT GetFolderType (out Guid pTypeId);
    }

}
