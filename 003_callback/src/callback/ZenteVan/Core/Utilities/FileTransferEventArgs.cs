using System;
using WindowsShell = callback.ZenteVan.Core.WindowsShell;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using ShellN;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// Provides data for file operation progress events.
    /// </summary>
    public abstract class FileTransferEventArgs : EventArgs
    {
        /// <summary>
        /// The shell items are stored as given; every derived property queries them again on each
        /// access.
        /// </summary>
        private readonly ShellUtilities.IShellItem _item;
        private readonly ShellUtilities.IShellItem _folder;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileTransferEventArgs" /> class.
        /// </summary>
        /// <param name="flags">The transfer flags.</param>
        /// <param name="item">The item.</param>
        /// <param name="newName">New name.</param>
        /// <param name="folder">The folder.</param>
        internal FileTransferEventArgs(
            WindowsShell.TRANSFER_SOURCE_FLAGS flags,
            ShellUtilities.IShellItem item, string newName, ShellUtilities.IShellItem folder)
        {
            _item = item;
            _folder = folder;
            Flags = flags;
            NewName = newName;
        }

        /// <summary>
        /// The shell item being affected by this operation.
        /// </summary>
        public object Item => _item;

        /// <summary>
        /// The destination folder for this operation, if the operation involves a destination.
        /// </summary>
        public object Folder => _folder;

        /// <summary>
        /// Generally, the new name of the item after the operation is performed, if the operation renames items.
        /// </summary>
        public string NewName { get; }

        /// <summary>
        /// Gets a set of <see cref="WindowsShell.TRANSFER_SOURCE_FLAGS"/> values relating to a move operation.
        /// </summary>
        public WindowsShell.TRANSFER_SOURCE_FLAGS Flags { get; }

        /// <summary>
        /// The ID list of the destination folder.
        /// </summary>
        public ShellItemIdList FolderIdList => _folder is null ? null : ShellUtilities.GetIdList(_folder);

        /// <summary>
        /// The parsed absolute Path  of the destination folder.
        /// </summary>
        public string FolderPath => _folder is null ? null : ShellUtilities.GetDisplayName(_folder, WindowsShell.SIGDN.SIGDN_DESKTOPABSOLUTEPARSING);

        /// <summary>
        /// The ID list of the item.
        /// </summary>
        public ShellItemIdList ItemIdList => _item is null ? null : ShellUtilities.GetIdList(_item);

        /// <summary>
        /// The parsed absolute Path of the item.
        /// </summary>
        public string ItemPath => _item is null ? null : ShellUtilities.GetDisplayName(_item, WindowsShell.SIGDN.SIGDN_DESKTOPABSOLUTEPARSING);

        /// <summary>
        /// The value that will be returned from PreRename, PostRename etc.
        /// </summary>
        public int HResult { get; set; }
    }
}
