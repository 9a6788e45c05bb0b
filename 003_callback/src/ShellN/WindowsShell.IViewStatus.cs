/*
 * Declares a COM interface with HRESULT returns: GetStatus fills a DEFVIEWSTATUS, GetOperationID
 * fills an int, and OnExplorerWindowReady takes no arguments.
 */
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

namespace ShellN
{
    [ComImport]
    [Guid("69829f76-b143-4d75-af35-9eace694d683")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IViewStatus
    {
        [PreserveSig] HRESULT GetStatus(out DEFVIEWSTATUS status);

        [PreserveSig] HRESULT GetOperationID(out int id);

        [PreserveSig] HRESULT OnExplorerWindowReady();
    }
}
