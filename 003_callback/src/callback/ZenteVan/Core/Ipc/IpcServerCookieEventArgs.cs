/*
 * Adds a Cookie to the shared IPC event data. The constructor only forwards its arguments, and
 * code inside the assembly sets Cookie afterwards.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal abstract class IpcServerCookieEventArgs : IpcServerEventArgs
    {
        internal IpcServerCookieEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public long Cookie { get; internal set; }
    }
}
