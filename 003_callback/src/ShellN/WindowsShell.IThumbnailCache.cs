/*
 * Declares the thumbnail cache with HRESULT returns. ppvThumb is a raw IntPtr, so the caller
 * supplies the address of a pointer slot that receives the bitmap interface, and the caller
 * releases that interface. The pThumbnailID returned by GetThumbnail can later be passed to
 * GetThumbnailByID.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

namespace ShellN
{
    /// <summary>
    /// Exposes methods that retrieve a thumbnail from the thumbnail cache.
    /// </summary>
    [ComImport]
    [Guid("F676C15D-596A-4ce2-8234-33996F445DB1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IThumbnailCache
    {
        [PreserveSig]
        HRESULT GetThumbnail(
            IShellItem pShellItem,
            int cxyRequestedThumbSize,
            WTS_FLAGS flags,
            IntPtr ppvThumb,
            out WTS_CACHEFLAGS pOutFlags,
            out Guid pThumbnailID);

        [PreserveSig]
        HRESULT GetThumbnailByID(
            Guid thumbnailID,
            int cxyRequestedThumbSize,
            IntPtr ppvThumb,
            out WTS_CACHEFLAGS pOutFlags);
    }
}
