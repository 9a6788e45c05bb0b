/*
 * Bit depth choice; the values are 0, 1 and 2, not the bit counts 8, 16 and 24.
 */
namespace callback.ZenteVan.Core.Utilities
{
    public enum BitDepth
    {
        Bits8,
        Bits16,
        Bits24
    }
}
