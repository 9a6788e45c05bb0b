/*
 * Carries a request that maps a column index of a folder ID list to a property key; the handler
 * answers by setting Property, the only settable member declared here.
 */
using System;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerFolderGetColumnEventArgs : IpcServerEventArgs
    {
        internal IpcServerFolderGetColumnEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public ShellItemIdList IdList { get; internal set; }

        public int ColumnIndex { get; internal set; }

        public PropertyKey Property { get; set; }
    }
}
