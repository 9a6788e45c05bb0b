/*
 * Carries folder initialization for an id list. The caller supplies the folder and an initial
 * HResult. A handler may replace Folder, change HResult, or set initialization and proxy cache
 * options, which start null.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public sealed class FolderInitEventArgs : EventArgs
    {

        internal FolderInitEventArgs(ShellItemIdList idList, ShellFolder folder, Int32 hresult)
        {
            IdList = idList;
            Folder = folder;
            HResult = hresult;
        }

        public ShellItemIdList IdList { get; }
        public ShellFolder Folder { get; set; }
        public Int32 HResult { get; set; }
        public ShellFolderInitializationOptions? InitializeOptions { get; set; }
        public ProxyCacheOptions? ProxyCacheOptions { get; set; }

    }

}
