/*
 * Wraps the COM interface for setting and reading folder view option flags, with each method
 * returning its HRESULT directly. When setting, only the bits present in fvoMask change, each
 * taking its value from fvoFlags, and the getter reports the flags currently in effect.
 */
using System;
using callback.ZenteVan.Core.WindowsShell;

namespace ShellN
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("3cc974d2-b302-4d36-ad3e-06d93f695d3f")]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IFolderViewOptions
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        HRESULT SetFolderViewOptions(FOLDERVIEWOPTIONS fvoMask, FOLDERVIEWOPTIONS fvoFlags);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        HRESULT GetFolderViewOptions(out FOLDERVIEWOPTIONS pfvoFlags);
    }
}
