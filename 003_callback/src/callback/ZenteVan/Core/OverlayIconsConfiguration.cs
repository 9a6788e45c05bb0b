/*
 * Configuration type for overlay icons that adds nothing beyond ShellFolderConfiguration.
 */
namespace callback.ZenteVan.Core
{
    public class OverlayIconsConfiguration : ShellFolderConfiguration
    {
        public OverlayIconsConfiguration()
        {
        }
    }
}
