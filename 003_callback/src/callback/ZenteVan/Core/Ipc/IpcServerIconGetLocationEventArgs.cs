/*
 * Carries an icon location request for one item. InOptions holds the caller's GILIN flags, and the
 * handler answers with an icon file path, an icon index and GILOUT flags.
 */
using System;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerIconGetLocationEventArgs : IpcServerEventArgs
    {
        internal IpcServerIconGetLocationEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public ShellItemIdList IdList { get; internal set; }

        public GILIN InOptions { get; internal set; }

        public GILOUT OutOptions { get; set; }

        public string IconFilePath { get; set; }

        public int IconIndex { get; set; }
    }
}
