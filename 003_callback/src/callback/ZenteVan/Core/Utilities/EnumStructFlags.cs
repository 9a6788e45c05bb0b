using System;

namespace callback.ZenteVan.Core.Utilities
{
    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/objidl/ne-objidl-statflag"/>
    [Flags]
    public enum STATFLAG : int
    {
        /// <summary>
        /// Corresponds to the value of STATFLAG_DEFAULT in the STATFLAG enumeration.
        /// The pwcsName member points to a string containing the name.
        /// </summary>
        STATFLAG_DEFAULT = 0,

        /// <summary>
        /// Corresponds to the value of STATFLAG_NONAME in the STATFLAG enumeration.
        /// The pwcsName member is NULL and not returned.
        /// </summary>
        STATFLAG_NONAME = 1,

        /// <summary>
        /// Corresponds to the value of STATFLAG_NOOPEN in the STATFLAG enumeration.
        /// This causes a subset of the STATSTG structure to be returned
        /// that excludes items that require calling the IsDirty method to reliably return data.
        /// This flag is intended as an efficiency optimization for IStream implementations
        /// that would otherwise have to go to disk to return data not maintained in memory;
        /// it is not appropriate if IsDirty must be called to return reliable data.
        /// </summary>
        STATFLAG_NOOPEN = 2,
    }

    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/objidlbase/ne-objidlbase-stgc"/>
    [Flags]
    public enum STGC : int
    {
        /// <summary>
        /// Corresponds to the value of STGC_DEFAULT in the STGC enumeration.
        /// This flag specifies that the changes are to be written using the typical save-conversion semantics.
        /// Specifying this flag has the same effect as not specifying anything. Commit may fail
        /// if a new file with the same name as this compound file is created during the transacted
        /// session or if the new file has a datestamp that is later than the base time of the transaction.
        /// </summary>
        STGC_DEFAULT = 0,

        /// <summary>
        /// Corresponds to the value of STGC_OVERWRITE in the STGC enumeration.
        /// With this flag set, Commit does not check the modified time in the destination compound file to ensure
        /// that the file is not changed since the last time STGM_TRANSACTED was read.
        /// NoteSTGC_DEFAULT and STGC_OVERWRITE cannot be simultaneously specified.
        /// This flag ignores all other commit semantics (such as STGC_ONLYIFCURRENT) and
        /// should be carefully handled for all transactions to which it is attached.
        /// </summary>
        STGC_OVERWRITE = 1,

        /// <summary>
        /// Corresponds to the value of STGC_ONLYIFCURRENT in the STGC enumeration.
        /// With this flag set, Commit returns STG_E_NOTCURRENT if the changes cannot be committed
        /// because the current version of the compound file does not correspond to this transaction.
        /// Setting this flag causes Commit to check the modified time in the destination compound
        /// file to ensure that it has not changed since the last time the file is read in transacted mode.
        /// </summary>
        STGC_ONLYIFCURRENT = 2,

        /// <summary>
        /// Corresponds to the value of STGC_DANGEROUSLYCOMMITMERELYTODISKCACHE in the STGC enumeration.
        /// With this flag set, Commit performs a fast commit that flushes only the compound file cache (not the disk buffers).
        /// Flushing the compound file disk buffers risks compound file disk consistency under certain circumstances;
        /// unlike traditional flushes, however, it does allow data to be written to disk out of order.
        /// Consequently, when this flag is used, the commit process is significantly faster.
        /// Because the integrity of the compound file disk structure is guaranteed, the dangerous performance
        /// risks are the possibility of partial commits, which can be discovered using the IStorage::Stat method.
        /// NoteIn general, using this flag repeatedly causes performance degradation. It is advisable to limit use
        /// of this flag to intermediate commits and to perform final commits without it.
        /// </summary>
        STGC_DANGEROUSLYCOMMITMERELYTODISKCACHE = 4,

        /// <summary>
        /// The STGC_CONSOLIDATE flag attempts to reorganize the storage and stream allocation tables to achieve
        /// better placement and density of the data. It is a best effort implementation, and some implementations may do nothing.
        /// </summary>
        STGC_CONSOLIDATE = 8,
    }

    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/fileapi/nf-fileapi-createsymboliclinka#parameters"/>
    [Flags]
    public enum SYMLINK_FLAGS : int
    {
        /// <summary>
        /// The link target is an absolute or relative path,
        /// so the input path string is parsed to determine whether it is relative.
        /// The path is then converted to an absolute path, and saved in its absolute form.
        /// Use dwFlags = SYMLINK_FLAG_RELATIVE to create a relative path link.
        /// </summary>
        SYMLINK_FLAG_NONE = 0x0,

        /// <summary>
        /// The link target is a relative path
        /// that must be relative to the directory that contains the symbolic link.
        /// The path is converted to an absolute path at the time it is first traversed, and the absolute path is cached.
        /// </summary>
        SYMLINK_FLAG_RELATIVE = 0x1
    }

    /// <summary>
    /// Values mirror the native TOKEN_ELEVATION_TYPE, which starts at 1, so Unknown = 0 stands for
    /// a value the system never reports. Limited is the filtered token of an elevated pair, Full
    /// the elevated one.
    /// </summary>
    public enum TokenElevationType : int
    {
        Unknown = 0,
        Default = 1,
        Full = 2,
        Limited = 3
    }

    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/winuser/nf-winuser-setwindowdisplayaffinity"/>
    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/winmsg/window-styles"/>
    [Flags]
    public enum WDA : int
    {
        /// <summary>
        /// Meaning: No display affinity is set on the window.
        /// Support Information
        /// 
        /// Minimum supported Windows version      Windows 7
        /// Minimum support Windows Server version N/A
        /// Minimum supported Windows Phone version N/A
        /// </summary>
        WDA_NONE = 0x0,

        /// <summary>
        /// Meaning: Content is displayed on a monitor as normal.
        /// Support Information
        /// 
        /// Minimum supported Windows version      Windows 7
        /// Minimum support Windows Server version N/A
        /// Minimum supported Windows Phone version N/A
        /// </summary>
        WDA_MONITOR = 0x1,

        /// <summary>
        /// Meaning: Content is not displayed. No screenshots are taken of the window, and neither local nor remote desktop application sharing
        /// can be used to view the window. The window is totally invisible in any application trying to capture it. When using screen capture SDKs,
        /// the window is only ever visible when using BitBlit style captures. For display capture that uses DWM the window will be displayed as black-hole.
        /// if WDA_MONITOR and WS_EX_NOCLONE are both set, the content is displayed only on a monitor, not in
        /// thumbnails or local and remote application sharing.
        /// Support Information
        /// 
        /// Minimum supported Windows version      Windows 10 Version 2004
        /// Minimum support Windows Server version Windows Server 2019
        /// Minimum supported Windows Phone version N/A
        /// </summary>
        WDA_EXCLUDEFROMCAPTURE = 0x11,
    }

    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/winmsg/extended-window-styles"/>
    public enum WL : int
    {
        /// <summary>
        /// Negative indexes select system fields for GetWindowLong and SetWindowLong. Non-negative
        /// indexes are byte offsets into the window's extra memory.
        /// </summary>
        GWL_EXSTYLE = -20,
        /// <summary>
        /// The GWLP_ names hold pointer-sized values, so on 64-bit processes they must go through
        /// the Ptr variants of the window long calls, or the upper half is lost.
        /// </summary>
        GWLP_HINSTANCE = -6,
        GWL_HWNDPARENT = -8,
        GWLP_ID = -12,
        GWL_STYLE = -16,
        GWLP_USERDATA = -21,
        GWLP_WNDPROC = -4,

        /// <summary>
        /// Dialog offsets are byte offsets into the dialog's extra window memory. 4 and 8 assume
        /// 4-byte pointers; in a 64-bit process the native offsets are 8 and 16.
        /// </summary>
        DWLP_MSGRESULT = 0,
        DWLP_DLGPROC = 4,
        DWLP_USER = 8,
    }

    /// <summary>
    /// Options for walking find-data results. The values are distinct bits, so Recursive |
    /// DepthFirst = 3 combines both.
    /// </summary>
    [Flags]
    public enum Win32FindDataEnumerateOptions
    {
        None = 0,
        Recursive = 1,
        DepthFirst = 2,
        /// <summary>
        /// The three DontOverwrite bits (4, 8, 16) can be combined to skip an existing target for
        /// several reasons at once.
        /// </summary>
        DontOverwriteIfExists = 4,
        DontOverwriteIfIdentical = 8,
        DontOverwriteIfNewer = 16
    }
}
