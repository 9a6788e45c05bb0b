/*
 * Negative column width values, kept apart from any real positive width: -1 and -2.
 */
namespace callback.ZenteVan.Core.WindowsShell
{
    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/shobjidl_core/ns-shobjidl_core-cmcolumnheaderdata#member"/>
    public enum CM_SET_WIDTH_VALUE
    {
        CM_WIDTH_USEDEFAULT = -1,
        CM_WIDTH_AUTOSIZE = -2
    }
}
