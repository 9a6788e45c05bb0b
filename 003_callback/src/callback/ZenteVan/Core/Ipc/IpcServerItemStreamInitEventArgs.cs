/*
 * Carries the opening of a stream over one item, identified by IdList, together with the inherited
 * Cookie.
 */
using System;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerItemStreamInitEventArgs : IpcServerCookieEventArgs
    {
        internal IpcServerItemStreamInitEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public ShellItemIdList IdList { get; internal set; }
    }
}
