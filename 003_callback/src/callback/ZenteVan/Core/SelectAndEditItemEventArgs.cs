using System.ComponentModel;

using WindowsShell = callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// Represents the event arguments when <c><see cref="WindowsShell.IFolderView2"/></c><see langword=".SelectAndEditItem"/>
    /// gets invoked.
    /// </summary>
    public sealed class SelectAndEditItemEventArgs : HandledEventArgs
    {
        /// <summary>
        /// Folder and idList are stored without a null check.
        /// </summary>
        internal SelectAndEditItemEventArgs(
            ShellFolder folder,
            ShellItemIdList idList,
            WindowsShell.NMCSAEI_FLAGS flags)
        {
            Folder = folder;
            ItemIdList = idList;
            Flags = flags;
        }

        /// <summary>
        /// Gets the <c><see cref="ShellFolder"/></c> requesting to edit the item. The application shouldn't assume
        /// that this is the currently active folder.
        /// </summary>
        /// <value>
        /// The folder requesting to edit the item.
        /// </value>
        public ShellFolder Folder { get; }

        /// <summary>
        /// Gets the item that the edit occurs on.
        /// </summary>
        /// <value>
        /// The item that the edit occurs on.
        /// </value>
        public ShellItemIdList ItemIdList { get; }

        /// <summary>
        /// Flags passed with the SelectAndEditItem request, given unchanged to handlers.
        /// </summary>
        public WindowsShell.NMCSAEI_FLAGS Flags { get; }
    }
}
