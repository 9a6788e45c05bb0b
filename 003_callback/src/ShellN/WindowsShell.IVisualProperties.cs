/*
 * Declares the COM interface for setting a view's watermark, colors, item height, font and theme,
 * with HRESULTs returned directly.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

namespace ShellN
{
    [ComImport]
    [Guid("e693cf68-d967-4112-8763-99172aee5e5a")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IVisualProperties
    {
        [PreserveSig] HRESULT SetWatermark(IntPtr hbmp, VPWATERMARKFLAGS vpwf);

        /// <summary>
        /// cr is a COLORREF laid out as 0x00BBGGRR, so pure red is 0x000000FF.
        /// </summary>
        [PreserveSig] HRESULT SetColor(VPCOLORFLAGS vpcf, uint cr);

        [PreserveSig] HRESULT GetColor(VPCOLORFLAGS vpcf, out uint pcr);

        [PreserveSig] HRESULT SetItemHeight(int cyItemInPixels);
        
        [PreserveSig] HRESULT GetItemHeight(out int cyItemInPixels);

        /// <summary>
        /// plf passes the LOGFONT by pointer, and bRedraw is marshaled as a 4-byte BOOL.
        /// </summary>
        [PreserveSig] HRESULT SetFont(ref LOGFONT plf, bool bRedraw);

        [PreserveSig] HRESULT GetFont(out LOGFONT plf);

        [PreserveSig] HRESULT SetTheme(
            [MarshalAs(UnmanagedType.LPWStr)] string pszSubAppName, [MarshalAs(UnmanagedType.LPWStr)] string pszSubIdList);
    }
}
