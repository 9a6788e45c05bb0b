/*
 * Share-violation responses for a file dialog, with the same default, accept and refuse layout of
 * 0, 1 and 2.
 */
namespace callback.ZenteVan.Core.WindowsShell
{
    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/shell/ifiledialogevents-onsharevioletion"/>
    public enum FDE_SHAREVIOLATION_RESPONSE
    {
        FDESVR_DEFAULT = 0x0,
        FDESVR_ACCEPT = 0x1,
        FDESVR_REFUSE = 0x2
    }
}
