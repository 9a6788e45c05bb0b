/*
 * Carries a request for the default SHCOLSTATE flags of one column, identified by folder ID list
 * and column index; the handler reports the flags through State.
 */
using System;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerFolderGetDefaultColumnStateEventArgs : IpcServerEventArgs
    {
        internal IpcServerFolderGetDefaultColumnStateEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public ShellItemIdList IdList { get; internal set; }

        public int ColumnIndex { get; internal set; }

        public SHCOLSTATE State { get; set; }
    }
}
