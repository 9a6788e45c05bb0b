/*
 * Impersonation levels, each set explicitly, in ascending order from DEFAULT (0) to DELEGATE (4).
 */
namespace callback.ZenteVan.Core.Utilities
{
    public enum RPC_C_IMP_LEVEL
    {
        RPC_C_IMP_LEVEL_DEFAULT = 0,
        RPC_C_IMP_LEVEL_ANONYMOUS = 1,
        RPC_C_IMP_LEVEL_IDENTIFY = 2,
        RPC_C_IMP_LEVEL_IMPERSONATE = 3,
        RPC_C_IMP_LEVEL_DELEGATE = 4
    }
}
