/*
 * Declares the COM interface that gives a handler a file path and an STGM access mode before it is
 * used. The path is marshalled as a null-terminated wide string, and the HRESULT is returned to
 * the caller rather than thrown.
 */
using System;
using callback.ZenteVan.Core.WindowsShell;

namespace ShellN
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("b7d14566-0509-4cce-a71f-0a554233bd9b")]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IInitializeWithFile 
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        HRESULT Initialize([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszFilePath, STGM grfMode); 
    }
}
