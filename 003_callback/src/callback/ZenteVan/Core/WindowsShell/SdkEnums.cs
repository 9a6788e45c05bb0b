namespace callback.ZenteVan.Core.WindowsShell
{
    using System;

    // Windows SDK enumerations (shobjidl_core.h, shlobj_core.h, shellapi.h, winuser.h, objidl.h,
    // wtypes.h, shtypes.h, thumbcache.h). Only the values this library uses are listed, with the
    // values the SDK gives them.

    /// <summary>
    /// Shell item attributes (SFGAOF). SFGAO_NONE is the empty mask.
    /// </summary>
    [Flags]
    public enum SFGAO : uint
    {
        SFGAO_NONE = 0,
        SFGAO_CANCOPY = 0x00000001,
        SFGAO_CANMOVE = 0x00000002,
        SFGAO_CANLINK = 0x00000004,
        SFGAO_STORAGE = 0x00000008,
        SFGAO_CANRENAME = 0x00000010,
        SFGAO_CANDELETE = 0x00000020,
        SFGAO_HASPROPSHEET = 0x00000040,
        SFGAO_DROPTARGET = 0x00000100,
        SFGAO_PLACEHOLDER = 0x00000800,
        SFGAO_SYSTEM = 0x00001000,
        SFGAO_ENCRYPTED = 0x00002000,
        SFGAO_ISSLOW = 0x00004000,
        SFGAO_READONLY = 0x00040000,
        SFGAO_HIDDEN = 0x00080000,
        SFGAO_STREAM = 0x00400000,
        SFGAO_STORAGEANCESTOR = 0x00800000,
        SFGAO_COMPRESSED = 0x04000000,
        SFGAO_BROWSABLE = 0x08000000,
        SFGAO_FILESYSANCESTOR = 0x10000000,
        SFGAO_FOLDER = 0x20000000,
        SFGAO_FILESYSTEM = 0x40000000,
        SFGAO_HASSUBFOLDER = 0x80000000,
    }

    /// <summary>
    /// Storage access modes. STGM_READ and STGM_DIRECT are both zero: the default.
    /// </summary>
    [Flags]
    public enum STGM
    {
        STGM_READ = 0x00000000,
        STGM_DIRECT = 0x00000000,
        STGM_WRITE = 0x00000001,
        STGM_READWRITE = 0x00000002,
        STGM_SHARE_EXCLUSIVE = 0x00000010,
        STGM_SHARE_DENY_WRITE = 0x00000020,
        STGM_SHARE_DENY_READ = 0x00000030,
        STGM_CREATE = 0x00001000,
    }

    /// <summary>
    /// IContextMenu::QueryContextMenu flags.
    /// </summary>
    [Flags]
    public enum CMF : uint
    {
        CMF_NORMAL = 0x00000000,
        CMF_RESERVED = 0xffff0000,
    }

    /// <summary>
    /// Enumeration flags for IShellFolder::EnumObjects.
    /// </summary>
    [Flags]
    public enum SHCONTF
    {
        SHCONTF_CHECKING_FOR_CHILDREN = 0x00010,
        SHCONTF_FOLDERS = 0x00020,
        SHCONTF_NONFOLDERS = 0x00040,
        SHCONTF_INCLUDEHIDDEN = 0x00080,
        SHCONTF_FLATLIST = 0x04000,
        SHCONTF_INCLUDESUPERHIDDEN = 0x10000,
    }

    /// <summary>
    /// Display name forms for IShellItem::GetDisplayName.
    /// </summary>
    public enum SIGDN : uint
    {
        SIGDN_NORMALDISPLAY = 0x00000000,
        SIGDN_DESKTOPABSOLUTEPARSING = 0x80028000,
        SIGDN_DESKTOPABSOLUTEEDITING = 0x8004c000,
        SIGDN_FILESYSPATH = 0x80058000,
        SIGDN_URL = 0x80068000,
    }

    /// <summary>
    /// IShellView::SelectItem flags.
    /// </summary>
    [Flags]
    public enum SVSIF
    {
        SVSI_SELECT = 0x00000001,
        SVSI_EDIT = 0x00000003,
        SVSI_DESELECTOTHERS = 0x00000004,
    }

    /// <summary>
    /// Column state flags (SHCOLSTATEF).
    /// </summary>
    [Flags]
    public enum SHCOLSTATE
    {
        SHCOLSTATE_DEFAULT = 0x00000000,
        SHCOLSTATE_ONBYDEFAULT = 0x00000010,
        SHCOLSTATE_HIDDEN = 0x00000100,
    }

    /// <summary>
    /// Execution contexts for CoCreateInstance.
    /// </summary>
    [Flags]
    public enum CLSCTX
    {
        /// <summary>INPROC_SERVER | INPROC_HANDLER | LOCAL_SERVER | REMOTE_SERVER.</summary>
        CLSCTX_ALL = 0x17,
    }

    /// <summary>
    /// SHChangeNotify event identifiers.
    /// </summary>
    [Flags]
    public enum SHCNE
    {
        SHCNE_RENAMEITEM = 0x00000001,
        SHCNE_CREATE = 0x00000002,
        SHCNE_DELETE = 0x00000004,
        SHCNE_MKDIR = 0x00000008,
        SHCNE_RMDIR = 0x00000010,
        SHCNE_ATTRIBUTES = 0x00000800,
        SHCNE_UPDATEDIR = 0x00001000,
        SHCNE_UPDATEITEM = 0x00002000,
        SHCNE_RENAMEFOLDER = 0x00020000,
        SHCNE_EXTENDED_EVENT = 0x04000000,
        SHCNE_ASSOCCHANGED = 0x08000000,
        SHCNE_ALLEVENTS = 0x7FFFFFFF,
    }

    /// <summary>
    /// Extended events carried by SHCNE_EXTENDED_EVENT (shlobj_core.h).
    /// </summary>
    public enum SHCNEE
    {
    }

    /// <summary>
    /// SHChangeNotify flags: what the item parameters are, and delivery options.
    /// </summary>
    [Flags]
    public enum SHCNF : uint
    {
        SHCNF_IDLIST = 0x0000,
        SHCNF_DWORD = 0x0003,
        SHCNF_PATHW = 0x0005,
        SHCNF_FLUSH = 0x1000,
    }

    /// <summary>
    /// Folder view flags (FOLDERFLAGS).
    /// </summary>
    [Flags]
    public enum FOLDERFLAGS
    {
        FWF_NONE = 0x00000000,
        FWF_SNAPTOGRID = 0x00000004,
        FWF_USESEARCHFOLDER = 0x40000000,
    }

    /// <summary>
    /// Folder view modes. FVM_AUTO lets the view choose.
    /// </summary>
    public enum FOLDERVIEWMODE
    {
        FVM_AUTO = -1,
    }

    /// <summary>
    /// IFolderViewOptions flags.
    /// </summary>
    [Flags]
    public enum FOLDERVIEWOPTIONS
    {
        FVO_DEFAULT = 0x00000000,
    }

    /// <summary>
    /// Logical view modes (IFolderView2::SetViewModeAndIconSize and friends).
    /// </summary>
    public enum FOLDERLOGICALVIEWMODE
    {
        FLVM_FIRST = 1,
    }

    /// <summary>
    /// ITransferSource / IFileOperation transfer flags.
    /// </summary>
    [Flags]
    public enum TRANSFER_SOURCE_FLAGS
    {
        TSF_NORMAL = 0x0000,
    }

    /// <summary>
    /// Menu item types (MENUITEMINFO.fType).
    /// </summary>
    [Flags]
    public enum MFT
    {
        MFT_STRING = 0x00000000,
        MFT_RADIOCHECK = 0x00000200,
        MFT_SEPARATOR = 0x00000800,
    }

    /// <summary>
    /// MENUITEMINFO.fMask: which members are read or written.
    /// </summary>
    [Flags]
    public enum MIIM
    {
        MIIM_STATE = 0x00000001,
        MIIM_ID = 0x00000002,
        MIIM_SUBMENU = 0x00000004,
        MIIM_DATA = 0x00000020,
        MIIM_STRING = 0x00000040,
        MIIM_BITMAP = 0x00000080,
        MIIM_FTYPE = 0x00000100,
    }

    /// <summary>
    /// The predefined menu bitmaps that MENUITEMINFO.hbmpItem can hold instead of a bitmap handle.
    /// </summary>
    public enum HBMMENU
    {
    }

    /// <summary>
    /// TrackPopupMenu flags.
    /// </summary>
    [Flags]
    public enum TPM
    {
        TPM_RETURNCMD = 0x0100,
    }

    /// <summary>
    /// ShowWindow commands.
    /// </summary>
    public enum SW
    {
        SW_SHOWNORMAL = 1,
        SW_SHOW = 5,
    }

    /// <summary>
    /// SetWindowPos flags.
    /// </summary>
    [Flags]
    public enum SWP
    {
        SWP_NOMOVE = 0x0002,
        SWP_NOZORDER = 0x0004,
        SWP_NOACTIVATE = 0x0010,
    }

    /// <summary>
    /// Known folder retrieval flags.
    /// </summary>
    [Flags]
    public enum KNOWN_FOLDER_FLAG
    {
        KF_FLAG_DEFAULT = 0x00000000,
    }

    /// <summary>
    /// Perceived file types (AssocGetPerceivedType).
    /// </summary>
    public enum PERCEIVED
    {
        PERCEIVED_TYPE_FOLDER = -1,
        PERCEIVED_TYPE_DOCUMENT = 6,
    }

    /// <summary>
    /// Legacy special folder ids.
    /// </summary>
    public enum CSIDL
    {
        CSIDL_DESKTOP = 0x0000,
    }

    /// <summary>
    /// IExtractImage flags.
    /// </summary>
    [Flags]
    public enum IEIFLAG
    {
    }

    /// <summary>
    /// IThumbnailCache::GetThumbnail flags.
    /// </summary>
    [Flags]
    public enum WTS_FLAGS
    {
        WTS_NONE = 0x00000000,
    }

    /// <summary>
    /// IColumnManager::GetColumnCount / GetColumns flags.
    /// </summary>
    [Flags]
    public enum CM_ENUM_FLAGS
    {
        CM_ENUM_ALL = 0x00000001,
        CM_ENUM_VISIBLE = 0x00000002,
    }

    /// <summary>
    /// CM_COLUMNINFO.dwMask: which members are valid.
    /// </summary>
    [Flags]
    public enum CM_MASK
    {
        CM_MASK_WIDTH = 0x00000001,
        CM_MASK_DEFAULTWIDTH = 0x00000002,
        CM_MASK_IDEALWIDTH = 0x00000004,
        CM_MASK_NAME = 0x00000008,
        CM_MASK_STATE = 0x00000010,
    }

    /// <summary>
    /// IFileDialog options.
    /// </summary>
    [Flags]
    public enum FILEOPENDIALOGOPTIONS
    {
        FOS_PICKFOLDERS = 0x00000020,
        FOS_FORCEFILESYSTEM = 0x00000040,
    }

    /// <summary>
    /// IShellLink::Resolve flags.
    /// </summary>
    [Flags]
    public enum SLR
    {
    }

    /// <summary>
    /// Default context menu commands passed to a folder's callback (DFM_CMD_*).
    /// </summary>
    public enum DFM_CMD
    {
    }

    /// <summary>
    /// IShellItemImageFactory::GetImage flags.
    /// </summary>
    [Flags]
    public enum SIIGBF
    {
    }

    /// <summary>
    /// IExplorerBrowser options.
    /// </summary>
    [Flags]
    public enum EXPLORER_BROWSER_OPTIONS
    {
    }

    /// <summary>
    /// IExplorerBrowser::FillFromObject flags.
    /// </summary>
    [Flags]
    public enum EXPLORER_BROWSER_FILL_FLAGS
    {
    }

    /// <summary>
    /// INameSpaceTreeControlCustomDraw item inclusion flags.
    /// </summary>
    [Flags]
    public enum NMCII_FLAGS
    {
    }

    /// <summary>
    /// INameSpaceTreeControl::GetNextItem directions.
    /// </summary>
    public enum NSTCGNI
    {
        NSTCGNI_NEXT = 0,
    }

    /// <summary>
    /// SHGetFileInfo flags.
    /// </summary>
    [Flags]
    public enum SHGFI
    {
        SHGFI_ICON = 0x000000100,
        SHGFI_SYSICONINDEX = 0x000004000,
        SHGFI_ICONLOCATION = 0x000001000,
        SHGFI_USEFILEATTRIBUTES = 0x000000010,
    }

    /// <summary>
    /// FILEDESCRIPTOR.dwFlags: which members are valid.
    /// </summary>
    [Flags]
    public enum FD
    {
        FD_ATTRIBUTES = 0x00000004,
        FD_CREATETIME = 0x00000008,
        FD_ACCESSTIME = 0x00000010,
        FD_WRITESTIME = 0x00000020,
        FD_FILESIZE = 0x00000040,
        FD_UNICODE = unchecked((int)0x80000000),
    }

    /// <summary>
    /// SHFileOperation flags.
    /// </summary>
    [Flags]
    public enum FOF
    {
        /// <summary>SILENT | NOCONFIRMATION | NOERRORUI | NOCONFIRMMKDIR.</summary>
        FOF_NO_UI = 0x0614,
    }

    /// <summary>
    /// Shell description ids (SHDESCRIPTIONID.dwDescriptionId).
    /// </summary>
    public enum SHDID
    {
        SHDID_UNKNOWN = 0,
    }

    /// <summary>
    /// File type attribute flags, the EditFlags value of a file type.
    /// </summary>
    [Flags]
    public enum FILETYPEATTRIBUTEFLAGS
    {
        FTA_None = 0x00000000,
    }

    /// <summary>
    /// Sync transfer status, the value of System.SyncTransferStatus.
    /// </summary>
    [Flags]
    public enum SYNC_TRANSFER_STATUS
    {
    }

    /// <summary>
    /// The image a drop description shows.
    /// </summary>
    public enum DROPIMAGETYPE
    {
    }


    /// <summary>
    /// View status flags reported by IViewStatus.
    /// </summary>
    [Flags]
    public enum DEFVIEWSTATUS
    {
    }

    /// <summary>
    /// Which primary stream handler a placeholder opens.
    /// </summary>
    public enum FILE_PLACEHOLDER_STREAM_HANDLER
    {
    }

    /// <summary>
    /// Options for opening a placeholder's primary stream.
    /// </summary>
    [Flags]
    public enum FILE_PLACEHOLDER_OPEN_OPTION
    {
    }

    /// <summary>
    /// Options for saving a placeholder.
    /// </summary>
    [Flags]
    public enum PLACEHOLDER_SAVE_OPTION
    {
    }
}
