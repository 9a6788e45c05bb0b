/*
 * Names one text-type value, FVST_EMPTYTEXT, which is zero and so is also the enum's default.
 */
namespace callback.ZenteVan.Core.WindowsShell
{
    public enum FVTEXTTYPE
    {
        FVST_EMPTYTEXT = 0
    }
}
