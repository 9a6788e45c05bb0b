/*
 * Declares a thumbnail provider: GetThumbnail takes a maximum size cx and returns an HBITMAP,
 * which the caller owns, along with its alpha type.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

namespace ShellN
{
    [ComImport]
    [Guid("e357fccd-a995-4576-b01f-234630154e96")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IThumbnailProvider
    {
        [PreserveSig] HRESULT GetThumbnail(int cx, out IntPtr phbmp, out WTS_ALPHATYPE pdwAlpha);
    }
}
