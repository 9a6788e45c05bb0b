using System;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// Options a folder hands to the shell proxy when it is initialized. They travel in the upper
    /// 16 bits of the FolderInit answer together with <see cref="ProxyCacheOptions"/>, so the two
    /// sets use distinct bits.
    /// </summary>
    [Flags]
    public enum ShellFolderInitializationOptions
    {
        /// <summary>
        /// The folder's own item is added to its context menu.
        /// </summary>
        AddSelfToContextMenu = 0x0001,
    }
}
