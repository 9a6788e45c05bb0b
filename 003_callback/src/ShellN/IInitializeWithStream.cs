/*
 * Declares the COM interface that initializes a handler from an IStream and an STGM access mode,
 * so the handler reads its content from the stream rather than from a path; failures come back as
 * HRESULT values.
 */
using callback.ZenteVan.Core.WindowsShell;
using System;
using System.Runtime.InteropServices.ComTypes;

namespace ShellN
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("b824b49d-22ac-4161-ac8a-9916e8fa3f7f")]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IInitializeWithStream 
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        HRESULT Initialize(IStream pstream, STGM grfMode);
    }
}
