using System;

namespace callback.ZenteVan.Core.Utilities
{
    [Flags]
    public enum LocalFileSystemWatcherSynthetizeOptions
    {
        None = 0,
        /// <summary>
        /// Synthetize a rename when a move occurs.
        /// </summary>
        CutAndPasteToRename = 1, // Synthetize a rename when a move occurs
        CreateFolderWithChildren = 2, // When a folder is created, synthetize events for children already in the folder
        /// <summary>
        /// All is 3, both options together.
        /// </summary>
        All = 3
    }
}
