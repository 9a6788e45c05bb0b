/*
 * Declares the COM image factory for shell items; GetImage returns an HBITMAP of the requested
 * size, which the caller owns and deletes.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

namespace ShellN
{
    [ComImport]
    [Guid("bcc18b79-ba16-442f-80c4-8a59c30c463b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellItemImageFactory
    {
        [PreserveSig] HRESULT GetImage(tagSIZE size, SIIGBF flags, out IntPtr phbm);
    }
}
