/*
 * Gathers folder view settings from a handler for one folder and window. The constructor puts
 * sentinel defaults in place so HasChanged can tell whether the handler set anything.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public sealed class GetFolderSettingsEventArgs : EventArgs
    {

        internal GetFolderSettingsEventArgs(
            GetFolderSettingsEventType type,
            ShellFolder folder,
            IntPtr hwnd)
        {
            Type = type;
            Folder = folder;
            ViewMode = FOLDERVIEWMODE.FVM_AUTO;
            GroupSubsetCount = -1;
            IconSize = -1;
            HResult = ComConstants.S_OK;
            Hwnd = hwnd;
        }

        /// <summary>
        /// Compares each setting to its starting value: FVM_AUTO, -1 for icon size and group subset
        /// count, FWF_NONE, null empty text, and a group key whose IsNull is true. GroupByDirection
        /// and HResult are not part of the test. Setting IconSize to 48 alone makes it true.
        /// </summary>
        internal Boolean HasChanged =>
            ViewMode != FOLDERVIEWMODE.FVM_AUTO || IconSize != -1 ||
            Flags != FOLDERFLAGS.FWF_NONE || EmptyText is not null ||
            GroupSubsetCount != -1 || !GroupByKey.IsNull;

        public GetFolderSettingsEventType Type { get; }
        public ShellFolder Folder { get; }
        public IntPtr Hwnd { get; }
        public FOLDERVIEWMODE ViewMode { get; set; }
        public Int32 IconSize { get; set; }
        public FOLDERFLAGS Flags { get; set; }
        public String? EmptyText { get; set; }
        public Int32 GroupSubsetCount { get; set; }
        public PropertyKey GroupByKey { get; set; }
        public ListSortDirection GroupByDirection { get; set; }
        public Int32 HResult { get; set; }

    }

}
