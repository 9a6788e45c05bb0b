/*
 * Dehydration reasons numbered 0 to 4, with None as the default.
 */
namespace callback.ZenteVan.Core.Synchronization
{
    public enum OnDemandDehydrationReason
    {
        None,
        UserManual,
        SystemLowSpace,
        SystemInactivity,
        SystemOSUpgrade
    }
}
