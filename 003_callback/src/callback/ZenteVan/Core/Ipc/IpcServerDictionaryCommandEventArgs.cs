/*
 * Carries a dictionary-based command. Code inside the assembly sets IdList and Input, while Output
 * starts as an empty IpcDictionary that the handler fills in place, because Output cannot be
 * reassigned.
 */
using System;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerDictionaryCommandEventArgs : IpcServerEventArgs
    {
        internal IpcServerDictionaryCommandEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
            Output = new IpcDictionary();
        }

        public ShellItemIdList IdList { get; internal set; }

        public IcpServerDictionaryCommand Command { get; internal set; }

        public IpcDictionary Input { get; internal set; }

        public IpcDictionary Output { get; }
    }
}
