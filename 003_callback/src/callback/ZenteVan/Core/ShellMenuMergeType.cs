namespace callback.ZenteVan.Core
{
    /// <summary>
    /// Where the items of a <see cref="ShellMenu"/> are merged.
    /// </summary>
    public enum ShellMenuMergeType
    {
        Menu,
        ContextMenu,
        ContextMenuTop,
        ContextMenuBottom,
        InformationBar,
        /// <summary>
        /// Merging into a menu of an outer folder.
        /// </summary>
        Outer,
    }
}
