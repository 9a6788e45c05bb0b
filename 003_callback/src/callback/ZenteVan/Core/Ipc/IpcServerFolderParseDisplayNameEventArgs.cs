/*
 * Carries a request to turn a display name into an item ID list relative to the folder in IdList.
 * It also holds the bind context, the owner window and a mask of the attributes wanted. The
 * handler answers through Attributes, Eaten and RelativeIdList, the only members settable outside
 * the assembly.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerFolderParseDisplayNameEventArgs : IpcServerEventArgs
    {
        internal IpcServerFolderParseDisplayNameEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
            : base(contextCookie, handle, interfaceId, objectId, clientProcessId, clientPrincipalName)
        {
        }

        public ShellItemIdList IdList { get; internal set; }

        public ShellBindContext BindContext { get; internal set; }

        public IntPtr Hwnd { get; internal set; }

        public string DisplayName { get; internal set; }

        public SFGAO AttributesMask { get; internal set; }

        public SFGAO Attributes { get; set; }

        public int Eaten { get; set; }

        public ShellItemIdList RelativeIdList { get; set; }
    }
}
