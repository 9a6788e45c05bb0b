/*
 * Carries a question of whether one property of an item can be written; the handler answers
 * through IsWritable, which stays false unless set.
 */
using System;
using callback.ZenteVan.Core.WindowsPropertySystem;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerItemIsPropertyWritableEventArgs : IpcServerCookieEventArgs
    {
        internal IpcServerItemIsPropertyWritableEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public ShellItemIdList IdList { get; internal set; }

        public PropertyKey Property { get; internal set; }

        public bool IsWritable { get; set; }
    }
}
