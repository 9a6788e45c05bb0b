using System;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// How the shell proxy caches a folder's answers. They travel in the upper 16 bits of the
    /// FolderInit answer together with <see cref="ShellFolderInitializationOptions"/>, so the two
    /// sets use distinct bits.
    /// </summary>
    [Flags]
    public enum ProxyCacheOptions
    {
        /// <summary>
        /// The proxy clears its cache once the folder is initialized.
        /// </summary>
        ClearCacheAfterInit = 0x0100,
    }
}
