/*
 * Carries one read from an item stream: RequestedCount is how many bytes were asked for, and the
 * handler returns the data in Output and its length in ReadCount.
 */
using System;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerItemStreamReadEventArgs : IpcServerCookieEventArgs
    {
        internal IpcServerItemStreamReadEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public int RequestedCount { get; internal set; }

        public byte[] Output { get; set; }

        public int ReadCount { get; set; }

    }
}
