/*
 * Declares the COM interface for an ordered set of shell items, with each HRESULT returned
 * directly. A caller either reads GetCount and then calls GetItemAt for each index, or walks the
 * set through EnumItems. The using alias takes SIATTRIBFLAGS from the shell utilities namespace.
 */
using SIATTRIBFLAGS = callback.ZenteVan.Core.Utilities.ShellUtilities.SIATTRIBFLAGS;
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace ShellN
{
    [ComImport]
    [Guid("b63ea76d-1f85-456f-a19c-48159efa858b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellItemArray
    {
        [PreserveSig]
        HRESULT BindToHandler(IBindCtx pbc,
            [MarshalAs(UnmanagedType.LPStruct)] Guid bhid,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppvOut);

        [PreserveSig]
        HRESULT GetPropertyStore(GETPROPERTYSTOREFLAGS flags,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        [PreserveSig]
        HRESULT GetPropertyDescriptionList(
            ref PropertyKey keyType,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        /// <summary>
        /// AttribFlags decides how the per-item SFGAO results under sfgaoMask are combined across
        /// the items, for example by AND or by OR.
        /// </summary>
        [PreserveSig]
        HRESULT GetAttributes(SIATTRIBFLAGS AttribFlags, SFGAO sfgaoMask, out SFGAO psfgaoAttribs);

        [PreserveSig]
        HRESULT GetCount(out int pdwNumItems);

        /// <summary>
        /// dwIndex is zero-based, so valid values run from 0 to the GetCount result minus one.
        /// </summary>
        [PreserveSig]
        HRESULT GetItemAt(int dwIndex, out IShellItem ppsi);

        [PreserveSig]
        HRESULT EnumItems(out IEnumShellItems ppenumShellItems);
    }
}
