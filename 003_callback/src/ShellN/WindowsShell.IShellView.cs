/*
 * Declares the COM interface for a shell folder view. The two IOleWindow methods are redeclared
 * with new ahead of the view methods, so the vtable matches the native layout. Each method hands
 * back its HRESULT unchanged.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsShell;

namespace ShellN
{
    [ComImport, Guid("000214e3-0000-0000-c000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellView : IOleWindow
    {
        // IOleWindow
        [PreserveSig] new HRESULT GetWindow(out IntPtr phwnd);
        /// <summary>
        /// bool parameters without MarshalAs are marshaled as a 4-byte Win32 BOOL.
        /// </summary>
        [PreserveSig] new HRESULT ContextSensitiveHelp(bool fEnterMode);

        // IShellView
        [PreserveSig]
        HRESULT TranslateAcceleratorW(ref MSG pmsg);

        [PreserveSig]
        HRESULT EnableModeless(bool fEnable);

        [PreserveSig]
        HRESULT UIActivate(SVUIA_STATUS uState);

        [PreserveSig]
        HRESULT Refresh();

        /// <summary>
        /// pfs is a raw pointer to FOLDERSETTINGS, psb is the browser that hosts the view, and
        /// phWnd receives the new view window.
        /// </summary>
        [PreserveSig]
        HRESULT CreateViewWindow(IShellView psvPrevious, IntPtr pfs, IShellBrowser psb, ref RECT prcView, out IntPtr phWnd);

        [PreserveSig]
        HRESULT DestroyViewWindow();

        [PreserveSig]
        HRESULT GetCurrentInfo(out FOLDERSETTINGS pfs);

        /// <summary>
        /// lparam is pointer-sized, as the native LPARAM is in 32-bit and 64-bit processes.
        /// </summary>
        [PreserveSig]
        HRESULT AddPropertySheetPages(uint dwReserved, IntPtr pfn, IntPtr lparam);

        [PreserveSig]
        HRESULT SaveViewState();

        [PreserveSig]
        HRESULT SelectItem(IntPtr pidlItem, SVSIF uFlags);

        /// <summary>
        /// uItem carries flags that pick which items to return; riid selects the interface handed
        /// back in ppv.
        /// </summary>
        [PreserveSig]
        HRESULT GetItemObject(uint uItem, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
    }
}
