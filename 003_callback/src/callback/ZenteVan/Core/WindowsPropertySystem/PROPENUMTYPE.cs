/*
 * Windows property enumeration kinds; implicit values 0 through 3 follow declaration order, so
 * member order must be kept.
 */
namespace callback.ZenteVan.Core.WindowsPropertySystem
{
    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/propsys/ne-propsys-propenumtype"/>
    public enum PROPENUMTYPE
    {
        PET_DISCRETEVALUE,
        PET_RANGEDVALUE,
        PET_DEFAULTVALUE,
        PET_ENDRANGE
    }
}
