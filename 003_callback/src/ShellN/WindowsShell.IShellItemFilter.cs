/*
 * Declares a COM filter callback: IncludeItem decides for each item whether it is kept, and
 * GetEnumFlagsForItem returns the enumeration flags for that item.
 */
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

namespace ShellN
{
    [ComImport]
    [Guid("2659b475-eeb8-48b7-8f07-b378810f48cf")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellItemFilter
    {
        [PreserveSig] HRESULT IncludeItem(IShellItem psi);

        [PreserveSig] HRESULT GetEnumFlagsForItem(IShellItem psi, out uint pgrfFlags);
    }
}
