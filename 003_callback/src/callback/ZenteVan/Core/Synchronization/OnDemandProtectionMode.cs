/*
 * Protection mode: Unknown is 0 and the default, and Personal is 1.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public enum OnDemandProtectionMode
    {
        Unknown,
        Personal
    }
}
