/*
 * Registry view selector: Default is 0, Registry64 is 0x100 and Registry32 is 0x200.
 */
namespace callback.ZenteVan.Core.Utilities
{
    public enum RegistryView
    {
        Default = 0,
        Registry64 = 0x0100,
        Registry32 = 0x0200
    }
}
