/*
 * Declares COM's custom marshalling interface, through which an object controls how its interface
 * pointers are packed into a stream and rebuilt in another context. On the sending side,
 * GetUnmarshalClass names the class that will unpack the data, GetMarshalSizeMax bounds the stream
 * space needed, and MarshalInterface writes the packet; the receiving side then calls
 * UnmarshalInterface on that same stream. ReleaseMarshalData discards a packet that will not be
 * unmarshalled. Each method returns its HRESULT directly.
 */
using System;
using System.Runtime.InteropServices.ComTypes;

namespace ShellN
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("00000003-0000-0000-c000-000000000046")]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IMarshal
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        HRESULT GetUnmarshalClass(ref Guid riid, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)] object pv, MSHCTX dwDestContext, IntPtr pvDestContext, MSHLFLAGS mshlFlags, out Guid pCid);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        HRESULT GetMarshalSizeMax(ref Guid riid, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)] object pv, MSHCTX dwDestContext, IntPtr pvDestContext, MSHLFLAGS mshlflags, out int pSize);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        HRESULT MarshalInterface(IStream pStm, ref Guid riid, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)] object pv, MSHCTX dwDestContext, IntPtr pvDestContext, MSHLFLAGS mshlflags);

        /// <summary>
        /// The Guid is passed by reference, and the rebuilt interface arrives as a runtime wrapper
        /// for the caller to cast.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        HRESULT UnmarshalInterface(IStream pStm, ref Guid riid, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)] out object ppv);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        HRESULT ReleaseMarshalData(IStream pStm);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        HRESULT DisconnectObject(int dwReserved);
    }
}
