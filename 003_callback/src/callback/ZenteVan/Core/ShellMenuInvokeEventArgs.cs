/*
 * Carries one menu invocation. The folder, command, chosen item, owner window, selected items and
 * invoke details are set internally, and handlers report their outcome through HResult, the only
 * public setter.
 */
using System;
using System.Collections.Generic;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{
    public sealed class ShellMenuInvokeEventArgs : EventArgs
    {
        internal ShellMenuInvokeEventArgs()
        {
            // ShellMenu.Invoke treats only S_OK as handled; any other value passes the same args
            // on to the chosen item's handler, and E_NOTIMPL remains if nobody changes it.
            HResult = HResults.E_NOTIMPL;
        }

        public ShellFolder Folder { get; internal set; }

        public DFM_CMD Command { get; internal set; }

        public ShellMenuItem MenuItem { get; internal set; }

        public IntPtr HwndOwner { get; internal set; }

        public IReadOnlyList<ShellItem> Items { get; internal set; }

        public IReadOnlyList<ShellItemIdList> PIDLs { get; internal set; }

        public CMIC_MASK Mask { get; internal set; }

        public string Title { get; internal set; }

        public string Verb { get; internal set; }

        public int VerbID { get; internal set; }

        public string Parameters { get; internal set; }

        public string Directory { get; internal set; }

        public Point InvokeLocation { get; internal set; }

        public IntPtr IconHandle { get; internal set; }

        public int HResult { get; set; }
    }
}
