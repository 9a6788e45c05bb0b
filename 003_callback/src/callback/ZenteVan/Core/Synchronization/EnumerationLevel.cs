/*
 * Enumeration depth choice: Children is 0 and so the default, and AllChildren is 1.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public enum EnumerationLevel
    {
        Children,
        AllChildren,
    }
}
