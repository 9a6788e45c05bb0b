/*
 * Declares the COM interface that hands a handler the IShellFolder it is to work on, with the
 * result returned as an HRESULT value rather than raised as an exception.
 */
using callback.ZenteVan.Core.WindowsShell;
using System;

namespace ShellN
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("1cbff8c0-da47-4ebe-9928-2e642f00b5bc")]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IInitializeWithFolder
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        HRESULT Initialize(IShellFolder folder);
    }
}
