/*
 * Browser control identifiers as plain int values rather than flags; the numbers are not
 * contiguous: 1, 2, 3, 6 and 8.
 */
namespace callback.ZenteVan.Core.WindowsShell
{
    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/shobjidl_core/ne-shobjidl_core-fcw"/>
    public enum FCW : int
    {
        FCW_STATUS = 1,
        FCW_TOOLBAR = 2,
        FCW_TREE = 3,
        FCW_INTERNETBAR = 6,
        FCW_PROGRESS = 8
    }
}
