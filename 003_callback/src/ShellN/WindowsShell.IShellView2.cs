/*
 * Declares the extended COM shell view interface. All thirteen IOleWindow and IShellView members
 * are redeclared with new, in IShellView's order, because interop lays out only the members
 * declared on the interface itself. The four added methods take the slots after them, so inserting
 * or moving any member shifts every later call.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsShell;

namespace ShellN
{
    [ComImport, Guid("88e39e80-3578-11cf-ae69-08002b2e1262"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellView2 : IShellView
    {
        // IOleWindow
        [PreserveSig] new HRESULT GetWindow(out IntPtr phwnd);
        [PreserveSig] new HRESULT ContextSensitiveHelp(bool fEnterMode);

        // IShellView
        [PreserveSig] new HRESULT TranslateAcceleratorW(ref MSG pmsg);

        [PreserveSig] new HRESULT EnableModeless(bool fEnable);

        [PreserveSig] new HRESULT UIActivate(SVUIA_STATUS uState);

        [PreserveSig] new HRESULT Refresh();

        [PreserveSig]
        new HRESULT CreateViewWindow(IShellView psvPrevious, IntPtr pfs, IShellBrowser psb, ref RECT prcView, out IntPtr phWnd);

        [PreserveSig] new HRESULT DestroyViewWindow();

        [PreserveSig] new HRESULT GetCurrentInfo(out FOLDERSETTINGS pfs);

        [PreserveSig] new HRESULT AddPropertySheetPages(uint dwReserved, IntPtr pfn, IntPtr lparam);

        [PreserveSig] new HRESULT SaveViewState();

        [PreserveSig] new HRESULT SelectItem(IntPtr pidlItem, SVSIF uFlags);

        [PreserveSig]
        new HRESULT GetItemObject(uint uItem, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        /// <summary>
        /// pvid is a raw pointer to a view-ID GUID that GetView fills, and uView picks which view
        /// to look up.
        /// </summary>
        [PreserveSig]
        HRESULT GetView(IntPtr pvid, uint uView);

        /// <summary>
        /// lpParams points to a parameter block that the caller builds for creating the view
        /// window, and it is passed without marshaling.
        /// </summary>
        [PreserveSig]
        HRESULT CreateViewWindow2(IntPtr lpParams);

        [PreserveSig]
        HRESULT HandleRename(IntPtr pidlNew);

        [PreserveSig]
        HRESULT SelectAndPositionItem(IntPtr pidlItem, SVSIF uFlags, IntPtr ppt);
    };
}
