/*
 * Carries a query for the state of an Explorer pane identified by a Guid. The handler sets State,
 * and PaneName resolves the Guid through ExplorerPanes.GetName on every read.
 */
using System;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerFolderGetPaneStateEventArgs : IpcServerEventArgs
    {
        internal IpcServerFolderGetPaneStateEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public ShellItemIdList IdList { get; internal set; }

        public Guid Pane { get; internal set; }

        public EXPLORERPANESTATE State { get; set; }

        public string PaneName => ExplorerPanes.GetName(Pane);
    }
}
