/*
 * Carries an attribute query for one item: AttributesMask holds the SFGAO flags the caller asks
 * about, and the handler writes the flags that apply into Attributes.
 */
using System;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerItemGetAttributesEventArgs : IpcServerEventArgs
    {
        internal IpcServerItemGetAttributesEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public ShellItemIdList IdList { get; internal set; }

        public SFGAO AttributesMask { get; internal set; }

        public SFGAO Attributes { get; set; }
    }
}
