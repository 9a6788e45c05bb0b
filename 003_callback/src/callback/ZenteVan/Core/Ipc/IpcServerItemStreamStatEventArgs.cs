/*
 * Carries a stat request on an item stream; the handler fills Stat with the STATSTG description of
 * the stream.
 */
using System;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerItemStreamStatEventArgs : IpcServerCookieEventArgs
    {
        internal IpcServerItemStreamStatEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public STATSTG Stat { get; set; }
    }
}
