/*
 * Carries an image location request for one item at the requested Width, Height and ColorDepth.
 * The handler returns an image file path and a Priority, and can change the IEIFLAG Options in the
 * reply because they are settable.
 */
using System;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerImageGetLocationEventArgs : IpcServerEventArgs
    {
        internal IpcServerImageGetLocationEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public ShellItemIdList IdList { get; internal set; }

        public int Width { get; internal set; }

        public int Height { get; internal set; }

        public int ColorDepth { get; internal set; }

        public IEIFLAG Options { get; set; }

        public string ImageFilePath { get; set; }

        public int Priority { get; set; }
    }
}
