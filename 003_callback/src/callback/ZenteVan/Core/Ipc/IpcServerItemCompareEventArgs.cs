/*
 * Carries a request to compare two item ID lists under SHCIDS options. No result member is
 * declared here, so the only settable result is the inherited HResult.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerItemCompareEventArgs : IpcServerEventArgs
    {
        internal IpcServerItemCompareEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public ShellItemIdList IdList1 { get; internal set; }

        public ShellItemIdList IdList2 { get; internal set; }

        public SHCIDS Options { get; internal set; }
    }
}
