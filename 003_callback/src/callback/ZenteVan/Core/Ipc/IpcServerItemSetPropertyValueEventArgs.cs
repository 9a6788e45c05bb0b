/*
 * Carries a request to write a PropVariant to one property of an item. Unlike the get request,
 * code inside the assembly sets Value and the handler reads it.
 */
using System;
using callback.ZenteVan.Core.WindowsPropertySystem;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerItemSetPropertyValueEventArgs : IpcServerCookieEventArgs
    {
        internal IpcServerItemSetPropertyValueEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public ShellItemIdList IdList { get; internal set; }

        public PropertyKey Property { get; internal set; }

        public PropVariant Value { get; internal set; }

        protected override void Dispose(bool disposing)
        {
            // base.Dispose runs first, which reverts any client impersonation and marks the
            // instance disposed.
            base.Dispose(disposing);
            if (!IsDisposed)
            {
                Value?.Dispose();
                Value = null;
            }
        }
    }
}
