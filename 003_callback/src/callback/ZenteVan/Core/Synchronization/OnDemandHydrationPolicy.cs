/*
 * Hydration policies numbered 0 to 3, Partial through AlwaysFull; these are plain values, not
 * flags.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public enum OnDemandHydrationPolicy
    {
        Partial,
        Progressive,
        Full,
        AlwaysFull
    }
}
