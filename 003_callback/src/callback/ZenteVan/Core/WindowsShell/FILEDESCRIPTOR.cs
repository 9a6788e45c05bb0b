/*
 * Builds shell FILEDESCRIPTOR records from a file path, a FileInfo or a shell ID list, laid out
 * sequentially as the native structure expects. Every builder starts with FD_UNICODE and a name,
 * then adds one FD flag for each field it manages to fill, so a reader uses only the fields whose
 * flag is set. Paths go through FromFileInfo. ID lists either read properties from a ShellItem, or
 * resolve through the Item wrapper: a non-blank file system path reuses the path route, and
 * anything else falls back to the wrapper's own properties.
 */
namespace callback.ZenteVan.Core.WindowsShell
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    using callback.ZenteVan.Core.Utilities;
    using callback.ZenteVan.Core.WindowsPropertySystem;

    /// <summary>
    /// Sequential layout with CharSet.Unicode makes cFileName marshal as UTF-16, which matches the
    /// FD_UNICODE flag every builder sets; field order decides the native offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FILEDESCRIPTOR
    {
        public FD dwFlags;
        public Guid clsid;
        public Size sizel;
        public Point pointl;
        public FileAttributes dwFileAttributes;
        public long ftCreationTime;
        public long ftLastAccessTime;
        public long ftLastWriteTime;
        /// <summary>
        /// The 64-bit size is split across these two words, with the low 32 bits in nFileSizeLow
        /// and the upper 32 bits in nFileSizeHigh.
        /// </summary>
        public uint nFileSizeHigh;
        public uint nFileSizeLow;

        /// <summary>
        /// Marshalled as an inline buffer of 260 UTF-16 characters including the terminator, so a
        /// longer name is cut to fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public String cFileName;

        /// <summary>
        /// Returns only the name, so descriptors with equal names print the same, and null is
        /// returned when no name was set.
        /// </summary>
        public override String ToString()
        {
            return this.cFileName;
        }

        public static FILEDESCRIPTOR FromFilePath(String filePath)
        {
            if (filePath == null) throw new ArgumentNullException(nameof(filePath));
            return FromFileInfo(new FileInfo(filePath));
        }

        public static FILEDESCRIPTOR FromIdList(IWithIdList idList)
        {
            if (idList == null) throw new ArgumentNullException(nameof(idList));

            var idL = idList.IdList;
            // An IWithIdList whose IdList is null is rejected as an argument error rather than
            // treated as empty.
            if (idL == null) throw new ArgumentException(null, nameof(idList));

            // A ShellItem is read through its property store; each property is optional and sets
            // its flag only when TryGetPropertyValue succeeds.
            var item = idList as ShellItem;
            if (item != null)
            {
                FILEDESCRIPTOR fd = new() { dwFlags = FD.FD_UNICODE, cFileName = item.DisplayName };

                Int64 size;
                if (item.TryGetPropertyValue(WindowsPropertySystem.System.Size, out size))
                {
                    fd.dwFlags |= FD.FD_FILESIZE;
                    // Example: a size of 4294967301 (0x1_0000_0005) gives nFileSizeLow 5 and
                    // nFileSizeHigh 1.
                    fd.nFileSizeLow = (UInt32)(size & 0xFFFFFFFF);
                    fd.nFileSizeHigh = (UInt32)(size >> 32);
                }

                FileAttributes fileAttribs;
                if (item.TryGetPropertyValue(WindowsPropertySystem.System.FileAttributes, out fileAttribs))
                {
                    fd.dwFlags |= FD.FD_ATTRIBUTES;
                    fd.dwFileAttributes = fileAttribs;
                }

                DateTime dt;
                // The same dt is reused for all three dates; ToFileTimeUtc throws for times before
                // 1601, and it runs only after IsValidFileTime has accepted the value.
                if (item.TryGetPropertyValue(WindowsPropertySystem.System.DateCreated, out dt) && Conversions.IsValidFileTime(dt))
                {
                    fd.dwFlags |= FD.FD_CREATETIME;
                    fd.ftCreationTime = dt.ToFileTimeUtc();
                }
                if (item.TryGetPropertyValue(WindowsPropertySystem.System.DateAccessed, out dt) && Conversions.IsValidFileTime(dt))
                {
                    fd.dwFlags |= FD.FD_ACCESSTIME;
                    fd.ftLastAccessTime = dt.ToFileTimeUtc();
                }
                if (item.TryGetPropertyValue(WindowsPropertySystem.System.DateModified, out dt) && Conversions.IsValidFileTime(dt))
                {
                    fd.dwFlags |= FD.FD_WRITESTIME;
                    fd.ftLastWriteTime = dt.ToFileTimeUtc();
                }

                return fd;
            }

            // Other ID list holders go through the Item wrapper, where a non-blank file system
            // path takes precedence over the shell properties.
            var wfs = Item.FromIDList(idList);
            String path = wfs.SIGDN_FILESYSPATH;
            if (!String.IsNullOrWhiteSpace(path))
            {
                // Safe: leads to regular file system folder item
                return FromFilePath(path);
            }

            {
                FILEDESCRIPTOR fd = new() { dwFlags = FD.FD_UNICODE, cFileName = wfs.SIGDN_NORMALDISPLAY };

                // Each wrapper property is nullable, so a null leaves its field at zero and its
                // flag clear.
                if (wfs.Size is Int64 size)
                {
                    fd.dwFlags |= FD.FD_FILESIZE;
                    fd.nFileSizeLow = (UInt32)(size & 0xFFFFFFFF);
                    fd.nFileSizeHigh = (UInt32)(size >> 32);
                }

                if (wfs.FileAttributes is FileAttributes fileAttribs)
                {
                    fd.dwFlags |= FD.FD_ATTRIBUTES;
                    fd.dwFileAttributes = fileAttribs;
                }

                if (wfs.DateCreated is DateTime dt && Conversions.IsValidFileTime(dt))
                {
                    fd.dwFlags |= FD.FD_CREATETIME;
                    fd.ftCreationTime = dt.ToFileTimeUtc();
                }
                if (wfs.DateAccessed is DateTime dt3 && Conversions.IsValidFileTime(dt3))
                {
                    fd.dwFlags |= FD.FD_ACCESSTIME;
                    fd.ftLastAccessTime = dt3.ToFileTimeUtc();
                }
                if (wfs.DateModified is DateTime dt2 && Conversions.IsValidFileTime(dt2))
                {
                    fd.dwFlags |= FD.FD_WRITESTIME;
                    fd.ftLastWriteTime = dt2.ToFileTimeUtc();
                }

                return fd;
            }
        }

        public static FILEDESCRIPTOR FromFileInfo(FileInfo info)
        {
            if (info == null) throw new ArgumentNullException(nameof(info));

            FILEDESCRIPTOR fd = new() { dwFlags = FD.FD_UNICODE, cFileName = info.Name };

            // FileInfo.Exists is false both for missing files and for directories, so either case
            // yields a descriptor with only the name and FD_UNICODE; this check also keeps Length
            // from being read on a missing file.
            if (info.Exists)
            {
                // Attributes and size are set together without further checks once Exists is true,
                // while each time stamp still has to pass IsValidFileTime on its own.
                fd.dwFlags |= FD.FD_ATTRIBUTES | FD.FD_FILESIZE;

                fd.nFileSizeLow = (UInt32)(info.Length & 0xFFFFFFFF);
                fd.nFileSizeHigh = (UInt32)(info.Length >> 32);

                fd.dwFileAttributes = info.Attributes;

                if (Conversions.IsValidFileTime(info.CreationTimeUtc))
                {
                    fd.ftCreationTime = info.CreationTimeUtc.ToFileTimeUtc();
                    fd.dwFlags |= FD.FD_CREATETIME;
                }
                if (Conversions.IsValidFileTime(info.LastAccessTimeUtc))
                {
                    fd.ftLastAccessTime = info.LastAccessTimeUtc.ToFileTimeUtc();
                    fd.dwFlags |= FD.FD_ACCESSTIME;
                }
                if (Conversions.IsValidFileTime(info.LastWriteTimeUtc))
                {
                    fd.ftLastWriteTime = info.LastWriteTimeUtc.ToFileTimeUtc();
                    fd.dwFlags |= FD.FD_WRITESTIME;
                }
            }

            return fd;
        }
    }
}
