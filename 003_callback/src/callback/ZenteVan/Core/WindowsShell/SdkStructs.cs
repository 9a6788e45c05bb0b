namespace callback.ZenteVan.Core.WindowsShell
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;

    // Windows SDK structures (shobjidl_core.h, winuser.h, objidl.h, minwinbase.h, wingdi.h,
    // docobj.h). Field order and sizes follow the SDK; only fields the library reads or sets carry
    // richer types.

    /// <summary>
    /// IContextMenu::InvokeCommand parameters (CMINVOKECOMMANDINFOEX). String members are raw
    /// pointers: lpVerb may also hold a command id in its low word.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CMINVOKECOMMANDINFOEX
    {
        public int cbSize;
        public CMIC_MASK fMask;
        public IntPtr hwnd;
        public IntPtr lpVerb;
        public IntPtr lpParameters;
        public IntPtr lpDirectory;
        public SW nShow;
        public int dwHotKey;
        public IntPtr hIcon;
        public IntPtr lpTitle;
        public IntPtr lpVerbW;
        public IntPtr lpParametersW;
        public IntPtr lpDirectoryW;
        public IntPtr lpTitleW;
        public POINT ptInvoke;
    }

    /// <summary>
    /// Menu item information for GetMenuItemInfoW (MENUITEMINFOW).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct MENUITEMINFO
    {
        public int cbSize;
        public MIIM fMask;
        public MFT fType;
        public MFS fState;
        public int wID;
        public IntPtr hSubMenu;
        public IntPtr hbmpChecked;
        public IntPtr hbmpUnchecked;
        public IntPtr dwItemData;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string dwTypeData;
        public int cch;
        public IntPtr hbmpItem;
    }

    /// <summary>
    /// Column information for IColumnManager (CM_COLUMNINFO). The name holds at most
    /// MAX_COLUMN_NAME_LEN (80) characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CM_COLUMNINFO
    {
        public int cbSize;
        public CM_MASK dwMask;
        public CM_STATE dwState;
        public int uWidth;
        public int uDefaultWidth;
        public int uIdealWidth;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string wszName;
    }

    /// <summary>
    /// IOleCommandTarget::QueryStatus text (OLECMDTEXT). rgwz is the first character of a buffer
    /// of cwBuf characters that follows the header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct OLECMDTEXT
    {
        public OLECMDTEXTF cmdtextf;
        public int cwActual;
        public int cwBuf;
        public char rgwz;
    }

    /// <summary>
    /// A folder view's mode and flags (FOLDERSETTINGS).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FOLDERSETTINGS
    {
        public FOLDERVIEWMODE ViewMode;
        public FOLDERFLAGS fFlags;
    }

    /// <summary>
    /// Find data as the shell's file system bind data takes it (WIN32_FIND_DATAW). FILETIME and
    /// the file size are split in their 32-bit halves.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WIN32_FIND_DATA
    {
        public FileAttributes fileAttributes;
        public uint ftCreationTimeLow;
        public uint ftCreationTimeHigh;
        public uint ftLastAccessTimeLow;
        public uint ftLastAccessTimeHigh;
        public uint ftLastWriteTimeLow;
        public uint ftLastWriteTimeHigh;
        public uint fileSizeHigh;
        public uint fileSizeLow;
        public uint reserved0;
        public uint reserved1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string cAlternateFileName;
    }

    /// <summary>
    /// Stream or storage statistics (STATSTG). Times are FILETIME values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct STATSTG
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwcsName;
        public STGTY type;
        public long cbSize;
        public long mtime;
        public long ctime;
        public long atime;
        public STGM grfMode;
        public int grfLocksSupported;
        public Guid clsid;
        public int grfStateBits;
        public int reserved;
    }

    /// <summary>
    /// A logical font (LOGFONTW). The face name holds at most LF_FACESIZE (32) characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct LOGFONT
    {
        public int lfHeight;
        public int lfWidth;
        public int lfEscapement;
        public int lfOrientation;
        public int lfWeight;
        public byte lfItalic;
        public byte lfUnderline;
        public byte lfStrikeOut;
        public byte lfCharSet;
        public byte lfOutPrecision;
        public byte lfClipPrecision;
        public byte lfQuality;
        public byte lfPitchAndFamily;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string lfFaceName;
    }

    /// <summary>
    /// The preview handler frame's accelerator table (PREVIEWHANDLERFRAMEINFO).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PREVIEWHANDLERFRAMEINFO
    {
        public IntPtr haccel;
        public int cAccelEntries;
    }
}
