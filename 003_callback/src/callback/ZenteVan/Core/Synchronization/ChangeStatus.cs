/*
 * Change lifecycle with New at 0 as the default and Started at 1.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public enum ChangeStatus
    {
        New,
        Started,
    }
}
