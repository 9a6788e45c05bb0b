/*
 * Carries one step of a folder enumeration. RequestedCount is how many children were asked for,
 * and the handler sets ChildIds; FetchedCount is their length, or 0 when ChildIds is null.
 */
using System;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerFolderEnumNextEventArgs : IpcServerCookieEventArgs
    {
        internal IpcServerFolderEnumNextEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public int RequestedCount { get; internal set; }

        public int FetchedCount => ChildIds == null ? 0 : ChildIds.Length;

        public ShellItemId[] ChildIds { get; set; }
    }
}
