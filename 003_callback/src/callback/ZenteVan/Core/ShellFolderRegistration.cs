/*
 * Holds a settable ServerStart value for a shell folder registration.
 */
using callback.ZenteVan.Core.Client;

namespace callback.ZenteVan.Core
{
    public class ShellFolderRegistration
    {
        public virtual ServerStart ServerStart { get; set; }
    }
}
