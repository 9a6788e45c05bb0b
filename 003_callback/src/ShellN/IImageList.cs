/*
 * Exposes the COM image list interface for adding, replacing, drawing and removing images, for
 * sizing and colouring the list, and for driving drag images. Calls dispatch by vtable slot, so
 * the methods must stay in their declared order, and PreserveSig leaves every HRESULT for the
 * caller to check. Handles and pointers passed or returned as IntPtr are neither owned nor freed
 * by the marshaller.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

namespace ShellN
{
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/windows/desktop/bb760937(v=vs.85).aspx
    /// </summary>
    [ComImport]
    [Guid("46eb5926-582e-4017-9fdf-e8998daa0950")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IImageList
    {
        /// <summary>
        /// pi receives the index given to the added image, which later calls such as Replace,
        /// Remove and GetIcon take.
        /// </summary>
        [PreserveSig]
        HRESULT Add(IntPtr hbmImage, IntPtr hbmMask, out int pi);

        [PreserveSig]
        HRESULT ReplaceIcon(int i, IntPtr hicon, out int pi);

        [PreserveSig]
        HRESULT SetOverlayImage(int iImage, int iOverlay);

        [PreserveSig]
        HRESULT Replace(int i, IntPtr hbmImage, IntPtr hbmMask);

        [PreserveSig]
        HRESULT AddMasked(IntPtr hbmImage, uint crMask, out int pi);

        /// <summary>
        /// The argument points to a draw-parameters block that the caller must lay out and keep
        /// allocated for the duration of the call, because the marshaller passes the pointer
        /// through untouched.
        /// </summary>
        [PreserveSig]
        HRESULT Draw(IntPtr pimldp);

        [PreserveSig]
        HRESULT Remove(int i);

        /// <summary>
        /// The icon handle is returned as a bare IntPtr, so nothing on the managed side releases
        /// it.
        /// </summary>
        [PreserveSig]
        HRESULT GetIcon(int i, ILD flags, out IntPtr picon);

        [PreserveSig]
        HRESULT GetImageInfo(int i, IntPtr pImageInfo);

        [PreserveSig]
        HRESULT Copy(int iDst, [MarshalAs(UnmanagedType.IUnknown)] object punkSrc, int iSrc, uint uFlags);

        [PreserveSig]
        HRESULT Merge(int i1, [MarshalAs(UnmanagedType.IUnknown)] object punk2, int i2, int dx, int dy,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        [PreserveSig]
        HRESULT Clone([MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        [PreserveSig]
        HRESULT GetImageRect(int i, out RECT prc);

        [PreserveSig]
        HRESULT GetIconSize(out int cx, out int cy);

        [PreserveSig]
        HRESULT SetIconSize(int cx, int cy);

        [PreserveSig]
        HRESULT GetImageCount(out int pi);

        [PreserveSig]
        HRESULT SetImageCount(uint uNewCount);

        /// <summary>
        /// pclr receives the colour that was in effect before this call.
        /// </summary>
        [PreserveSig]
        HRESULT SetBkColor(uint clrBk, out uint pclr);

        [PreserveSig]
        HRESULT GetBkColor(out uint pclr);

        /// <summary>
        /// The drag calls run in sequence: BeginDrag first, then DragEnter, then DragMove as the
        /// pointer moves, then DragLeave, and EndDrag last.
        /// </summary>
        [PreserveSig]
        HRESULT BeginDrag(int iTrack, int dxHotspot, int dyHotspot);

        [PreserveSig]
        HRESULT EndDrag();

        [PreserveSig]
        HRESULT DragEnter(IntPtr hwndLock, int x, int y);

        [PreserveSig]
        HRESULT DragLeave(IntPtr hwndLock);

        [PreserveSig]
        HRESULT DragMove(int x, int y);

        [PreserveSig]
        HRESULT SetDragCursorImage([MarshalAs(UnmanagedType.IUnknown)] object punk, int iDrag,
            int dxHotspot, int dyHotspot);

        [PreserveSig]
        HRESULT DragShowNolock(bool fShow);

        [PreserveSig]
        HRESULT GetDragImage(out POINT ppt, out POINT pptHotspot,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        [PreserveSig]
        HRESULT GetItemFlags(int i, out uint dwFlags);

        [PreserveSig]
        HRESULT GetOverlayImage(int iOverlay, out int piIndex);
    }
}
