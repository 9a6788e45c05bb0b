/*
 * Carries the outcome of a shell file transfer step. Besides what the FileTransferEventArgs base
 * holds, it keeps the resulting shell item and the HRESULT reported for the step. NewIdList and
 * NewPath are derived from that item on each read, and both return null when no new item was
 * given.
 */
using System.IO;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Utilities
{
    public class PostFileTransferEventArgs : FileTransferEventArgs
    {
        ShellUtilities.IShellItem _new;

        internal PostFileTransferEventArgs(TRANSFER_SOURCE_FLAGS flags, ShellUtilities.IShellItem item, int hr, ShellUtilities.IShellItem newItem)
            : this(flags, item, null, null, hr, newItem)
        {
        }

        internal PostFileTransferEventArgs(TRANSFER_SOURCE_FLAGS flags, ShellUtilities.IShellItem item, string newName, int hr, ShellUtilities.IShellItem newItem)
            : this(flags, item, newName, null, hr, newItem)
        {
        }

        internal PostFileTransferEventArgs(TRANSFER_SOURCE_FLAGS flags, ShellUtilities.IShellItem item, string newName, ShellUtilities.IShellItem folder, int hr, ShellUtilities.IShellItem newItem)
            : base(flags, item, newName, folder)
        {
            _new = newItem;

            // HResult is not declared here, so it comes from the base and is assigned after the
            // base constructor has run.
            HResult = hr;
        }

        public object New
        {
            get
            {
                return _new;
            }
        }

        public FileAttributes FileAttributes { get; internal set; }

        public ShellItemIdList NewIdList
        {
            get
            {
                if (_new == null)
                {
                    return null;
                }
                return ShellUtilities.GetIdList(_new);
            }
        }

        public string NewPath
        {
            get
            {
                if (_new == null)
                {
                    return null;
                }
                // SIGDN_DESKTOPABSOLUTEPARSING yields the item's parsing name relative to the
                // desktop, which is a file-system path for file-system items.
                return ShellUtilities.GetDisplayName(_new, SIGDN.SIGDN_DESKTOPABSOLUTEPARSING);
            }
        }
    }
}
