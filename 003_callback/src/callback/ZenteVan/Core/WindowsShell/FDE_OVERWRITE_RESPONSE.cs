/*
 * Responses to a file dialog overwrite prompt: DEFAULT 0, ACCEPT 1 and REFUSE 2, exclusive values
 * rather than bits.
 */
namespace callback.ZenteVan.Core.WindowsShell
{
    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/shell/ifiledialogevents-onoverwrite"/>
    public enum FDE_OVERWRITE_RESPONSE
    {
        FDEOR_DEFAULT              = 0x0,
        FDEOR_ACCEPT               = 0x1,
        FDEOR_REFUSE               = 0x2
    }
}
