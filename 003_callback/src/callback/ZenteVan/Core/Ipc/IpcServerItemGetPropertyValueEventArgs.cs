/*
 * Carries a request for one property value of an item. Code inside the assembly sets IdList and
 * Property, and the handler returns the value as a PropVariant in Value.
 */
using System;
using callback.ZenteVan.Core.WindowsPropertySystem;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerItemGetPropertyValueEventArgs : IpcServerCookieEventArgs
    {
        internal IpcServerItemGetPropertyValueEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public ShellItemIdList IdList { get; internal set; }

        public PropertyKey Property { get; internal set; }

        public PropVariant Value { get; set; }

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
