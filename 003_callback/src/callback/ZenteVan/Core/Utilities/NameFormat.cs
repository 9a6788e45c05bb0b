/*
 * Name formats numbered explicitly from 1 to 11 with no zero member, so default(NameFormat)
 * matches no name.
 */
namespace callback.ZenteVan.Core.Utilities
{
    public enum NameFormat
    {
        FullyQualifiedDN = 1,
        SamCompatible = 2,
        Display = 3,
        UniqueId = 4,
        Canonical = 5,
        UserPrincipal = 6,
        CanonicalEx = 7,
        ServicePrincipal = 8,
        DnsDomain = 9,
        GivenName = 10,
        Surname = 11,
    }
}
