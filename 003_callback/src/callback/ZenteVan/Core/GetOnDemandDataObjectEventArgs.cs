/*
 * Passes a folder, the selected items and a window handle to a handler. The handler may supply an
 * OnDemandDataObject through DataObject, which stays null if none is set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public sealed class GetOnDemandDataObjectEventArgs : EventArgs
    {

        internal GetOnDemandDataObjectEventArgs(ShellFolder folder, List<ShellItem> items, IntPtr hwnd)
        {
            Folder = folder;
            Items = items;
            Hwnd = hwnd;
        }

        public ShellFolder Folder { get; }
        public IReadOnlyList<ShellItem> Items { get; }
        public IntPtr Hwnd { get; }
        public OnDemandDataObject? DataObject { get; set; }

    }

}
