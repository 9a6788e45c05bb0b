/*
 * Carries an overlay icon request for one item as a command with a cookie. It declares the same
 * members as the command event data, with Value settable for the reply.
 */
using System;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerOverlayIconEventArgs : IpcServerCookieEventArgs
    {
        internal IpcServerOverlayIconEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public ShellItemIdList IdList { get; internal set; }

        public IcpServerCommand Command { get; internal set; }

        public long Value { get; set; }
    }
}
