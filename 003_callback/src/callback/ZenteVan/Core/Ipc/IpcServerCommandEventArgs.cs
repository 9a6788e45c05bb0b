/*
 * Carries a command request for one shell item ID list, with the inherited Cookie; Value is
 * settable so the handler can return a numeric result.
 */
using System;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerCommandEventArgs : IpcServerCookieEventArgs
    {
        internal IpcServerCommandEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName) { }

        public ShellItemIdList IdList { get; internal set; }

        public IcpServerCommand Command { get; internal set; }

        public long Value { get; set; }
    }
}
