/*
 * Asks a handler to describe a dynamic column for a property key. Before any handler runs, Name is
 * the key's value string and DefaultWidth is 20, while Flags and HResult start zeroed.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public sealed class GetDynamicColumnDetailsEventArgs : EventArgs
    {

        internal GetDynamicColumnDetailsEventArgs(ShellFolder folder, PropertyKey key)
        {
            Folder = folder;
            PropertyKey = key;

            Name = key.ToValueString();
            DefaultWidth = 20;
        }

        public ShellFolder Folder { get; }
        public PropertyKey PropertyKey { get; }
        public PROPDESC_VIEW_FLAGS Flags { get; set; }
        public String Name { get; set; }
        public Int32 DefaultWidth { get; set; }
        public Int32 HResult { get; set; }

    }

}
