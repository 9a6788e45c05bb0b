/*
 * Wraps Win32 and native NT file APIs so that files and directories can be inspected and changed
 * by path, by open handle, or by volume GUID plus 128-bit file id. A FileSystemEntry instance is a
 * snapshot: path, id, times and attributes are filled once when it is built, either from an open
 * handle or from a directory-enumeration record, while storage, standard, reparse and USN data are
 * fetched lazily from FullName on first use. The static helpers share one pattern: open a handle
 * with the private CreateFile wrapper or OpenById, run a single query or set call, and close the
 * handle in a finally block. Most methods take throwOnError, which chooses between raising
 * Win32Exception and returning null, false, zero or default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace callback.ZenteVan.Core.Utilities
{
    // https://github.com/Microsoft/Windows-classic-samples/tree/main/Samples/ManagingReparsePoints
    // https://docs.microsoft.com/en-us/windows/win32/fileio/reparse-point-tags

    [SuppressMessage("Style", "IDE0017:Simplify object initialization", Justification = "<Pending>")]
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
    [SuppressMessage("Naming", "CA1720:Identifier contains type name", Justification = "<Pending>")]
    public sealed class FileSystemEntry
    {
        /// <summary>
        /// Reparse tags compared against the tag reported by the file system and against the first
        /// four bytes of raw reparse data in ParseLink.
        /// </summary>
        private const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;
        private const uint IO_REPARSE_TAG_SYMLINK = 0xA000000C;

        /// <summary>
        /// The value -1 that CreateFile and OpenFileById return on failure; IsInvalidHandle treats
        /// it and IntPtr.Zero alike as "no handle".
        /// </summary>
        internal static readonly IntPtr INVALID_HANDLE_VALUE = new(-1);

        /// <summary>
        /// Each Lazy field runs its query at most once per instance, so later reads return cached
        /// values even if the file changes on disk.
        /// </summary>
        private readonly Lazy<FILE_STORAGE_INFO> _storage;
        private readonly Lazy<uint> _reparseTag;
        private readonly Lazy<FILE_STANDARD_INFO> _standard;
        /// <summary>
        /// Filled only by the enumeration constructor; when null, AllocationSize falls back to the
        /// lazily queried standard info.
        /// </summary>
        private readonly long? _allocationSize;
        /// <summary>
        /// Set only from a directory record; when null, ReparsePointTag opens the file to ask for
        /// its tag.
        /// </summary>
        private readonly uint? _reparsePointTag;
        /// <summary>
        /// End-of-file size from a directory record; null for entries built from a handle, which
        /// then query standard info.
        /// </summary>
        private readonly long? _end;
        /// <summary>
        /// Set only for entries yielded by EnumerateChildren, so Parent needs no I/O for them;
        /// otherwise _parentEntry resolves the parent by path.
        /// </summary>
        private readonly FileSystemEntry _parent;
        private readonly Lazy<FileSystemEntry> _parentEntry;
        private readonly Lazy<FileSystemMountPoint> _mountPoint;
        private readonly Lazy<FileSystemSymbolicLink> _symbolicLink;
        /// <summary>
        /// Null when the USN query fails; Usn then reports 0.
        /// </summary>
        private readonly Lazy<long?> _usn;

        /// <summary>
        /// Mirrors the native basic-info block: four times as FILETIME ticks (100-nanosecond units
        /// since 1601, UTC) followed by attributes. It is used both to read and to write times and
        /// attributes by handle.
        /// </summary>
        internal struct FILE_BASIC_INFO
        {
            public long CreationTime;
            public long LastAccessTime;
            public long LastWriteTime;
            public long ChangeTime;
            public FileAttributes FileAttributes;

            /// <summary>
            /// The setters convert through DateTimeToFileTime, so a DateTime with Unspecified kind
            /// throws and DateTime.MinValue becomes 0.
            /// </summary>
            public DateTime CreationTimeUtc { get => FileTimeToUniversalDateTime(CreationTime); set => CreationTime = DateTimeToFileTime(value); }
            public DateTime LastAccessTimeUtc { get => FileTimeToUniversalDateTime(LastAccessTime); set => LastAccessTime = DateTimeToFileTime(value); }
            public DateTime LastWriteTimeUtc { get => FileTimeToUniversalDateTime(LastWriteTime); set => LastWriteTime = DateTimeToFileTime(value); }
            public DateTime ChangeTimeUtc { get => FileTimeToUniversalDateTime(ChangeTime); set => ChangeTime = DateTimeToFileTime(value); }
        }

        /// <summary>
        /// Sizes, link count and pending-delete state; marshalled as a whole, so field order must
        /// match the native struct.
        /// </summary>
        private struct FILE_STANDARD_INFO
        {
            public long AllocationSize;
            public long EndOfFile;
            public int NumberOfLinks;
            public bool DeletePending;
            public bool Directory;
        }

        /// <summary>
        /// Attributes plus reparse tag, used by GetReparsePointTag and GetAttributesById.
        /// </summary>
        private struct FILE_ATTRIBUTE_TAG_INFO
        {
            public FileAttributes FileAttributes;
            public uint ReparseTag;
        }

        /// <summary>
        /// Read from the NtQueryObject output; under CharSet.Unicode the Buffer pointer is
        /// marshalled into a managed string while the native block is still allocated.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OBJECT_NAME_INFORMATION
        {
            public ushort Length;
            public ushort MaximumLength;
            public string Buffer;
        }

        /// <summary>
        /// Sector and alignment sizes for the storage under the file, surfaced through the
        /// alignment properties.
        /// </summary>
        private struct FILE_STORAGE_INFO
        {
            public uint LogicalBytesPerSector;
            public uint PhysicalBytesPerSectorForAtomicity;
            public uint PhysicalBytesPerSectorForPerformance;
            public uint FileSystemEffectivePhysicalBytesPerSectorForAtomicity;
            public FileSystemStorageInfoFlags Flags;
            public uint ByteOffsetForSectorAlignment;
            public uint ByteOffsetForPartitionAlignment;
        }

        /// <summary>
        /// Setting DeleteFile to true and applying it by handle marks the file for deletion.
        /// </summary>
        private struct FILE_DISPOSITION_INFO
        {
            public bool DeleteFile;
        }

        /// <summary>
        /// Native rename request; the file name is variable length, so RenameByPath lays it out in
        /// a hand-sized buffer after this header instead of marshalling a string.
        /// </summary>
        private struct FILE_RENAME_INFO
        {
            public bool ReplaceIfExists;
            public IntPtr RootDirectory;
            public int FileNameLength;
            /// <summary>
            /// Only its offset matters: RenameByPath writes the real name, with terminator,
            /// starting there.
            /// </summary>
            public char FileName; // dummy
        }

#pragma warning disable IDE1006 // Naming Styles
        /// <summary>
        /// Values are implicit 0 to 3 and must keep this order; ExtendedFileIdType is the one used,
        /// holding a 16-byte id.
        /// </summary>
        private enum FILE_ID_TYPE
        {
            FileIdType,
            ObjectIdType,
            ExtendedFileIdType,
            MaximumFileIdType,
        }

        /// <summary>
        /// Native file-id descriptor; dwSize is set from the managed layout and FileId is always
        /// passed as exactly 16 bytes.
        /// </summary>
        private struct FILE_ID_DESCRIPTOR
        {
            public int dwSize;
            public FILE_ID_TYPE Type;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] FileId;
        }

        /// <summary>
        /// Only the leading fields of a USN record; GetUsn reads Usn, which sits at byte 24 (4 + 2
        /// + 2 + 8 + 8).
        /// </summary>
        private struct USN_RECORD_V2
        {
            public uint RecordLength;
            public ushort MajorVersion;
            public ushort MinorVersion;
            public ulong FileReferenceNumber;
            public ulong ParentFileReferenceNumber;
            public long Usn;
        }

        /// <summary>
        /// 64-bit volume serial number plus the 128-bit file id, which this class exposes as a
        /// Guid.
        /// </summary>
        private struct FILE_ID_INFO
        {
            public ulong VolumeSerialNumber;
            public Guid FileId;
        }

        /// <summary>
        /// One record of an extended directory listing; records are chained by NextEntryOffset
        /// inside one buffer.
        /// </summary>
        private struct FILE_ID_EXTD_DIR_INFO
        {
            public int NextEntryOffset;
            public uint FileIndex;
            public long CreationTime;
            public long LastAccessTime;
            public long LastWriteTime;
            public long ChangeTime;
            public long EndOfFile;
            public long AllocationSize;
            public FileAttributes FileAttributes;
            public int FileNameLength;
            public uint EaSize;
            public uint ReparsePointTag;
            public Guid FileId;
            /// <summary>
            /// Marks where the name begins; the fields before it add up to 88 bytes, and
            /// FileNameLength counts bytes, not characters.
            /// </summary>
            public char FileName;
        }

        /// <summary>
        /// Passed straight to GetFileInformationByHandleEx, so each member's implicit number must
        /// equal the native class value; inserting or reordering members would query the wrong
        /// class.
        /// </summary>
        private enum FILE_INFO_BY_HANDLE_CLASS
        {
            FileBasicInfo,
            FileStandardInfo,
            FileNameInfo,
            FileRenameInfo,
            FileDispositionInfo,
            FileAllocationInfo,
            FileEndOfFileInfo,
            FileStreamInfo,
            FileCompressionInfo,
            FileAttributeTagInfo,
            FileIdBothDirectoryInfo,
            FileIdBothDirectoryRestartInfo,
            FileIoPriorityHintInfo,
            FileRemoteProtocolInfo,
            FileFullDirectoryInfo,
            FileFullDirectoryRestartInfo,
            FileStorageInfo,
            FileAlignmentInfo,
            FileIdInfo,
            FileIdExtdDirectoryInfo,
            FileIdExtdDirectoryRestartInfo,
            FileDispositionInfoEx,
            FileRenameInfoEx,
            FileCaseSensitiveInfo,
            FileNormalizedNameInfo,
            MaximumFileInfoByHandleClass,
        }
#pragma warning restore IDE1006 // Naming Styles

        /// <summary>
        /// Win32 error codes: 18 ends directory enumeration, and 87 is remapped to 3 by OpenById or
        /// turned into the object-id message by ThrowObjectIdError.
        /// </summary>
        private const int ERROR_NO_MORE_FILES = 18;
        private const int ERROR_PATH_NOT_FOUND = 3;
        private const int ERROR_INVALID_PARAMETER = 87;

        #region External Methods

        /// <summary>
        /// The overloads below differ only in the struct passed by ref, so each query gets a
        /// correctly sized typed buffer; the IntPtr overloads serve variable-length data.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern IntPtr OpenFileById(IntPtr hVolumeHint, ref FILE_ID_DESCRIPTOR lpFileId, int dwDesiredAccess, int dwShareMode, IntPtr lpSecurityAttributes, int dwFlagsAndAttributes);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateFile(string lpFileName, int dwDesiredAccess, int dwShareMode, IntPtr lpSecurityAttributes, int dwCreationDisposition, int dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetFileAttributes(string lpFileName);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetFinalPathNameByHandle(IntPtr hFile, StringBuilder lpszFilePath, int cchFilePath, FinalPathOptions dwFlags);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool GetFileInformationByHandleEx(IntPtr hFile, FILE_INFO_BY_HANDLE_CLASS FileInformationClass,
            ref FILE_ATTRIBUTE_TAG_INFO info, int dwBufferSize);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool GetFileInformationByHandleEx(IntPtr hFile, FILE_INFO_BY_HANDLE_CLASS FileInformationClass,
            ref FILE_ID_INFO info, int dwBufferSize);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool GetFileInformationByHandleEx(IntPtr hFile, FILE_INFO_BY_HANDLE_CLASS FileInformationClass,
            ref FILE_STORAGE_INFO info, int dwBufferSize);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool GetFileInformationByHandleEx(IntPtr hFile, FILE_INFO_BY_HANDLE_CLASS FileInformationClass,
            ref FILE_BASIC_INFO info, int dwBufferSize);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool GetFileInformationByHandleEx(IntPtr hFile, FILE_INFO_BY_HANDLE_CLASS FileInformationClass,
            ref FILE_STANDARD_INFO info, int dwBufferSize);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool GetFileInformationByHandleEx(IntPtr hFile, FILE_INFO_BY_HANDLE_CLASS FileInformationClass,
            ref FILE_ID_EXTD_DIR_INFO info, int dwBufferSize);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool GetFileInformationByHandleEx(IntPtr hFile, FILE_INFO_BY_HANDLE_CLASS FileInformationClass,
            IntPtr info, int dwBufferSize);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool SetFileInformationByHandle(IntPtr hFile, FILE_INFO_BY_HANDLE_CLASS FileInformationClass,
            ref FILE_DISPOSITION_INFO info, int dwBufferSize);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool SetFileInformationByHandle(IntPtr hFile, FILE_INFO_BY_HANDLE_CLASS FileInformationClass,
            ref FILE_BASIC_INFO info, int dwBufferSize);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool SetFileInformationByHandle(IntPtr hFile, FILE_INFO_BY_HANDLE_CLASS FileInformationClass,
            IntPtr info, int dwBufferSize);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetFileAttributes(string lpFileName, FileAttributes dwFileAttributes);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateDirectory(string lpPathName, IntPtr lpSecurityAttributes);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool DeviceIoControl(IntPtr hDevice, int controlCode, IntPtr lpInBuffer, int nInBufferSize, IntPtr lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool DeviceIoControl(IntPtr hDevice, int controlCode, IntPtr lpInBuffer, int nInBufferSize, [In, Out] byte[] lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32")]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Native NT calls return an NTSTATUS (0 on success); RtlNtStatusToDosError turns a failure
        /// into a Win32 code for Win32Exception.
        /// </summary>
        [DllImport("ntdll")]
        private static extern int NtQueryObject(IntPtr Handle, int ObjectInformationClass, IntPtr ObjectInformation, int ObjectInformationLength, out int ReturnLength);

        [DllImport("ntdll")]
        private static extern int RtlNtStatusToDosError(int Status);

        [DllImport("ntdll")]
        private static extern byte RtlQueryProcessPlaceholderCompatibilityMode();

        [DllImport("ntdll")]
        private static extern byte RtlQueryThreadPlaceholderCompatibilityMode();

        [DllImport("ntdll")]
        private static extern int RtlSetProcessPlaceholderCompatibilityMode(byte mode);

        [DllImport("ntdll")]
        private static extern int RtlSetThreadPlaceholderCompatibilityMode(byte mode);

        #endregion

        /// <summary>
        /// Backup semantics lets CreateFile open directories as well as files; open-reparse-point
        /// opens a link itself rather than its target.
        /// </summary>
        private const int FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
        private const int FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000;

        private const int GENERIC_READ = unchecked((int)0x80000000);
        private const int GENERIC_WRITE = 0x40000000;

        private const int FILE_WRITE_ATTRIBUTES = 0x00000100;
        private const int FILE_LIST_DIRECTORY = 0x00000001;
        private const int DELETE = 0x00010000;

        /// <summary>
        /// Attribute bits not present in FileAttributes, tested against the raw integer by
        /// IsPathPinned and IsPathUnpinned.
        /// </summary>
        private const int FILE_ATTRIBUTE_PINNED = 0x00080000;
        private const int FILE_ATTRIBUTE_UNPINNED = 0x00100000;

        private const int INVALID_FILE_ATTRIBUTES = -1;
        private const int OPEN_EXISTING = 3;

        /// <summary>
        /// Device control codes for reading a file's USN record and its raw reparse data.
        /// </summary>
        private const int FSCTL_READ_FILE_USN_DATA = 0x900eb;
        private const int FSCTL_GET_REPARSE_POINT = 0x900a8;

        private const int ObjectNameInformation = 1;
        /// <summary>
        /// Status returned when the buffer is too small; GetNameInformation expects it from its
        /// first, zero-length call so it can learn the needed size.
        /// </summary>
        private const int STATUS_INFO_LENGTH_MISMATCH = unchecked((int)0xc0000004);

        /// <summary>
        /// Every constructor chains here, so all lazy fetchers exist before any field is filled;
        /// they capture the instance and only read FullName when first used.
        /// </summary>
        private FileSystemEntry()
        {
            _storage = new(GetStorageInfo);
            _standard = new(GetStandardInfo);
            _reparseTag = new(GetReparsePointTag);
            _parentEntry = new(GetParent);
            _mountPoint = new(GetMountPoint);
            _symbolicLink = new(GetSymbolicLink);
#pragma warning disable CA1826 // Do not use Enumerable methods on indexable collections
            // USN is read without throwing, so a failure shows up as a null cached value.
            _usn = new(() => GetUsn(FullName, false));
#pragma warning restore CA1826 // Do not use Enumerable methods on indexable collections
        }

        /// <summary>
        /// Builds a child from an enumeration record without opening the file: sizes, attributes,
        /// times, id and reparse tag all come from the record, and volume data is inherited from
        /// the parent.
        /// </summary>
        private FileSystemEntry(FileSystemEntry parent, ref FILE_ID_EXTD_DIR_INFO info, string name, ulong volumeSerialNumber, FileSystemVolume volume)
            : this()
        {
            _parent = parent;
            Name = name;
            // The child's path is the parent's path plus the record name, e.g. C:\a plus b.txt
            // gives C:\a\b.txt.
            FullName = Path.Combine(parent.FullName, name);
            VolumeSerialNumber = volumeSerialNumber;
            Volume = volume;
            _allocationSize = info.AllocationSize;
            _end = info.EndOfFile;
            Attributes = info.FileAttributes;
            Id = info.FileId;
            ChangeTimeUtc = FileTimeToUniversalDateTime(info.ChangeTime);
            CreationTimeUtc = FileTimeToUniversalDateTime(info.CreationTime);
            LastAccessTimeUtc = FileTimeToUniversalDateTime(info.LastAccessTime);
            LastWriteTimeUtc = FileTimeToUniversalDateTime(info.LastWriteTime);
            _reparsePointTag = info.ReparsePointTag;
        }

        /// <summary>
        /// Takes ownership of the handle: it is closed in the finally block whether the queries
        /// succeed or throw, so callers must not close it again.
        /// </summary>
        private FileSystemEntry(IntPtr handle)
            : this()
        {
            try
            {
                FILE_ID_INFO idInfo = new();
                // The file id query must succeed; failure throws through ThrowObjectIdError before
                // any other property is set.
                if (!GetFileInformationByHandleEx(handle, FILE_INFO_BY_HANDLE_CLASS.FileIdInfo, ref idInfo, Marshal.SizeOf<FILE_ID_INFO>()))
                    ThrowObjectIdError(Marshal.GetLastWin32Error());
                VolumeSerialNumber = idInfo.VolumeSerialNumber;
                Id = idInfo.FileId;
                // Matches the volume by the low 32 bits of the serial number, since the volume
                // list stores an int; Volume stays null when nothing matches.
                Volume = FileSystemVolume.EnumerateAll(false).FirstOrDefault(v => v.SerialNumber == (int)VolumeSerialNumber);
                // GetFinalPath throws on failure here, so a failed path lookup also aborts
                // construction.
                var s = GetFinalPath(handle, FinalPathOptions.VOLUME_NAME_DOS);
                Name = Path.GetFileName(s);
                // Strips the extended-length prefix so FullName is an ordinary DOS path such as
                // C:\a\b.txt.
                if (s.StartsWith(@"\\?\", StringComparison.Ordinal))
                    FullName = s[@"\\?\".Length..];
                else
                    FullName = s;
                // Unlike the id query, failure here is tolerated: times stay at default and
                // Attributes stays 0.
                FILE_BASIC_INFO basicInfo = new();
                if (GetFileInformationByHandleEx(handle, FILE_INFO_BY_HANDLE_CLASS.FileBasicInfo, ref basicInfo, Marshal.SizeOf<FILE_BASIC_INFO>()))
                {
                    ChangeTimeUtc = basicInfo.ChangeTimeUtc;
                    CreationTimeUtc = basicInfo.CreationTimeUtc;
                    LastAccessTimeUtc = basicInfo.LastAccessTimeUtc;
                    LastWriteTimeUtc = basicInfo.LastWriteTimeUtc;
                    Attributes = basicInfo.FileAttributes;
                }
            }
            finally
            {
                CloseHandle(handle);
            }
        }

        #region Properties

        /// <summary>
        /// Reads or sets the calling thread's placeholder compatibility mode through ntdll.
        /// </summary>
        public static PHCM ThreadPlaceholderCompatibilityMode
        {
            get
            {
                // If the native call throws, the default mode is reported instead of propagating
                // the exception.
                try
                {
                    return (PHCM)RtlQueryThreadPlaceholderCompatibilityMode();
                }
                catch
                {
                    return PHCM.PHCM_APPLICATION_DEFAULT;
                }
            }
            set
            {
                // Errors from setting the mode, including a thrown exception, are ignored, so a
                // failed set is silent.
                try
                {
                    RtlSetThreadPlaceholderCompatibilityMode((byte)value);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Same as the thread property but for the whole process; failures in get fall back to the
        /// default mode and failures in set are ignored.
        /// </summary>
        public static PHCM ProcessPlaceholderCompatibilityMode
        {
            get
            {
                try
                {
                    return (PHCM)RtlQueryProcessPlaceholderCompatibilityMode();
                }
                catch
                {
                    return PHCM.PHCM_APPLICATION_DEFAULT;
                }
            }
            set
            {
                try
                {
                    RtlSetProcessPlaceholderCompatibilityMode((byte)value);
                }
                catch
                {
                }
            }
        }

        public string Name { get; }

        public string FullName { get; }

        /// <summary>
        /// Prefers the parent passed in during enumeration; otherwise opens the parent directory on
        /// first access and caches it, which yields null for a root.
        /// </summary>
        public FileSystemEntry Parent { get => _parent ?? _parentEntry.Value; }

        public FileSystemMountPoint MountPoint { get => _mountPoint.Value; }

        public FileSystemSymbolicLink SymbolicLink { get => _symbolicLink.Value; }

        /// <summary>
        /// Enumerated entries answer from their record; others trigger a one-time standard-info
        /// query by path.
        /// </summary>
        public long AllocationSize { get => _allocationSize ?? _standard.Value.AllocationSize; }

        public int NumberOfLinks { get => _standard.Value.NumberOfLinks; }

        /// <summary>
        /// Directories always report 0; files use the record's end-of-file value or, failing that,
        /// the lazily queried standard info.
        /// </summary>
        public long Size { get => IsDirectory ? 0 : _end ?? _standard.Value.EndOfFile; }

        public bool IsDirectory { get => Attributes.HasFlag(FileAttributes.Directory); }

        public FileAttributes Attributes { get; }

        public DateTime ChangeTimeUtc { get; }

        public DateTime LastAccessTimeUtc { get; }

        public DateTime LastWriteTimeUtc { get; }

        public DateTime CreationTimeUtc { get; }

        public Guid Id { get; }

        /// <summary>
        /// The cheap tag comparison comes first; only if it fails is the reparse data read and
        /// parsed through MountPoint.
        /// </summary>
        public bool IsMountPoint { get => ReparsePointTag == IO_REPARSE_TAG_MOUNT_POINT || MountPoint != null; }

        public bool IsSymbolicLink { get => ReparsePointTag == IO_REPARSE_TAG_SYMLINK || SymbolicLink != null; }

        /// <summary>
        /// Enumerated entries carry their tag; others open the file on first use, and a failed
        /// query yields tag 0.
        /// </summary>
        public uint ReparsePointTag { get => _reparsePointTag ?? _reparseTag.Value; }

        /// <summary>
        /// Falls back to 0 when the USN could not be read, so 0 can mean either "no USN" or "query
        /// failed".
        /// </summary>
        public long Usn { get => _usn.Value ?? 0L; }

        public ulong VolumeSerialNumber { get; }

        public FileSystemVolume Volume { get; }

        /// <summary>
        /// These values all come from one lazily fetched storage-info query; if it fails, each
        /// reports 0.
        /// </summary>
        public uint ByteOffsetForPartitionAlignment { get => _storage.Value.ByteOffsetForPartitionAlignment; }

        public uint ByteOffsetForSectorAlignment { get => _storage.Value.ByteOffsetForSectorAlignment; }

        public uint FileSystemEffectivePhysicalBytesPerSectorForAtomicity { get => _storage.Value.FileSystemEffectivePhysicalBytesPerSectorForAtomicity; }

        public uint LogicalBytesPerSector { get => _storage.Value.LogicalBytesPerSector; }

        public uint PhysicalBytesPerSectorForAtomicity { get => _storage.Value.PhysicalBytesPerSectorForAtomicity; }

        public uint PhysicalBytesPerSectorForPerformance { get => _storage.Value.PhysicalBytesPerSectorForPerformance; }

        public FileSystemStorageInfoFlags StorageFlags { get => _storage.Value.Flags; }

        #endregion

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Opens FullName with no access rights and no sharing, asks for the final path, and closes
        /// the handle again; with throwOnError false an open failure returns null.
        /// </summary>
        public string GetFinalPath(FinalPathOptions options = FinalPathOptions.VOLUME_NAME_DOS, bool throwOnError = true)
        {
            return RunByPath(FullName, (h) => GetFinalPath(h, options, throwOnError), FileMode.Open, 0, FileShare.None, throwOnError);
        }

        /// <summary>
        /// Lazily lists a directory's immediate children from batches of extended directory
        /// records; non-directories yield nothing.
        /// </summary>
        public IEnumerable<FileSystemEntry> EnumerateChildren(int bufferSize = 4096, bool throwOnError = true)
        {
            if (!IsDirectory)
                yield break;
            // The buffer is at least 1024 bytes even if a smaller size is asked for; each call
            // fills it with as many whole records as fit.
            int size = Math.Max(1024, bufferSize);
            IntPtr buf = Marshal.AllocHGlobal(size);
            try
            {
                // Opened with list-directory access; the wrapper adds backup semantics, which is
                // what allows a directory handle.
                var h = CreateFile(throwOnError, FullName, FILE_LIST_DIRECTORY, 0, OPEN_EXISTING, OPEN_EXISTING);
                if (IsInvalidHandle(h))
                    yield break;
                try
                {
                    // Each query on the same handle continues where the previous batch stopped, so
                    // the loop repeats until the system reports no more files.
                    for (; ; )
                    {
                        if (!GetFileInformationByHandleEx(h, FILE_INFO_BY_HANDLE_CLASS.FileIdExtdDirectoryInfo, buf, size))
                        {
                            int lastError = Marshal.GetLastWin32Error();
                            if (lastError == ERROR_NO_MORE_FILES)
                                break;
                            // With throwOnError false, any other error simply ends the listing, so
                            // a partial result looks like a complete one.
                            if (throwOnError)
                                ThrowObjectIdError(lastError);
                            break;
                        }
                        IntPtr ptr = buf;
                        // Offset of the inline name within each record, fixed by the struct layout
                        // and reused for every record.
                        int offset = (int)Marshal.OffsetOf<FILE_ID_EXTD_DIR_INFO>("FileName");
                        for (; ; )
                        {
                            // Copies the record header out of the buffer, so the yielded entry
                            // does not depend on buffer contents that the next batch overwrites.
                            var info = Marshal.PtrToStructure<FILE_ID_EXTD_DIR_INFO>(ptr);
                            if (info.FileNameLength > 0)
                            {
                                // FileNameLength is in bytes, so a 10-byte name such as a.txt is
                                // read as 5 UTF-16 characters.
                                var name = Marshal.PtrToStringUni(ptr + offset, info.FileNameLength / 2);
                                // Skips the self and parent entries that directory listings
                                // include.
                                if (name != "." && name != "..")
                                {
                                    // Passing this as parent lets each child resolve Parent
                                    // without I/O and share the volume data.
                                    yield return new FileSystemEntry(this, ref info, name, VolumeSerialNumber, Volume);
                                }
                            }
                            // An offset of 0 marks the last record in the batch; otherwise ptr
                            // advances by that many bytes to the next record.
                            if (info.NextEntryOffset == 0)
                                break;
                            ptr += info.NextEntryOffset;
                        }
                    }
                }
                finally
                {
                    // Because this is an iterator, the handle and buffer stay alive while the
                    // caller enumerates and are released only when enumeration ends or is
                    // disposed.
                    CloseHandle(h);
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buf);
            }
        }

        /// <summary>
        /// Walks the whole tree below this directory, either depth-first by recursion or
        /// breadth-first with a growing work list.
        /// </summary>
        public IEnumerable<FileSystemEntry> EnumerateAllChildren(FileSystemEntryEnumerationOptions options = FileSystemEntryEnumerationOptions.None, int bufferSize = 4096, bool throwOnError = true)
        {
            if (!IsDirectory)
                yield break;
            // Breadth-first yields all direct children first, then each subdirectory's children in
            // the order the subdirectories were found.
            if (options.HasFlag(FileSystemEntryEnumerationOptions.BreadthFirst))
            {
                // Serves as a queue: subdirectories are appended while earlier ones are being
                // processed, and the index loop picks them up.
                var items = new List<FileSystemEntry>();
                foreach (var child in EnumerateChildren(bufferSize, throwOnError))
                {
                    yield return child;
                    if (child.IsDirectory)
                        items.Add(child);
                }
                // The condition rereads items.Count each pass, so directories added during the
                // loop are also visited.
                for (int i = 0; i < items.Count; i++)
                {
                    foreach (var child in items[i].EnumerateChildren(bufferSize, throwOnError))
                    {
                        yield return child;
                        if (child.IsDirectory)
                            items.Add(child);
                    }
                }
            }
            else
            {
                // Depth-first yields a directory and then its whole subtree before moving to the
                // next sibling.
                foreach (var child in EnumerateChildren(bufferSize, throwOnError))
                {
                    yield return child;
                    if (child.IsDirectory)
                        foreach (var subchild in child.EnumerateAllChildren(options, bufferSize, throwOnError))
                            yield return subchild;
                }
            }
        }

        /// <summary>
        /// Tests the pinned bit on the raw attributes; a missing path reads as attributes 0 and so
        /// reports false.
        /// </summary>
        public static bool IsPathPinned(string fullPath)
        {
            if (fullPath == null)
                throw new ArgumentNullException(nameof(fullPath));

            return ((int)GetAttributesByPath(fullPath) & FILE_ATTRIBUTE_PINNED) == FILE_ATTRIBUTE_PINNED;
        }

        /// <summary>
        /// Same test for the unpinned bit; a missing path also reports false.
        /// </summary>
        public static bool IsPathUnpinned(string fullPath)
        {
            if (fullPath == null)
                throw new ArgumentNullException(nameof(fullPath));

            return ((int)GetAttributesByPath(fullPath) & FILE_ATTRIBUTE_UNPINNED) == FILE_ATTRIBUTE_UNPINNED;
        }

        /// <summary>
        /// Central open helper: always adds backup semantics so directories open too, and throws
        /// Win32Exception on failure only when throwOnError is set; otherwise the caller gets the
        /// invalid handle back to check.
        /// </summary>
        private static IntPtr CreateFile(bool throwOnError, string fullPath, int access = 0, int flags = 0, int shareMode = 0, int creationDisposition = OPEN_EXISTING)
        {
            flags |= FILE_FLAG_BACKUP_SEMANTICS;
            IntPtr h = CreateFile(fullPath, access, shareMode, IntPtr.Zero, creationDisposition, flags, IntPtr.Zero);
            if (IsInvalidHandle(h) && throwOnError)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return h;
        }

        /// <summary>
        /// Opens the path with no access rights, asks the object manager for the handle's name, and
        /// closes the handle.
        /// </summary>
        public static string GetNameInformation(string fullPath, bool throwOnError = true)
        {
            var h = CreateFile(throwOnError, fullPath, 0, 0, 0, OPEN_EXISTING);
            if (IsInvalidHandle(h))
            {
                if (throwOnError)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return null;
            }
            try
            {
                return GetNameInformation(h, throwOnError);
            }
            finally
            {
                CloseHandle(h);
            }
        }

        /// <summary>
        /// Uses the usual two-call pattern: ask with an empty buffer to learn the needed length,
        /// then allocate and ask again.
        /// </summary>
        public static string GetNameInformation(IntPtr handle, bool throwOnError = true)
        {
            // Passing a zero-size buffer means the expected answer is the length-mismatch status,
            // with the needed size in len.
            int result = NtQueryObject(handle, ObjectNameInformation, IntPtr.Zero, 0, out int len);
            if (result != STATUS_INFO_LENGTH_MISMATCH)
            {
                // Any other success or failure on the probe means the size could not be learned;
                // success returns null, and failure throws only when asked to.
                if (result == 0 || !throwOnError)
                    return null;
                throw new Win32Exception(RtlNtStatusToDosError(result));
            }
            IntPtr buf = Marshal.AllocHGlobal(len);
            try
            {
                // The second call reuses len both as the buffer size and as the output length.
                result = NtQueryObject(handle, ObjectNameInformation, buf, len, out len);
                if (result != 0)
                {
                    if (throwOnError)
                        throw new Win32Exception(RtlNtStatusToDosError(result));
                    return null;
                }
                // The string is marshalled out of buf before the finally block frees it.
                return Marshal.PtrToStructure<OBJECT_NAME_INFORMATION>(buf).Buffer;
            }
            finally
            {
                Marshal.FreeHGlobal(buf);
            }
        }

        /// <summary>
        /// Opens the path, reads basic info by handle and wraps times and attributes in a
        /// FileSystemBasicInfo.
        /// </summary>
        public static FileSystemBasicInfo GetBasicInformation(string fullPath, bool throwOnError = true)
        {
            if (fullPath == null)
                throw new ArgumentNullException(nameof(fullPath));
            IntPtr handle = CreateFile(throwOnError, fullPath, 0, 0, 0, OPEN_EXISTING);
            if (IsInvalidHandle(handle))
            {
                if (throwOnError)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return null;
            }
            FILE_BASIC_INFO file = new();
            try
            {
                if (!GetFileInformationByHandleEx(handle, FILE_INFO_BY_HANDLE_CLASS.FileBasicInfo, ref file, Marshal.SizeOf<FILE_BASIC_INFO>()))
                {
                    if (throwOnError)
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    return null;
                }
                return new FileSystemBasicInfo(ref file);
            }
            finally
            {
                CloseHandle(handle);
            }
        }

        /// <summary>
        /// Error 87 from an id query is reported as the object-id message; any other code becomes a
        /// Win32Exception.
        /// </summary>
        private static void ThrowObjectIdError(int gle)
        {
            if (gle == ERROR_INVALID_PARAMETER)
                throw new ZenteVanCoreException("SHB0054: This file system entry doesn't support NTFS object ID.");
            throw new Win32Exception(gle);
        }

        /// <summary>
        /// Turns the volume serial number from GetIdWithVolumeSerialNumber into the matching
        /// volume's GUID string, keeping the file id.
        /// </summary>
        public static Tuple<string, Guid> GetIdWithVolumeGuid(string fullPath, bool throwOnError = true)
        {
            var t = GetIdWithVolumeSerialNumber(fullPath, throwOnError);
            if (t == null)
                return null;
            // Only the low 32 bits of the serial number are compared, matching how the volume list
            // stores it.
            var volume = FileSystemVolume.EnumerateAll(false).FirstOrDefault(v => v.SerialNumber == (int)t.Item1);
            if (volume != null)
                return new Tuple<string, Guid>(volume.Guid, t.Item2);
            // When no volume matches, the outcome depends on throwOnError:
            // InvalidOperationException or null.
            if (throwOnError)
                throw new InvalidOperationException();
            return null;
        }

        /// <summary>
        /// Opens the path and reads its file-id info, returning the volume serial number and the
        /// 128-bit id as a pair.
        /// </summary>
        public static Tuple<ulong, Guid> GetIdWithVolumeSerialNumber(string fullPath, bool throwOnError = true)
        {
            if (fullPath == null)
                throw new ArgumentNullException(nameof(fullPath));
            IntPtr h = CreateFile(throwOnError, fullPath, 0, 0, 0, OPEN_EXISTING);
            if (IsInvalidHandle(h))
            {
                if (throwOnError)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return null;
            }
            FILE_ID_INFO idInfo = new();
            try
            {
                if (!GetFileInformationByHandleEx(h, FILE_INFO_BY_HANDLE_CLASS.FileIdInfo, ref idInfo, Marshal.SizeOf<FILE_ID_INFO>()))
                {
                    if (throwOnError)
                        ThrowObjectIdError(Marshal.GetLastWin32Error());
                    return null;
                }
                return new Tuple<ulong, Guid>(idInfo.VolumeSerialNumber, idInfo.FileId);
            }
            finally
            {
                CloseHandle(h);
            }
        }

        /// <summary>
        /// Reads the file's current USN record through a device control and returns its Usn field,
        /// or null on failure when throwOnError is false.
        /// </summary>
        public static long? GetUsn(string fullPath, bool throwOnError = true)
        {
            if (fullPath == null)
                throw new ArgumentNullException(nameof(fullPath));
            var h = CreateFile(throwOnError, fullPath, 0, 0, 0, OPEN_EXISTING);
            if (IsInvalidHandle(h))
            {
                if (throwOnError)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return null;
            }
            try
            {
                // A fixed 4 KB output buffer receives the record; only its leading fields are
                // read.
                int bufferSize = 4096;
                IntPtr buffer = Marshal.AllocHGlobal(bufferSize);
                try
                {
                    if (DeviceIoControl(h, FSCTL_READ_FILE_USN_DATA, IntPtr.Zero, 0, buffer, bufferSize, out int dwBytesReturned, IntPtr.Zero))
                    {
                        var v2 = Marshal.PtrToStructure<USN_RECORD_V2>(buffer);
                        return v2.Usn;
                    }
                    else
                    {
                        if (throwOnError)
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                        return null;
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            finally
            {
                CloseHandle(h);
            }
        }

        /// <summary>
        /// Opens the reparse point itself, not its target, and parses its data as a mount point;
        /// null if it is anything else.
        /// </summary>
        public static FileSystemMountPoint GetMountPoint(string fullPath, bool throwOnError = true)
        {
            if (fullPath == null)
                throw new ArgumentNullException(nameof(fullPath));
            IntPtr h = CreateFile(throwOnError, fullPath, 0, FILE_FLAG_OPEN_REPARSE_POINT, 0, OPEN_EXISTING);
            if (IsInvalidHandle(h))
            {
                if (throwOnError)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return null;
            }
            try
            {
                return GetMountPoint(h, throwOnError);
            }
            finally
            {
                CloseHandle(h);
            }
        }

        /// <summary>
        /// Same as GetMountPoint but returns the data only when it parses as a symbolic link.
        /// </summary>
        public static FileSystemSymbolicLink GetSymbolicLink(string fullPath, bool throwOnError = true)
        {
            if (fullPath == null)
                throw new ArgumentNullException(nameof(fullPath));
            IntPtr h = CreateFile(throwOnError, fullPath, 0, FILE_FLAG_OPEN_REPARSE_POINT, 0, OPEN_EXISTING);
            if (IsInvalidHandle(h))
            {
                if (throwOnError)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return null;
            }
            try
            {
                return GetSymbolicLink(h, throwOnError);
            }
            finally
            {
                CloseHandle(h);
            }
        }

        /// <summary>
        /// Fewer than 4 bytes cannot hold a tag, so such data is treated as "no link".
        /// </summary>
        public static FileSystemMountPoint GetMountPoint(IntPtr handle, bool throwOnError = true)
        {
            var bytes = GetReparsePointData(handle, throwOnError);
            if (bytes == null || bytes.Length < 4)
                return null;
            return ParseLink(bytes) as FileSystemMountPoint;

        }

        public static FileSystemSymbolicLink GetSymbolicLink(IntPtr handle, bool throwOnError = true)
        {
            var bytes = GetReparsePointData(handle, throwOnError);
            if (bytes == null || bytes.Length < 4)
                return null;
            return ParseLink(bytes) as FileSystemSymbolicLink;
        }

        /// <summary>
        /// Parses raw reparse data: a 4-byte tag, 2-byte data length and 2 reserved bytes, then
        /// four 2-byte name offsets and lengths, then for symbolic links a 4-byte flags field, then
        /// the name buffer.
        /// </summary>
        private static object ParseLink(byte[] bytes)
        {
            int offset = 0;
            int tag = BitConverter.ToInt32(bytes, offset);
            bool isMountPoint = tag == unchecked((int)IO_REPARSE_TAG_MOUNT_POINT);
            bool isSymbolicLink = tag == unchecked((int)IO_REPARSE_TAG_SYMLINK);
            // Tags other than mount point and symbolic link yield null, so the public callers also
            // return null.
            if (!isMountPoint && !isSymbolicLink)
                return null;
            // Skips the data-length and reserved fields to reach the substitute-name offset.
            offset += 8;
            short subOffset = BitConverter.ToInt16(bytes, offset); offset += 2;
            short subLength = BitConverter.ToInt16(bytes, offset); offset += 2;
            short printOffset = BitConverter.ToInt16(bytes, offset); offset += 2;
            short printLength = BitConverter.ToInt16(bytes, offset); offset += 2; ;
            // Mount points have no flags field, so their name buffer starts right after the
            // lengths.
            SYMLINK_FLAGS flags = SYMLINK_FLAGS.SYMLINK_FLAG_NONE;
            if (isSymbolicLink)
            {
                flags = (SYMLINK_FLAGS)BitConverter.ToInt32(bytes, offset); offset += 4;
            }
            // Offsets and lengths are in bytes relative to the name buffer, which starts at byte
            // 16 for mount points and at byte 20 for symbolic links; a name of length 0 becomes
            // null.
            var subName = subLength > 0
                ? Encoding.Unicode.GetString(bytes, offset + subOffset, subLength)
                : null;
            var printName = printLength > 0
                ? Encoding.Unicode.GetString(bytes, offset + printOffset, printLength)
                : null;
            if (isMountPoint)
                return new FileSystemMountPoint(subName, printName);
            else
                return new FileSystemSymbolicLink(subName, printName, flags);
        }

        /// <summary>
        /// Opens the reparse point itself and returns its raw data bytes, closing the handle
        /// afterwards.
        /// </summary>
        public static byte[] GetReparsePointData(string fullPath, bool throwOnError = true)
        {
            if (fullPath == null)
                throw new ArgumentNullException(nameof(fullPath));
            IntPtr h = CreateFile(throwOnError, fullPath, 0, FILE_FLAG_OPEN_REPARSE_POINT, 0, OPEN_EXISTING);
            if (IsInvalidHandle(h))
            {
                if (throwOnError)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return null;
            }
            try
            {
                return GetReparsePointData(h, throwOnError);
            }
            finally
            {
                CloseHandle(h);
            }
        }

        public static byte[] GetReparsePointData(IntPtr handle, bool throwOnError = true)
        {
            // 16 KB is the largest reparse data the system returns, so one call always fits.
            int bufferSize = 16 * 1024;
            byte[] bytes = new byte[bufferSize];
            if (DeviceIoControl(handle, FSCTL_GET_REPARSE_POINT, IntPtr.Zero, 0, bytes, bufferSize, out int returnedSize, IntPtr.Zero))
            {
                // Trims the result to the bytes actually returned, so callers see only real data.
                byte[] buffer = new byte[returnedSize];
                Array.Copy(bytes, buffer, returnedSize);
                return buffer;
            }
            if (throwOnError)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return null;
        }

        /// <summary>
        /// Resolves a path to its final DOS form without the extended-length prefix; returns null
        /// if the path cannot be opened and throwOnError is false.
        /// </summary>
        public static string GetFullPath(string path, bool throwOnError = true)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            IntPtr h = CreateFile(throwOnError, path, 0, 0, 0, OPEN_EXISTING);
            if (IsInvalidHandle(h))
                return null;
            try
            {
                return GetFullPath(h, throwOnError);
            }
            finally
            {
                CloseHandle(h);
            }
        }

        /// <summary>
        /// Final path with the extended-length prefix removed, e.g. \\?\C:\a\b.txt becomes
        /// C:\a\b.txt.
        /// </summary>
        public static string GetFullPath(IntPtr handle, bool throwOnError = true)
        {
            var s = GetFinalPath(handle, FinalPathOptions.VOLUME_NAME_DOS, throwOnError);
            if (s == null)
                return null;
            if (s.StartsWith(@"\\?\", StringComparison.Ordinal))
                return s[@"\\?\".Length..];
            return s;
        }

        /// <summary>
        /// Opens the path and returns the system's final path for it in the form chosen by options.
        /// </summary>
        public static string GetFinalPath(string path, FinalPathOptions options = FinalPathOptions.VOLUME_NAME_DOS, bool throwOnError = true)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            IntPtr h = CreateFile(throwOnError, path, 0, 0, 0, OPEN_EXISTING);
            if (IsInvalidHandle(h))
                return null;
            try
            {
                return GetFinalPath(h, options, throwOnError);
            }
            finally
            {
                CloseHandle(h);
            }
        }

        /// <summary>
        /// Two calls: the first, with no buffer, returns the needed length in characters; the
        /// second fills a buffer of that size.
        /// </summary>
        public static string GetFinalPath(IntPtr handle, FinalPathOptions options = FinalPathOptions.VOLUME_NAME_DOS, bool throwOnError = true)
        {
            // Returns 0 on failure; otherwise the size needed including the terminating null, e.g.
            // 15 for \\?\C:\a\b.txt.
            int n = GetFinalPathNameByHandle(handle, null, 0, options);
            if (n == 0)
            {
                if (throwOnError)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return null;
            }
            StringBuilder sb = new(n);
            if (GetFinalPathNameByHandle(handle, sb, sb.Capacity, options) == 0)
            {
                if (throwOnError)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return null;
            }
            return sb.ToString();
        }

        /// <summary>
        /// A missing path reads as attributes 0, so it reports false rather than throwing; a null
        /// path throws ArgumentNullException.
        /// </summary>
        public static bool DirectoryExistsByPath(string path)
        {
            return GetAttributesByPath(path).HasFlag(FileAttributes.Directory);
        }

        /// <summary>
        /// Calls GetFileAttributes directly, so a missing path gives false and any existing
        /// non-directory gives true.
        /// </summary>
        public static bool FileExistsByPath(string path)
        {
            int result = GetFileAttributes(path);
            if (result == INVALID_FILE_ATTRIBUTES)
                return false;
            FileAttributes attributes = (FileAttributes)result;
            return !attributes.HasFlag(FileAttributes.Directory);
        }

        /// <summary>
        /// True for any path whose attributes can be read, file or directory.
        /// </summary>
        public static bool ExistsByPath(string path)
        {
            return GetFileAttributes(path) != INVALID_FILE_ATTRIBUTES;
        }

        /// <summary>
        /// Opens by id without throwing; the zero handle from a failed open means "not found".
        /// Closing is attempted either way.
        /// </summary>
        public static bool ExistsById(string volumeGuid, Guid id)
        {
            var handle = OpenById(volumeGuid, id, 0, FileShare.None, false);
            bool result = handle != IntPtr.Zero;
            CloseHandle(handle);
            return result;
        }

        /// <summary>
        /// Returns 0 when the id cannot be opened or the query fails, which is indistinguishable
        /// from a file with no attributes set.
        /// </summary>
        public static FileAttributes GetAttributesById(string volumeGuid, Guid id)
        {
            FILE_ATTRIBUTE_TAG_INFO info = new();
            var handle = OpenById(volumeGuid, id, 0, FileShare.None, false);
            if (IsInvalidHandle(handle))
                return 0;
            bool ok = GetFileInformationByHandleEx(handle, FILE_INFO_BY_HANDLE_CLASS.FileAttributeTagInfo, ref info, Marshal.SizeOf<FILE_ATTRIBUTE_TAG_INFO>());
            CloseHandle(handle);
            if (!ok)
                return 0;
            return info.FileAttributes;
        }

        /// <summary>
        /// Maps the invalid-attributes result to 0, so callers that test flags see "none set" for
        /// missing paths.
        /// </summary>
        public static FileAttributes GetAttributesByPath(string path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            int result = GetFileAttributes(path);
            if (result == INVALID_FILE_ATTRIBUTES)
                return 0;
            return (FileAttributes)result;
        }

        /// <summary>
        /// The entry takes ownership of a valid handle and closes it, even when construction fails.
        /// </summary>
        public static FileSystemEntry FromHandle(IntPtr handle, bool throwOnError = true)
        {
            if (handle == IntPtr.Zero || handle == INVALID_HANDLE_VALUE)
            {
                if (throwOnError)
                    throw new ArgumentException(null, nameof(handle));
                return null;
            }
            try
            {
                // With throwOnError false, any exception from construction, including a failed id
                // or path query, is turned into null.
                return new FileSystemEntry(handle);
            }
            catch
            {
                if (throwOnError)
                    throw;
                return null;
            }
        }

        /// <summary>
        /// Opens the path and hands the handle to the constructor, which closes it; returns null
        /// when the open fails without throwing.
        /// </summary>
        public static FileSystemEntry FromPath(string path, bool throwOnError = true)
        {
            IntPtr h = CreateFile(throwOnError, path, 0, 0, 0, OPEN_EXISTING);
            if (IsInvalidHandle(h))
                return null;
            return new FileSystemEntry(h);
        }

        /// <summary>
        /// Maps the three FileAccess values to generic read or write rights; any other number
        /// passes through as a raw access mask, which lets SetBasicInformationById pass
        /// write-attributes access as 0x100.
        /// </summary>
        private static int ToAccess(FileAccess access)
        {
            if (access == FileAccess.Read)
                return GENERIC_READ;
            if (access == FileAccess.Write)
                return GENERIC_WRITE;
            if (access == FileAccess.ReadWrite)
                return GENERIC_READ | GENERIC_WRITE;
            return (int)access;
        }

        /// <summary>
        /// Returns a raw handle that the caller must close, e.g. with Close; on failure without
        /// throwing it returns IntPtr.Zero.
        /// </summary>
        public static IntPtr OpenByPath(string path, FileMode mode = FileMode.Open, FileAccess access = FileAccess.Read, FileShare share = FileShare.ReadWrite | FileShare.Delete, bool throwOnError = true)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            int _access = ToAccess(access);
            // FileMode and FileShare are cast straight through, so FileMode.Open (3) becomes the
            // open-existing disposition.
            var h = CreateFile(path, _access, (int)share, IntPtr.Zero, (int)mode, FILE_FLAG_BACKUP_SEMANTICS, IntPtr.Zero);
            if (IsInvalidHandle(h))
            {
                if (throwOnError)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return IntPtr.Zero;
            }
            return h;
        }

        /// <summary>
        /// Opens the path, runs action with the handle and always closes it, even if action throws;
        /// nothing runs when the open fails without throwing.
        /// </summary>
        public static void RunByPath(string path, Action<IntPtr> action, FileMode mode = FileMode.Open, FileAccess access = FileAccess.Read, FileShare share = FileShare.ReadWrite | FileShare.Delete, bool throwOnError = true)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            var h = OpenByPath(path, mode, access, share, throwOnError);
            if (IsInvalidHandle(h))
                return;
            try
            {
                action(h);
            }
            finally
            {
                CloseHandle(h);
            }
        }

        /// <summary>
        /// Same as the Action form but returns func's result, or default when the path could not be
        /// opened.
        /// </summary>
        public static T RunByPath<T>(string path, Func<IntPtr, T> func, FileMode mode = FileMode.Open, FileAccess access = FileAccess.Read, FileShare share = FileShare.ReadWrite | FileShare.Delete, bool throwOnError = true)
        {
            if (func == null)
                throw new ArgumentNullException(nameof(func));
            var h = OpenByPath(path, mode, access, share, throwOnError);
            if (IsInvalidHandle(h))
                return default;
            try
            {
                return func(h);
            }
            finally
            {
                CloseHandle(h);
            }
        }

        /// <summary>
        /// Uses the Guid's 16 bytes as an extended file id on the given volume and builds an entry
        /// from the handle.
        /// </summary>
        public static FileSystemEntry FromId(string volumeGuid, Guid id, bool throwOnError = true)
        {
            return FromId(volumeGuid, FILE_ID_TYPE.ExtendedFileIdType, id.ToByteArray(), FILE_FLAG_BACKUP_SEMANTICS, throwOnError);
        }

        private static FileSystemEntry FromId(string volumeGuid, FILE_ID_TYPE type, byte[] id, int dwFlagsAndAttributes, bool throwOnError)
        {
            var h = OpenById(volumeGuid, type, id, dwFlagsAndAttributes, 0, FileShare.None, throwOnError);
            if (IsInvalidHandle(h))
                return null;
            return new FileSystemEntry(h);
        }

        /// <summary>
        /// Returns false for zero or invalid handles instead of passing them to CloseHandle.
        /// </summary>
        public static bool Close(IntPtr handle)
        {
            if (IsInvalidHandle(handle))
                return false;
            return CloseHandle(handle);
        }

        /// <summary>
        /// Opens by id, runs action with the handle and always closes it; nothing runs when the
        /// open fails without throwing.
        /// </summary>
        public static void RunById(string volumeGuid, Guid id, Action<IntPtr> action, FileAccess access = FileAccess.Read, FileShare share = FileShare.ReadWrite | FileShare.Delete, bool throwOnError = true)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            var h = OpenById(volumeGuid, id, access, share, throwOnError);
            if (IsInvalidHandle(h))
                return;
            try
            {
                action(h);
            }
            finally
            {
                CloseHandle(h);
            }
        }

        public static T RunById<T>(string volumeGuid, Guid id, Func<IntPtr, T> func, FileAccess access = FileAccess.Read, FileShare share = FileShare.ReadWrite | FileShare.Delete, bool throwOnError = true)
        {
            if (func == null)
                throw new ArgumentNullException(nameof(func));
            var h = OpenById(volumeGuid, id, access, share, throwOnError);
            if (IsInvalidHandle(h))
                return default;
            try
            {
                return func(h);
            }
            finally
            {
                CloseHandle(h);
            }
        }

        /// <summary>
        /// Creates one directory with default security; fails if the parent does not exist or the
        /// directory already exists.
        /// </summary>
        public static bool CreateDirectoryByPath(string path, bool throwOnError = true)
        {
            if (!CreateDirectory(path, IntPtr.Zero))
            {
                if (throwOnError)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves the id to its current final path and sets attributes by path; returns 0 if the
        /// id cannot be opened or the set fails.
        /// </summary>
        public static FileAttributes SetAttributesById(string volumeGuid, Guid id, FileAttributes attributes, bool throwOnError = true)
        {
            var entry = FromId(volumeGuid, id, throwOnError);
            if (entry == null)
                return 0;
            if (!SetAttributesByPath(entry.GetFinalPath(), attributes, throwOnError))
                return 0;
            return entry.Attributes;
        }

        /// <summary>
        /// Replaces the whole attribute set of the path with the given value.
        /// </summary>
        public static bool SetAttributesByPath(string path, FileAttributes attributes, bool throwOnError = true)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            if (!SetFileAttributes(path, attributes))
            {
                if (throwOnError)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return false;
            }
            return true;
        }

        public static bool SetBasicInformationByPath(string path, FileSystemBasicInfo basicInfo, bool throwOnError = true)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            if (basicInfo == null)
                throw new ArgumentNullException(nameof(basicInfo));
            return SetBasicInformationByPath(path, basicInfo.CreationTime, basicInfo.LastAccessTime, basicInfo.LastWriteTime, basicInfo.ChangeTime, basicInfo.Attributes, throwOnError);
        }

        /// <summary>
        /// Opens with write-attributes access only, which is all that setting times and attributes
        /// by handle needs.
        /// </summary>
        public static bool SetBasicInformationByPath(string path, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, FileAttributes attributes, bool throwOnError = true)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            var h = CreateFile(throwOnError, path, FILE_WRITE_ATTRIBUTES, 0, 0, OPEN_EXISTING);
            if (IsInvalidHandle(h))
                return false;
            try
            {
                return SetBasicInformationByHandle(h, creationTime, lastAccessTime, lastWriteTime, changeTime, attributes, throwOnError);
            }
            finally
            {
                CloseHandle(h);
            }
        }

        /// <summary>
        /// Renames or moves a file by handle; a bare name stays in the same directory, while a name
        /// with a separator must be a full rooted path.
        /// </summary>
        public static bool RenameByPath(string path, string newName, bool throwOnError = true)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            if (newName == null)
                throw new ArgumentNullException(nameof(newName));
            string filename;
            // E.g. path C:\a\x.txt with newName y.txt gives C:\a\y.txt; a path with no directory
            // part uses newName as it is.
            if (newName.IndexOf(Path.DirectorySeparatorChar) < 0)
            {
                var dir = Path.GetDirectoryName(path);
                if (string.IsNullOrEmpty(dir))
                    filename = newName;
                else
                    filename = Path.Combine(dir, newName);
            }
            else
            {
                // A relative name that contains a separator, such as b\y.txt, is rejected with
                // ArgumentException.
                if (!Path.IsPathRooted(newName))
                    throw new ArgumentException(null, nameof(newName));
                filename = newName;
            }
            // Renaming by handle needs delete access on the source.
            var h = CreateFile(throwOnError, path, DELETE, 0, 0, OPEN_EXISTING);
            if (IsInvalidHandle(h))
                return false;
            try
            {
                // ReplaceIfExists stays false and RootDirectory zero, so the target is taken as a
                // full path and an existing target makes the call fail.
                FILE_RENAME_INFO info = new();
                info.FileNameLength = 2 * filename.Length;
                int offset = (int)Marshal.OffsetOf<FILE_RENAME_INFO>("FileName");
                int size = offset + info.FileNameLength + 2;
                IntPtr ptr = Marshal.AllocHGlobal(size);
                try
                {
                    Marshal.StructureToPtr(info, ptr, false);
                    // The name is copied as UTF-16 characters after the header is written,
                    // overwriting the placeholder field.
                    var arr = (filename + '\0').ToCharArray();
                    Marshal.Copy(arr, 0, ptr + offset, arr.Length);
                    if (!SetFileInformationByHandle(h, FILE_INFO_BY_HANDLE_CLASS.FileRenameInfo, ptr, size))
                    {
                        if (throwOnError)
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                        return false;
                    }
                    return true;
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            finally
            {
                CloseHandle(h);
            }
        }

        /// <summary>
        /// Resolves the id to its current path, then renames by path with the same rules for
        /// newName.
        /// </summary>
        public static bool RenameById(string volumeGuid, Guid id, string newName, bool throwOnError = true)
        {
            if (volumeGuid == null)
                throw new ArgumentNullException(nameof(volumeGuid));
            if (newName == null)
                throw new ArgumentNullException(nameof(newName));
            var entry = FromId(volumeGuid, id, throwOnError);
            if (entry == null)
                return false;
            return RenameByPath(entry.GetFinalPath(), newName, throwOnError);
        }

        /// <summary>
        /// Unpacks a FileSystemBasicInfo and sets its times and attributes on the file with the
        /// given id.
        /// </summary>
        public static bool SetBasicInformationById(string volumeGuid, Guid id, FileSystemBasicInfo basicInfo, bool throwOnError = true)
        {
            if (volumeGuid == null)
                throw new ArgumentNullException(nameof(volumeGuid));
            return SetBasicInformationById(volumeGuid, id, basicInfo.CreationTime, basicInfo.LastAccessTime, basicInfo.LastWriteTime, basicInfo.ChangeTime, basicInfo.Attributes, throwOnError);
        }

        public static bool SetBasicInformationById(string volumeGuid, Guid id, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, FileAttributes attributes, bool throwOnError = true)
        {
            if (volumeGuid == null)
                throw new ArgumentNullException(nameof(volumeGuid));
            // The write-attributes right is passed as a raw FileAccess value, which ToAccess lets
            // through unchanged.
            var h = OpenById(volumeGuid, id, (FileAccess)FILE_WRITE_ATTRIBUTES, FileShare.None, throwOnError);
            if (IsInvalidHandle(h))
                return false;
            try
            {
                return SetBasicInformationByHandle(h, creationTime, lastAccessTime, lastWriteTime, changeTime, attributes, throwOnError);
            }
            finally
            {
                CloseHandle(h);
            }
        }

        /// <summary>
        /// Shared by the path and id setters; each time goes through DateTimeToFileTime, so
        /// DateTime.MinValue becomes 0, which the system treats as "leave this time unchanged".
        /// </summary>
        private static bool SetBasicInformationByHandle(IntPtr handle, DateTime creationTime, DateTime lastAccessTime, DateTime lastWriteTime, DateTime changeTime, FileAttributes attributes, bool throwOnError = true)
        {
            FILE_BASIC_INFO info = new();
            info.CreationTimeUtc = creationTime;
            info.ChangeTimeUtc = changeTime;
            info.LastAccessTimeUtc = lastAccessTime;
            info.LastWriteTimeUtc = lastWriteTime;
            info.FileAttributes = attributes;
            if (!SetFileInformationByHandle(handle, FILE_INFO_BY_HANDLE_CLASS.FileBasicInfo, ref info, Marshal.SizeOf<FILE_BASIC_INFO>()))
            {
                if (throwOnError)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Clears the read-only bit of the file with the given id; returns false when the id cannot
        /// be opened or the file is not read-only.
        /// </summary>
        public static bool Unprotect(string volumeGuid, Guid id, bool throwOnError = true)
        {
            var entry = FromId(volumeGuid, id, throwOnError);
            if (entry == null || !entry.Attributes.HasFlag(FileAttributes.ReadOnly))
                return false;
            FileAttributes attrs = (entry.Attributes & ~FileAttributes.ReadOnly);
            return SetAttributesByPath(entry.GetFinalPath(), attrs, throwOnError);
        }

        /// <summary>
        /// Resolves the id to its current path and deletes by path.
        /// </summary>
        public static bool DeleteById(string volumeGuid, Guid id, bool unprotect = false, bool throwOnError = true)
        {
            if (volumeGuid == null)
                throw new ArgumentNullException(nameof(volumeGuid));
            var entry = FromId(volumeGuid, id, throwOnError);
            if (entry == null)
                return false;
            return DeleteByPath(entry.GetFinalPath(), unprotect, throwOnError);
        }

        /// <summary>
        /// Deletes through a disposition request on a delete-access handle; the file is removed
        /// once the last handle to it is closed.
        /// </summary>
        public static bool DeleteByPath(string path, bool unprotect = false, bool throwOnError = true)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            // A missing path returns false before any handle is opened.
            int result = GetFileAttributes(path);
            if (result == INVALID_FILE_ATTRIBUTES)
                return false;
            FileAttributes attrs = (FileAttributes)result;
            // With unprotect set, the read-only bit is cleared first, since a read-only file
            // cannot be marked for deletion.
            if (unprotect && attrs.HasFlag(FileAttributes.ReadOnly))
            {
                attrs &= ~FileAttributes.ReadOnly;
                SetAttributesByPath(path, attrs, throwOnError);
            }
            var h = CreateFile(throwOnError, path, DELETE, 0, 0, OPEN_EXISTING);
            if (IsInvalidHandle(h))
                return false;
            try
            {
                FILE_DISPOSITION_INFO info = new();
                info.DeleteFile = true;
                if (!SetFileInformationByHandle(h, FILE_INFO_BY_HANDLE_CLASS.FileDispositionInfo, ref info, Marshal.SizeOf<FILE_DISPOSITION_INFO>()))
                {
                    if (throwOnError)
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    return false;
                }
                return true;
            }
            finally
            {
                CloseHandle(h);
            }
        }

        /// <summary>
        /// Like OpenByPath but opens a link or junction itself rather than what it points to; the
        /// caller must close the handle.
        /// </summary>
        public static IntPtr OpenReparsePointByPath(string path, FileMode mode = FileMode.Open, FileAccess access = FileAccess.Read, FileShare share = FileShare.ReadWrite | FileShare.Delete, bool throwOnError = true)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            int _access = ToAccess(access);
            var h = CreateFile(path, _access, (int)share, IntPtr.Zero, (int)mode, FILE_FLAG_BACKUP_SEMANTICS | FILE_FLAG_OPEN_REPARSE_POINT, IntPtr.Zero);
            if (IsInvalidHandle(h))
            {
                if (throwOnError)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return IntPtr.Zero;
            }
            return h;
        }

        /// <summary>
        /// Opens by id without following a reparse point; the caller must close the returned
        /// handle.
        /// </summary>
        public static IntPtr OpenReparsePointById(string volumeGuid, Guid id, FileAccess access = FileAccess.Read, FileShare share = FileShare.ReadWrite | FileShare.Delete, bool throwOnError = true)
        {
            return OpenById(volumeGuid, FILE_ID_TYPE.ExtendedFileIdType, id.ToByteArray(), FILE_FLAG_BACKUP_SEMANTICS | FILE_FLAG_OPEN_REPARSE_POINT, access, share, throwOnError);
        }

        public static IntPtr OpenById(string volumeGuid, Guid id, FileAccess access = FileAccess.Read, FileShare share = FileShare.ReadWrite | FileShare.Delete, bool throwOnError = true)
        {
            return OpenById(volumeGuid, FILE_ID_TYPE.ExtendedFileIdType, id.ToByteArray(), FILE_FLAG_BACKUP_SEMANTICS, access, share, throwOnError);
        }

        /// <summary>
        /// Opens the volume by its GUID path as a hint handle, then opens the file by id relative
        /// to it; the volume handle is closed before returning, while the file handle belongs to
        /// the caller.
        /// </summary>
        private static IntPtr OpenById(string volumeGuid, FILE_ID_TYPE type, byte[] id, int dwFlagsAndAttributes, FileAccess access = FileAccess.Read, FileShare share = FileShare.ReadWrite | FileShare.Delete, bool throwOnError = true)
        {
            if (volumeGuid == null)
                throw new ArgumentNullException(nameof(volumeGuid));
            IntPtr h = CreateFile(throwOnError, volumeGuid, 0, 0, 0, OPEN_EXISTING);
            if (IsInvalidHandle(h))
            {
                if (throwOnError)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return IntPtr.Zero;
            }
            try
            {
                FILE_ID_DESCRIPTOR id2 = new();
                id2.dwSize = Marshal.SizeOf<FILE_ID_DESCRIPTOR>();
                // Ids shorter than 16 bytes are zero-padded to the fixed 16-byte size the
                // descriptor requires.
                if (id.Length != 16)
                {
                    var tmp = new byte[16];
                    Buffer.BlockCopy(id, 0, tmp, 0, id.Length);
                    id = tmp;
                }
                id2.Type = type;
                id2.FileId = id;
                int _access = ToAccess(access);
                var result = OpenFileById(h, ref id2, _access, (int)share, IntPtr.Zero, dwFlagsAndAttributes);
                if (IsInvalidHandle(result))
                {
                    int lastError = Marshal.GetLastWin32Error();
                    // An invalid-parameter error from an id lookup is reported as path-not-found,
                    // so an unknown id reads as a missing file.
                    if (lastError == ERROR_INVALID_PARAMETER)
                        lastError = ERROR_PATH_NOT_FOUND;
                    if (throwOnError)
                        throw new Win32Exception(lastError);
                    return IntPtr.Zero;
                }
                return result;
            }
            finally
            {
                CloseHandle(h);
            }
        }

        /// <summary>
        /// Case-insensitive search for a \$recycle.bin\ segment; a null path gives false because
        /// null?.IndexOf yields null and null &gt;= 0 is false.
        /// </summary>
        public static bool IsRecycleBinPath(string path)
        {
            return path?.IndexOf(@"\$recycle.bin\", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Lazy fetcher: parses the mount point at FullName without throwing, giving null on any
        /// failure.
        /// </summary>
        private FileSystemMountPoint GetMountPoint()
        {
            return GetMountPoint(FullName, false);
        }

        private FileSystemSymbolicLink GetSymbolicLink()
        {
            return GetSymbolicLink(FullName, false);
        }

        /// <summary>
        /// Returns null for a root path, where GetDirectoryName gives null, or when the parent
        /// cannot be opened.
        /// </summary>
        private FileSystemEntry GetParent()
        {
            string parentPath = Path.GetDirectoryName(FullName);
            if (parentPath is null)
                return null;
            var h = CreateFile(false, parentPath, 0, 0, 0, OPEN_EXISTING);
            if (IsInvalidHandle(h))
                return null;
            return new FileSystemEntry(h);
        }

        /// <summary>
        /// Lazy fetcher for the reparse tag; when the query fails, the zeroed struct gives tag 0.
        /// </summary>
        private uint GetReparsePointTag()
        {
            FILE_ATTRIBUTE_TAG_INFO attrTagInfo = new();
            var handle = CreateFile(false, FullName, 0, 0, 0, OPEN_EXISTING);
            if (handle != IntPtr.Zero)
            {
                GetFileInformationByHandleEx(handle, FILE_INFO_BY_HANDLE_CLASS.FileAttributeTagInfo, ref attrTagInfo, Marshal.SizeOf<FILE_ATTRIBUTE_TAG_INFO>());
                CloseHandle(handle);
            }
            return attrTagInfo.ReparseTag;
        }

        /// <summary>
        /// Lazy fetcher for storage info; a failed query leaves every field 0.
        /// </summary>
        private FILE_STORAGE_INFO GetStorageInfo()
        {
            FILE_STORAGE_INFO info = new();
            var handle = CreateFile(false, FullName, 0, 0, 0, OPEN_EXISTING);
            if (handle != IntPtr.Zero)
            {
                GetFileInformationByHandleEx(handle, FILE_INFO_BY_HANDLE_CLASS.FileStorageInfo, ref info, Marshal.SizeOf<FILE_STORAGE_INFO>());
                CloseHandle(handle);
            }
            return info;
        }

        /// <summary>
        /// Lazy fetcher for standard info; a failed query leaves sizes and link count 0.
        /// </summary>
        private FILE_STANDARD_INFO GetStandardInfo()
        {
            FILE_STANDARD_INFO info = new();
            var handle = CreateFile(false, FullName, 0, 0, 0, OPEN_EXISTING);
            if (handle != IntPtr.Zero)
            {
                GetFileInformationByHandleEx(handle, FILE_INFO_BY_HANDLE_CLASS.FileStandardInfo, ref info, Marshal.SizeOf<FILE_STANDARD_INFO>());
                CloseHandle(handle);
            }
            return info;
        }

        private static bool IsInvalidHandle(IntPtr handle)
        {
            return handle == IntPtr.Zero || handle == INVALID_HANDLE_VALUE;
        }

        /// <summary>
        /// Converts FILETIME ticks to a UTC DateTime, going through local time first.
        /// </summary>
        private static DateTime FileTimeToUniversalDateTime(long fileTime)
        {
            // Negative values cannot be valid file times and map to DateTime.MinValue.
            if (fileTime < 0L)
                return DateTime.MinValue;
            DateTime dateTime;
            try
            {
                // FromFileTime gives local time and ToUniversalTime converts back, so the net
                // result is the UTC instant; any out-of-range exception maps to DateTime.MinValue.
                dateTime = DateTime.FromFileTime(fileTime);
                dateTime = dateTime.ToUniversalTime();
            }
            catch
            {
                dateTime = DateTime.MinValue;
            }
            return dateTime;
        }

        /// <summary>
        /// Inverse of FileTimeToUniversalDateTime: DateTime.MinValue becomes 0, and other values
        /// must carry a Kind so the UTC instant is known.
        /// </summary>
        private static long DateTimeToFileTime(DateTime dateTime)
        {
            if (dateTime == DateTime.MinValue)
                return 0L;
            if (dateTime.Kind == DateTimeKind.Unspecified)
                throw new ArgumentException("DateTime's Kind property value must be specified.", nameof(dateTime));
            try
            {
                // Converting to local first and then calling ToFileTime yields the same UTC tick
                // count for either Kind; a conversion exception maps to 0, which the setters treat
                // as "no change".
                var local = dateTime.ToLocalTime();
                return local.ToFileTime();
            }
            catch
            {
                return 0L;
            }
        }
    }
}
