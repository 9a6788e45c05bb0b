/*
 * Counterpart of PostFileTransferEventArgs without a result item or HRESULT: it holds only what
 * the base stores, namely the flags, the source item and an optional new name and destination
 * folder. The shorter constructors pass null for the parts they omit.
 */
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Utilities
{
    public class PreFileTransferEventArgs : FileTransferEventArgs
    {
        internal PreFileTransferEventArgs(TRANSFER_SOURCE_FLAGS flags, ShellUtilities.IShellItem item)
            : this(flags, item, null, null)
        {
        }

        internal PreFileTransferEventArgs(TRANSFER_SOURCE_FLAGS flags, ShellUtilities.IShellItem item, string newName)
            : this(flags, item, newName, null)
        {
        }

        internal PreFileTransferEventArgs(TRANSFER_SOURCE_FLAGS flags, ShellUtilities.IShellItem item, string newName, ShellUtilities.IShellItem folder)
            : base(flags, item, newName, folder)
        {
        }
    }
}
