namespace callback.ZenteVan.Core.WindowsShell
{
    using System;

    /// <summary>
    /// A Windows known folder, such as the desktop or the "Send to" folder, found by its
    /// FOLDERID.
    /// </summary>
    public sealed class KnownFolder
    {
        private readonly Guid _id;
        private readonly Item _item;

        private KnownFolder(Guid id, Item item)
        {
            _id = id;
            _item = item;
        }

        /// <summary>
        /// Gets the desktop known folder (FOLDERID_Desktop).
        /// </summary>
        public static KnownFolder Desktop => Get(FOLDERID.FOLDERID_Desktop);

        /// <summary>
        /// Gets a known folder by its FOLDERID; null when the system does not know it or it does
        /// not exist on this machine.
        /// </summary>
        public static KnownFolder Get(Guid id)
        {
            var item = Item.FromItemInKnownFolderNoFolder(id, null, KNOWN_FOLDER_FLAG.KF_FLAG_DEFAULT, false);
            return item == null ? null : new KnownFolder(id, item);
        }

        /// <summary>
        /// Gets the absolute parsing name, for example "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}"
        /// or a file system path.
        /// </summary>
        public string ParsingName => _item.SIGDN_DESKTOPABSOLUTEPARSING;

        /// <summary>
        /// Gets the absolute display name, as shown in Explorer's address bar.
        /// </summary>
        public string DisplayName => _item.SIGDN_DESKTOPABSOLUTEEDITING;

        /// <summary>
        /// Gets the known folder as a shell <see cref="Folder"/>.
        /// </summary>
        public Folder ToFolder(KNOWN_FOLDER_FLAG flags, bool throwOnError = true)
        {
            return Item.FromItemInKnownFolder(_id, null, flags, throwOnError) as Folder;
        }
    }
}
