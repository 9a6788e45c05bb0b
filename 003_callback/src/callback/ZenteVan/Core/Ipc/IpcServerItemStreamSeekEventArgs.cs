/*
 * Carries a seek on an item stream, given as Offset from a SeekOrigin. The handler reports the new
 * position, and NewPosition stays null if it does not.
 */
using System;
using System.IO;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerItemStreamSeekEventArgs : IpcServerCookieEventArgs
    {
        internal IpcServerItemStreamSeekEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public long Offset { get; internal set; }

        public SeekOrigin Origin { get; internal set; }

        public long? NewPosition { get; set; }
    }
}
