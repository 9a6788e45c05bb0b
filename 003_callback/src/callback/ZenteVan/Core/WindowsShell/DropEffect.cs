/*
 * Drop-effect constants; NONE is 0, and COPY, MOVE and LINK are the separate bits 1, 2 and 4.
 */
namespace callback.ZenteVan.Core.WindowsShell
{
    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/com/dropeffect-constants"/>
    public enum DROPEFFECT
    {
        DROPEFFECT_NONE    = 0,
        DROPEFFECT_COPY    = 1,
        DROPEFFECT_MOVE    = 2,
        DROPEFFECT_LINK    = 4
    }
}
