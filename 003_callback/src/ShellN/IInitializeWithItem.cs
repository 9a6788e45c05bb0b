/*
 * Declares the COM interface that initializes a handler from an IShellItem opened with the given
 * STGM mode, returning the HRESULT for the caller to check.
 */
using callback.ZenteVan.Core.WindowsShell;
using System;

namespace ShellN
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [global::System.Runtime.InteropServices.Guid("7f73be3f-fb79-493c-a6c7-7ee14e245841")]
    internal interface IInitializeWithItem
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        HRESULT Initialize(IShellItem psi, STGM grfMode);
    }
}
