/*
 * Carries one file dialog event for a folder. The dialog window, id lists for the folder, the
 * selection, items and results, the file type index, options and view flags arrive through
 * internal setters. A handler reports back through HResult, which starts as S_OK.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{
    [ComVisible(true)]
    public class FileDialogEventArgs : EventArgs
    {

        internal FileDialogEventArgs(FileDialogEventType type, ShellFolder folder)
        {
            Type = type;
            Folder = folder;
            HResult = ComConstants.S_OK;
        }

        public FileDialogEventType Type { get; }
        public ShellFolder Folder { get; }
        public IntPtr Hwnd { get; internal set; }
        public ShellItemIdList? FolderIdList { get; internal set; }
        public ShellItemIdList? CurrentSelectionIdList { get; internal set; }
        public ShellItemIdList[]? ResultsIdLists { get; internal set; }
        public ShellItemIdList[]? ItemsIdLists { get; internal set; }
        /// <summary>
        /// Both single-item views return null when their array is null or empty; otherwise they
        /// return only the first element.
        /// </summary>
        public ShellItemIdList? ItemIdList => ItemsIdLists?.FirstOrDefault();
        public ShellItemIdList? ResultIdList => ResultsIdLists?.FirstOrDefault();
        public Int32 FileTypeIndex { get; internal set; }
        public String? FileName { get; internal set; }
        public Boolean IsCommonDialog { get; internal set; }
        /// <summary>
        /// Both booleans are read from ViewFlags on each access, so they follow any later change to
        /// it.
        /// </summary>
        public Boolean IsFileSave => ViewFlags.HasFlag(CDB2GVF.CDB2GVF_ISFILESAVE);
        public Boolean IsFolderPicker => ViewFlags.HasFlag(CDB2GVF.CDB2GVF_ISFOLDERPICKER);
        public FILEOPENDIALOGOPTIONS Options { get; internal set; }
        public Int64 LParam { get; internal set; }
        public CDB2GVF ViewFlags { get; internal set; }
        public Int32 HResult { get; set; }
        
    }

}
