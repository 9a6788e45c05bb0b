/*
 * Windows property sort descriptions; values are implicit, 0 through 4 in declared order, so
 * inserting or reordering members shifts them.
 */
namespace callback.ZenteVan.Core.WindowsPropertySystem
{
    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/propsys/ne-propsys-propdesc_sortdescription"/>
    public enum PROPDESC_SORTDESCRIPTION
    {
        PDSD_GENERAL,
        PDSD_A_Z,
        PDSD_LOWEST_HIGHEST,
        PDSD_SMALLEST_BIGGEST,
        PDSD_OLDEST_NEWEST
    }
}
