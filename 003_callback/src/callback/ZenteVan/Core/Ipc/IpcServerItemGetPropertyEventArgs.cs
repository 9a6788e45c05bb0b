/*
 * Carries a request for the property key at position Index for one item, with the inherited
 * Cookie; the handler answers by setting Property.
 */
using System;
using callback.ZenteVan.Core.WindowsPropertySystem;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerItemGetPropertyEventArgs : IpcServerCookieEventArgs
    {
        internal IpcServerItemGetPropertyEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public ShellItemIdList IdList { get; internal set; }

        public int Index { get; internal set; }

        public PropertyKey Property { get; set; }
    }
}
