namespace callback.ZenteVan.Core.Ipc
{
    /// <summary>
    /// The commands the native proxy sends through IpcServer.Command, each with a cookie, an id
    /// list and one integer value in each direction. Members are numbered from zero in declaration
    /// order, and the native proxy numbers them the same way.
    /// </summary>
    internal enum IcpServerCommand
    {
        /// <summary>
        /// Keeps zero from naming a real command.
        /// </summary>
        Unused,
        /// <summary>
        /// Asks for this process id.
        /// </summary>
        Ping,
        /// <summary>
        /// Resets the enumerator of the cookie.
        /// </summary>
        Reset,
        /// <summary>
        /// Skips Value items of the enumerator of the cookie.
        /// </summary>
        Skip,
        /// <summary>
        /// Releases whatever object the cookie names.
        /// </summary>
        Dispose,
        /// <summary>
        /// A shell change notification (Value is the SHCNE event) for the id list.
        /// </summary>
        Notify,
        /// <summary>
        /// A folder instance is initialized; Value carries the proxy cache timeout in and the
        /// folder options out.
        /// </summary>
        FolderInit,
        PropertyStoreInit,
        PropertyStoreCommit,
        PropertyStoreGetCount,
        /// <summary>
        /// Asks for the default sorted and displayed columns of a folder.
        /// </summary>
        GetDefaultColumn,
        /// <summary>
        /// Asks whether the cookie still names a list of items.
        /// </summary>
        CheckListItemCookie,
        Flags
    }
}
