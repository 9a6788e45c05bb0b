/*
 * Declares the COM interface for a property store keyed by string names rather than by property
 * keys. Names are enumerated by calling GetNameCount and then GetNameAt for each index from zero
 * to count minus one, and values are read and written by name through PropVariant instances.
 */
using System;
using callback.ZenteVan.Core.WindowsPropertySystem;

namespace ShellN
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("71604b0f-97b0-4764-8577-2f13e98a1422")]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    internal interface INamedPropertyStore
    {
        /// <summary>
        /// The Out attribute makes the marshaller copy the native value back into the PropVariant
        /// that the caller passes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        HRESULT GetNamedValue([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszName, [System.Runtime.InteropServices.Out] PropVariant ppropvar);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        HRESULT SetNamedValue([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string pszName, PropVariant propvar);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        HRESULT GetNameCount(out int pdwCount);

        /// <summary>
        /// The name arrives as a BSTR, which the marshaller converts to a managed string and then
        /// frees.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        HRESULT GetNameAt(int iProp, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string pbstrName);
    }
}
