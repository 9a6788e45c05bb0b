using System;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// A shell change notification: the event and the one or two items it concerns (two for
    /// renames).
    /// </summary>
    public sealed class ChangeNotifyEventArgs : EventArgs
    {
        private readonly Lazy<string> _fileSystemPath1;
        private readonly Lazy<string> _fileSystemPath2;

        internal ChangeNotifyEventArgs(SHCNE @event, ShellItemIdList idList1, ShellItemIdList idList2)
        {
            Event = @event;
            IdList1 = idList1;
            IdList2 = idList2;
            _fileSystemPath1 = new Lazy<string>(() => IdList1?.GetFileSystemPath());
            _fileSystemPath2 = new Lazy<string>(() => IdList2?.GetFileSystemPath());
        }

        public SHCNE Event { get; }

        public ShellItemIdList IdList1 { get; }

        public ShellItemIdList IdList2 { get; }

        /// <summary>
        /// Gets the file system path of the first item, or null when it has none.
        /// </summary>
        public string FileSystemPath1 => _fileSystemPath1.Value;

        /// <summary>
        /// Gets the file system path of the second item, or null when it has none.
        /// </summary>
        public string FileSystemPath2 => _fileSystemPath2.Value;
    }
}
