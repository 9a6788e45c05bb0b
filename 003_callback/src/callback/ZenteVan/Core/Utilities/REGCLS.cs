/*
 * Class registration bits; SINGLEUSE is 0, so it is what remains when no other bit is set, and
 * MULTIPLEUSE with SUSPENDED gives 5.
 */
using System;

namespace callback.ZenteVan.Core.Utilities
{
    [Flags]
    public enum REGCLS
    {
        REGCLS_SINGLEUSE = 0,
        REGCLS_MULTIPLEUSE = 1,
        REGCLS_MULTI_SEPARATE = 2,
        REGCLS_SUSPENDED = 4,
        REGCLS_SURROGATE = 8,
        REGCLS_AGILE = 0x10
    }
}
