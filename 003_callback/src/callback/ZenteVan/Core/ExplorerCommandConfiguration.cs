namespace callback.ZenteVan.Core
{
    /// <summary>
    /// Adds nothing over ShellFolderConfiguration; it exists as a separate type for Explorer
    /// command setups, as OverlayIconsConfiguration does for overlay icons.
    /// </summary>
    public class ExplorerCommandConfiguration : ShellFolderConfiguration
    {
        public ExplorerCommandConfiguration()
        {
        }
    }
}
