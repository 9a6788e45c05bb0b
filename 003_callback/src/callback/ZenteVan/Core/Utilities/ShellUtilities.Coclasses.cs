namespace callback.ZenteVan.Core.Utilities
{
    using System.Runtime.InteropServices;

    // Windows SDK coclasses (exdisp.h, shobjidl_core.h, shlguid.h). Creating one creates the COM
    // object; the library then casts it to the interface it needs.
    public static partial class ShellUtilities
    {
        /// <summary>
        /// The collection of open shell windows (CLSID_ShellWindows). Its events are read through
        /// IConnectionPointContainer.
        /// </summary>
        [ComImport]
        [Guid("9BA05972-F6A8-11CF-A442-00A0C90A8F39")]
        [ClassInterface(ClassInterfaceType.None)]
        internal class ShellWindows
        {
        }

        /// <summary>
        /// A shell item object (CLSID_ShellItem), initialised through IInitializeWithFolder and
        /// the like.
        /// </summary>
        [ComImport]
        [Guid("9AC9FBE1-E0A2-4AD6-B4EE-E212013EA917")]
        [ClassInterface(ClassInterfaceType.None)]
        internal class ShellItem
        {
        }

        /// <summary>
        /// A folder shortcut (CLSID_FolderShortcut): a shell link that behaves as a folder.
        /// </summary>
        [ComImport]
        [Guid("0AFACED1-E828-11D1-9187-B532F1E9575D")]
        [ClassInterface(ClassInterfaceType.None)]
        internal class FolderShortcut
        {
        }
    }
}
