using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// The bind context a shell client passed with a parse request, as handed to
    /// <see cref="ShellFolder.TryParseItem"/>.
    /// </summary>
    public class ShellBindContext
    {
        /// <summary>
        /// Gets the access mode the client binds with (for example STGM_CREATE when the item is to
        /// be created).
        /// </summary>
        public STGM Mode { get; internal set; }
    }
}
