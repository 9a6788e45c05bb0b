/*
 * Partial is 0 and Full is set to 2, so AlwaysFull follows as 3; no member has the value 1.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public enum OnDemandPopulationPolicy
    {
        Partial,
        Full = 0x2,
        AlwaysFull
    }
}
