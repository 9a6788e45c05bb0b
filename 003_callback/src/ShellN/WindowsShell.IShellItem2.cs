/*
 * Declares the managed COM view of the shell item interface that adds property-system access to
 * IShellItem. Every method is PreserveSig, so a failure comes back as an HRESULT for the caller to
 * check instead of being thrown as an exception. The property-store methods return an untyped
 * object whose interface is chosen by riid, and the caller casts it. The typed getters read one
 * value by PropertyKey into an out parameter.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace ShellN
{
    [ComImport]
    [Guid("7e9fb0d3-919f-4307-ab2e-9b1860310c93")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellItem2 : IShellItem
    {
        /// <summary>
        /// The five IShellItem methods are redeclared with new, in their native order, so they fill
        /// the first vtable slots. COM interop lays out only the members declared on the interface
        /// itself, so removing or reordering them would send every later call to the wrong slot.
        /// </summary>
        [PreserveSig]
        new HRESULT BindToHandler(IBindCtx pbc,
            [MarshalAs(UnmanagedType.LPStruct)] Guid bhid,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        [PreserveSig]
        new HRESULT GetParent(out IShellItem ppsi);

        [PreserveSig]
        new HRESULT GetDisplayName(SIGDN sigdnName, [MarshalAs(UnmanagedType.LPWStr)] out string ppszName);

        [PreserveSig]
        new HRESULT GetAttributes(SFGAO sfgaoMask, out SFGAO psfgaoAttribs);

        [PreserveSig]
        new HRESULT Compare(IShellItem psi, SICHINTF hint, out int piOrder);

        [PreserveSig]
        HRESULT GetPropertyStore(GETPROPERTYSTOREFLAGS flags,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        [PreserveSig]
        HRESULT GetPropertyStoreWithCreateObject(GETPROPERTYSTOREFLAGS flags,
            [MarshalAs(UnmanagedType.IUnknown)] object punkCreateObject,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        /// <summary>
        /// SizeParamIndex = 1 makes the marshaler copy cKeys elements of rgKeys, so cKeys must
        /// match the array: for three keys, pass a three-element array and 3.
        /// </summary>
        [PreserveSig]
        HRESULT GetPropertyStoreForKeys(
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] PropertyKey[] rgKeys,
            int cKeys,
            GETPROPERTYSTOREFLAGS flags,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        [PreserveSig]
        HRESULT GetPropertyDescriptionList(
            ref PropertyKey keyType,//REFPROPERTYKEY keyType,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        [PreserveSig]
        HRESULT Update(IBindCtx pbc);

        [PreserveSig]
        HRESULT GetProperty(ref PropertyKey key,//REFPROPERTYKEY key,
            [In, Out] PropVariant ppropvar);  // must use [In, Out] so PropVariant instance can be reused by caller

        [PreserveSig]
        HRESULT GetCLSID(ref PropertyKey key, //REFPROPERTYKEY key,
             out Guid pclsid);

        /// <summary>
        /// pft receives a FILETIME packed into 64 bits, which DateTime.FromFileTime converts.
        /// </summary>
        [PreserveSig]
        HRESULT GetFileTime(ref PropertyKey key,//REFPROPERTYKEY key,
            out long pft);

        [PreserveSig]
        HRESULT GetInt32(ref PropertyKey key,//REFPROPERTYKEY key,
            out int pi);

        /// <summary>
        /// ppsz is a raw pointer to a Unicode string that the shell allocates with the COM task
        /// allocator. The caller reads it with Marshal.PtrToStringUni and frees it with
        /// Marshal.FreeCoTaskMem.
        /// </summary>
        [PreserveSig]
        HRESULT GetString(ref PropertyKey key,////REFPROPERTYKEY key,
             out IntPtr ppsz);

        [PreserveSig]
        HRESULT GetUInt32(ref PropertyKey key,//REFPROPERTYKEY key,
            out uint pui);

        [PreserveSig]
        HRESULT GetUInt64(ref PropertyKey key,//REFPROPERTYKEY key,
            out ulong pull);

        [PreserveSig]
        HRESULT GetBool(ref PropertyKey key,//REFPROPERTYKEY key,
        [MarshalAs(UnmanagedType.Bool)] out bool pf);
    }
}
