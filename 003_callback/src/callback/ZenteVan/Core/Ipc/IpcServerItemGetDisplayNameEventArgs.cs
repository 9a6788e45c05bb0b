/*
 * Carries a display name request for one item. DesignName holds the SHGDNF flags, and the handler
 * returns the text through Name; both are publicly settable.
 */
using System;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerItemGetDisplayNameEventArgs : IpcServerEventArgs
    {
        internal IpcServerItemGetDisplayNameEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public ShellItemIdList IdList { get; internal set; }

        public SHGDNF DesignName { get; set; }

        public string Name { get; set; }
    }
}
