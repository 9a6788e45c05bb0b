/*
 * Hard-link policy: None is 0 and the default, and Allowed is 1.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public enum OnDemandHardLinkPolicy
    {
        None,
        Allowed
    }
}
