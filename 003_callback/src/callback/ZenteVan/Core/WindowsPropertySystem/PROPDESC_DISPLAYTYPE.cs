/*
 * Windows property display types; values are implicit, 0 through 4 in declared order, so member
 * order must be kept.
 */
namespace callback.ZenteVan.Core.WindowsPropertySystem
{
    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/propsys/ie-propsys-propdesc_displaytype"/>
    public enum PROPDESC_DISPLAYTYPE
    {
        PDDT_STRING,
        PDDT_NUMBER,
        PDDT_BOOLEAN,
        PDDT_DATETIME,
        PDDT_ENUMERATED
    }
}
