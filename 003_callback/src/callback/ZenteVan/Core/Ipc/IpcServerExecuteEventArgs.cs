/*
 * Carries a raw byte request for an execute call: code inside the assembly sets Input, and the
 * handler fills Output with the reply bytes.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerExecuteEventArgs : IpcServerEventArgs
    {
        internal IpcServerExecuteEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public byte[] Input { get; internal set; }

        public byte[] Output { get; set; }
    }
}
