/*
 * Placeholder compatibility modes 0 to 2, with the negative values -1 and -2 used for the error
 * members.
 */
namespace callback.ZenteVan.Core.Utilities
{
    public enum PHCM
    {
        PHCM_APPLICATION_DEFAULT = 0,
        PHCM_DISGUISE_PLACEHOLDERS = 1,
        PHCM_EXPOSE_PLACEHOLDERS = 2,
        PHCM_ERROR_INVALID_PARAMETER = -1,
        PHCM_ERROR_NO_TEB = -2
    }
}
