/*
 * Carries the start of a folder enumeration: the folder ID list, the owner window handle and the
 * SHCONTF options, plus the inherited Cookie.
 */
using System;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerFolderEnumInitEventArgs : IpcServerCookieEventArgs
    {
        internal IpcServerFolderEnumInitEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public ShellItemIdList IdList { get; internal set; }

        public IntPtr Hwnd { get; internal set; }

        public SHCONTF Options { get; internal set; }
    }
}
