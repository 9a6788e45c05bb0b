/*
 * Declares managed views of Windows Shell and OLE COM interfaces so the program can call shell
 * objects through runtime wrappers. Each interface is ComImport with an IUnknown-based layout, so
 * the runtime binds methods to vtable slots in declaration order after QueryInterface, AddRef and
 * Release; reordering, inserting or removing a method shifts every later slot. Every method is
 * PreserveSig, so failure codes come back as return values instead of exceptions, and callers must
 * check them. Derived interfaces redeclare inherited methods with new because interop does not
 * carry base members into a derived vtable. Item ID lists, handles and buffers travel as raw nint,
 * leaving their lifetime to the code that uses these declarations.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Drawing.Imaging;
using System.Security;
using System.Security.Permissions;

using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsShell;
using callback.ZenteVan.Core.WindowsPropertySystem;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;
using STATSTG = callback.ZenteVan.Core.WindowsShell.STATSTG;

namespace ShellN
{
    #region Shell Interfaces
    /// <summary>
    /// Only the interface ID and the slot order tie this declaration to the native object, so a
    /// QueryInterface for this ID must succeed before either method can be called.
    /// </summary>
    [ComImport, Guid("00000000-0000-0000-0000-000000000000"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface INavigatingView
    {
        [PreserveSig]
        HRESULT NavigateToIDList(nint pidl);
        /// <summary>
        /// Returns a raw int rather than HRESULT, so callers compare the numeric code themselves.
        /// </summary>
        [PreserveSig]
        int EqualsViewIDList(nint pidl);
    }

    [ComImport(), Guid("24D16EE5-10F5-4DE3-8766-D23779BA7A6D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface INewItemAdvisor
    {
        [PreserveSig]
        HRESULT IsTypeSupported(string type);
        [PreserveSig]
        HRESULT GetPropertiesToApply(IPropertyStore store, Guid riid, out object ppv);
        /// <summary>
        /// Read childPidl only after the returned HRESULT reports success, since on failure the out
        /// value is not guaranteed to be set.
        /// </summary>
        [PreserveSig]
        HRESULT CreateNewIDList(string name, nint pidl, out nint childPidl);
    }

    [ComImport, Guid("dcb07fdc-3bb5-451c-90be-966644fed7b0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface INewMenuClient
    {
        [PreserveSig]
        HRESULT IncludeItems(out NMCII_FLAGS pflags);

        [PreserveSig]
        HRESULT SelectAndEditItem(nint pidlItem, NMCSAEI_FLAGS flags);
    }

    [ComImport, Guid("fc4801a3-2ba9-11cf-a229-00aa003d7352"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IObjectWithSite
    {
        /// <summary>
        /// Passing null conventionally lets the object drop its reference to the current site.
        /// </summary>
        [PreserveSig]
        HRESULT SetSite([MarshalAs(UnmanagedType.IUnknown)] object pUnkSite);

        /// <summary>
        /// The site comes back as a raw interface pointer for riid, so the caller owns that
        /// reference and must release it.
        /// </summary>
        [PreserveSig]
        HRESULT GetSite(
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            out nint ppvSite);
    }

    [ComImport, Guid("b722bccb-4e68-101b-a2bc-00aa00404770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleCommandTarget
    {
        /// <summary>
        /// SizeParamIndex = 1 points at cCmds, so with cCmds = 3 the marshaler copies three OLECMD
        /// entries to native code and, because of In and Out, copies their status fields back into
        /// the same array.
        /// </summary>
        [PreserveSig]
        HRESULT QueryStatus(
            [MarshalAs(UnmanagedType.LPStruct)] Guid pguidCmdGroup,
            int cCmds,
            [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] OLECMD[] prgCmds,
            ref OLECMDTEXT pCmdText);

        /// <summary>
        /// pvaIn and pvaOut are marshaled as VARIANT pointers, and a null object becomes an empty
        /// VARIANT rather than a null pointer.
        /// </summary>
        [PreserveSig]
        HRESULT Exec(
            [MarshalAs(UnmanagedType.LPStruct)] Guid pguidCmdGroup,
            int nCmdID,
            OLECMDEXECOPT nCmdExecOpt,
            ref object pvaIn,
            ref object pvaOut);
    }

    /// <summary>
    /// Shares IOleCommandTarget's interface ID and slot order but takes pCmdText and pvaIn as
    /// IntPtr, so callers can pass IntPtr.Zero where the ref forms always pass an address.
    /// </summary>
    [ComImport(), Guid("b722bccb-4e68-101b-a2bc-00aa00404770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleCommandTargetPtr
    {
        [PreserveSig]
        HRESULT QueryStatus(
                            [MarshalAs(UnmanagedType.LPStruct)] Guid pguidCmdGroup,
                            int cCmds,
                            [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] OLECMD[] prgCmds,
                            IntPtr pCmdText);

        [PreserveSig]
        HRESULT Exec(
                            [MarshalAs(UnmanagedType.LPStruct)] Guid pguidCmdGroup,
                                    int nCmdID,
                                    OLECMDEXECOPT nCmdExecOpt,
                                    IntPtr pvaIn,
                            ref object pvaOut);

    }

    [ComImport, Guid("00000114-0000-0000-c000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IOleWindow
    {
        /// <summary>
        /// The handle is a raw nint, and the caller gets no ownership of the window.
        /// </summary>
        [PreserveSig]
        HRESULT GetWindow(out nint phwnd);

        [PreserveSig]
        HRESULT ContextSensitiveHelp(bool fEnterMode);
    }

    [ComImport, Guid("b3a4b685-b685-4805-99d9-5dead2873236"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IParentAndItem
    {
        [PreserveSig]
        HRESULT SetParentAndItem(nint pidlParent,
                                 IShellFolder psf,
                                 nint pidlChild);
        [PreserveSig]
        HRESULT GetParentAndItem(nint ppidlParent,
                                 out IShellFolder ppsf,
                                 out nint ppidlChild);
    }

    [ComImport, Guid("0000010c-0000-0000-c000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPersist
    {
        [PreserveSig]
        HRESULT GetClassID(out Guid pClassID);
    }

    /// <summary>
    /// GetClassID is redeclared with new so it keeps the first slot after IUnknown; without it,
    /// interop would put IsDirty there and every later call would land one slot off.
    /// </summary>
    [ComImport, Guid("0000010b-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPersistFile : IPersist
    {
        [PreserveSig]
        new HRESULT GetClassID(out Guid pClassID);

        /// <summary>
        /// Returns the raw code: 0 (S_OK) when the object changed since its last save and 1
        /// (S_FALSE) when it did not, so a plain int comparison separates the two success cases.
        /// </summary>
        [PreserveSig]
        int IsDirty();

        [PreserveSig]
        HRESULT Load(
            [MarshalAs(UnmanagedType.LPWStr)] string pszFileName,
            STGM dwMode);

        /// <summary>
        /// A null pszFileName saves to the current file, and fRemember decides whether a new name
        /// becomes the current one.
        /// </summary>
        [PreserveSig]
        HRESULT Save(
            [MarshalAs(UnmanagedType.LPWStr)] string pszFileName,
            bool fRemember);

        [PreserveSig]
        void SaveCompleted(
            [MarshalAs(UnmanagedType.LPWStr)] string pszFileName);

        /// <summary>
        /// The native LPWStr buffer is copied into a managed string and then freed by the marshaler
        /// with CoTaskMemFree.
        /// </summary>
        [PreserveSig]
        HRESULT GetCurFile(
            [MarshalAs(UnmanagedType.LPWStr)] out string ppszFileName);
    }

    [ComImport, Guid("000214ea-0000-0000-c000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPersistFolder : IPersist
    {
        [PreserveSig]
        new HRESULT GetClassID(out Guid pClassID);

        [PreserveSig]
        HRESULT Initialize(nint pidl);
    }

    /// <summary>
    /// Repeats both IPersistFolder methods with new in the same order, so GetCurFolder stays the
    /// third method after IUnknown.
    /// </summary>
    [ComImport, Guid("1ac3d9f0-175c-11d1-95be-00609797ea4f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPersistFolder2 : IPersistFolder
    {
        [PreserveSig]
        new HRESULT GetClassID(out Guid pClassID);

        [PreserveSig]
        new HRESULT Initialize(nint pidl);

        [PreserveSig]
        HRESULT GetCurFolder(out nint ppidl);
    }

    /// <summary>
    /// A host passes the parent window and rectangle through SetWindow, updates the rectangle with
    /// SetRect on resize, renders with DoPreview and calls Unload to release the previewed content.
    /// </summary>
    [ComImport, Guid("8895b1c6-b41f-4c1c-a562-0d564250836f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPreviewHandler
    {
        [PreserveSig]
        HRESULT SetWindow(nint hwnd, ref RECT prc);

        [PreserveSig]
        HRESULT SetRect(ref RECT prc);

        [PreserveSig]
        HRESULT DoPreview();

        [PreserveSig]
        HRESULT Unload();

        [PreserveSig]
        HRESULT SetFocus();

        [PreserveSig]
        HRESULT QueryFocus(nint phwnd);

        [PreserveSig]
        HRESULT TranslateAcceleratorW(ref MSG pmsg);
    }

    [ComImport, Guid("fec87aaf-35f9-447a-adb7-20234491401a"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPreviewHandlerFrame
    {
        [PreserveSig]
        HRESULT GetWindowContext(out PREVIEWHANDLERFRAMEINFO pinfo);

        [PreserveSig]
        HRESULT TranslateAcceleratorW(ref MSG pmsg);
    }

    [ComImport, Guid("196bf9a5-b346-4ef0-aa1e-5dcdb76768b1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPreviewHandlerVisuals
    {
        /// <summary>
        /// Colors are COLORREF values laid out as 0x00BBGGRR, so pure red is 0x000000FF.
        /// </summary>
        [PreserveSig]
        HRESULT SetBackgroundColor(int color);

        [PreserveSig]
        HRESULT SetFont(ref LOGFONT plf);

        [PreserveSig]
        HRESULT SetTextColor(int color);
    }

    [ComImport, Guid("886d8eeb-8cf2-4446-8d02-cdba1dbdcf99"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPropertyStore
    {
        [PreserveSig]
        HRESULT GetCount(out int cProps);

        /// <summary>
        /// Valid indexes run from 0 to the GetCount result minus one; with a count of 4, indexes 0
        /// through 3 each yield a key.
        /// </summary>
        [PreserveSig]
        HRESULT GetAt(int iProp, out PropertyKey pkey);

        [PreserveSig]
        HRESULT GetValue(ref PropertyKey key, [Out] PropVariant pv);

        [PreserveSig]
        HRESULT SetValue(ref PropertyKey key, PropVariant propvar);

        /// <summary>
        /// Values written through SetValue are held by the store until Commit persists them.
        /// </summary>
        [PreserveSig]
        HRESULT Commit();
    }

    [ComImport, Guid("1b4a6cd1-9a58-4194-a596-84a787caf9eb"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IQosRecorder
    {
        /// <summary>
        /// These four methods are PreserveSig, so the declared HRESULT return is the call status
        /// returned by native code.
        /// </summary>
        [PreserveSig]
        HRESULT SetScenarioResult(HRESULT hr, uint i);
        [PreserveSig]
        HRESULT RecordApiResult(uint i, HRESULT hr,
                uint nLocalCacheResult,
                uint nPartitionStatus
        );
        [PreserveSig]
        HRESULT AddExtraUint32Data(uint data);
        [PreserveSig]
        HRESULT AddExtraStringData([MarshalAs(UnmanagedType.LPWStr)]string data);

    }

    [ComImport, Guid("6D5140C1-7436-11CE-8034-00AA006009FA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IServiceProvider
    {

        /// <summary>
        /// LPStruct passes each GUID by pointer; siid names the service and riid the interface
        /// wanted, and ppvObj arrives as a runtime callable wrapper.
        /// </summary>
        [PreserveSig]
        HRESULT QueryService([MarshalAs(UnmanagedType.LPStruct)] Guid siid,
                             [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
                             [MarshalAs(UnmanagedType.IUnknown)] out object ppvObj);
    }

    [ComImport(), Guid("091162a4-bc96-411f-aae8-c5122cd03363")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ISharedBitmap
    {
        /// <summary>
        /// The returned handle stays owned by the object and must not be deleted by the caller.
        /// </summary>
        [PreserveSig]
        HRESULT GetSharedBitmap(out nint phbm);

        [PreserveSig]
        HRESULT GetSize(out tagSIZE pSize);

        [PreserveSig]
        HRESULT GetFormat(out WTS_ALPHATYPE pat);

        [PreserveSig]
        HRESULT InitializeBitmap(nint hbm, WTS_ALPHATYPE wtsAT);

        /// <summary>
        /// Detach hands the handle and its ownership to the caller, who then must delete it.
        /// </summary>
        [PreserveSig]
        HRESULT Detach(out nint phbm);
    }

    [ComImport, Guid("000214e2-0000-0000-c000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellBrowser : IOleWindow
    {
        /// <summary>
        /// Redeclared with new so the two IOleWindow methods keep their slots ahead of the browser
        /// methods.
        /// </summary>
        [PreserveSig]
        new HRESULT GetWindow(out nint phwnd);

        [PreserveSig]
        new HRESULT ContextSensitiveHelp(bool fEnterMode);

        [PreserveSig]
        HRESULT InsertMenusSB(nint hmenuShared, nint lpMenuWidths);

        [PreserveSig]
        HRESULT SetMenuSB(nint hmenuShared, nint holemenuRes, nint hwndActiveObject);

        [PreserveSig]
        HRESULT RemoveMenusSB(nint hmenuShared);

        [PreserveSig]
        HRESULT SetStatusTextSB([MarshalAs(UnmanagedType.LPWStr)] string pszStatusText);

        [PreserveSig]
        HRESULT EnableModelessSB(bool fEnable);

        [PreserveSig]
        HRESULT TranslateAcceleratorSB(ref MSG pmsg, ushort wID);

        /// <summary>
        /// SBSP flags choose how pidl is read, for example relative to the current folder or
        /// absolute, and where the new view opens.
        /// </summary>
        [PreserveSig]
        HRESULT BrowseObject(nint pidl, SBSP wFlags);

        [PreserveSig]
        HRESULT GetViewStateStream(uint grfMode, out IStream ppStrm);

        [PreserveSig]
        HRESULT GetControlWindow(FCW id, out nint phwnd);

        /// <summary>
        /// wParam, lParam and pret are pointer-sized, as WPARAM, LPARAM and LRESULT are.
        /// </summary>
        [PreserveSig]
        HRESULT SendControlMsg(uint id, uint uMsg, nuint wParam, nint lParam, out nint pret);

        [PreserveSig]
        HRESULT QueryActiveShellView(out IShellView ppshv);

        [PreserveSig]
        HRESULT OnViewWindowActive(IShellView pshv);

        [PreserveSig]
        HRESULT SetToolbarItems(
            nint lpButtons,
                int nButtons, uint uFlags);
    }

    [ComImport, Guid("000214E8-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellExtInit
    {
        [PreserveSig]
        HRESULT Initialize(
                    nint pidlFolder,
                    IDataObject pdtobj,
                    nint hkeyProgID);
    }

    [ComImport, Guid("000214e6-0000-0000-c000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellFolder
    {
        /// <summary>
        /// pchEaten reports how many characters were parsed; pdwAttributes is a raw pointer so
        /// IntPtr.Zero can be passed when no attributes are wanted.
        /// </summary>
        [PreserveSig]
        HRESULT ParseDisplayName(
            nint hwnd,
            IBindCtx pbc,
            [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName,
            out int pchEaten,
            out nint ppidl,
            nint pdwAttributes);

        [PreserveSig]
        HRESULT EnumObjects(
            nint hwnd,
            SHCONTF grfFlags,
            out IEnumIDList ppenumIDList);

        [PreserveSig]
        HRESULT BindToObject(
            nint pidl,
            IBindCtx pbc,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        [PreserveSig]
        HRESULT BindToStorage(
            nint pidl,
            IBindCtx pbc,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        /// <summary>
        /// The ordering travels in the code part of the returned HRESULT: negative, zero or
        /// positive as pidl1 sorts before, with or after pidl2, while lParam's low word picks the
        /// column compared.
        /// </summary>
        [PreserveSig]
        HRESULT CompareIDs(
            nint lParam,
            nint pidl1,
            nint pidl2);

        [PreserveSig]
        HRESULT CreateViewObject(
            nint hwndOwner,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        /// <summary>
        /// apidl's length comes from cidl through SizeParamIndex = 0; rgfInOut goes in as the
        /// attributes asked for and comes back holding those true for every listed item.
        /// </summary>
        [PreserveSig]
        HRESULT GetAttributesOf(
            int cidl,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] nint[] apidl,
            ref SFGAO rgfInOut);

        /// <summary>
        /// SizeParamIndex = 1 ties apidl's length to cidl, the second parameter; the requested
        /// interface arrives as a runtime callable wrapper.
        /// </summary>
        [PreserveSig]
        HRESULT GetUIObjectOf(
            nint hwndOwner,
            int cidl,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] nint[] apidl,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            nint rgfReserved,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        /// <summary>
        /// pName points at a buffer the caller allocates, and the caller reads the name out of that
        /// buffer after a successful call.
        /// </summary>
        [PreserveSig]
        HRESULT GetDisplayNameOf(
            nint pidl,
            SHGDNF uFlags,
            nint pName);

        /// <summary>
        /// On success ppidlOut receives the item's new ID list, which the caller then owns.
        /// </summary>
        [PreserveSig]
        HRESULT SetNameOf(
            nint hwnd,
            nint pidl,
            [MarshalAs(UnmanagedType.LPWStr)] string pszName,
            SHGDNF uFlags,
            out nint ppidlOut);
    }

    [ComImport, Guid("43826d1e-e718-42ee-bc55-a1e261c37bfe"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellItem
    {
        [PreserveSig]
        HRESULT BindToHandler(
            IBindCtx pbc,
            [MarshalAs(UnmanagedType.LPStruct)] Guid bhid,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        [PreserveSig]
        HRESULT GetParent(out IShellItem ppsi);

        /// <summary>
        /// As with GetCurFile, the marshaler copies the native string and frees its buffer with
        /// CoTaskMemFree.
        /// </summary>
        [PreserveSig]
        HRESULT GetDisplayName(
            SIGDN sigdnName,
            [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

        [PreserveSig]
        HRESULT GetAttributes(SFGAO sfgaoMask, out SFGAO psfgaoAttribs);

        /// <summary>
        /// piOrder is 0 when the items match under the given SICHINTF hint, and nonzero otherwise.
        /// </summary>
        [PreserveSig]
        HRESULT Compare(IShellItem psi, SICHINTF hint, out int piOrder);
    }
    #endregion
}
