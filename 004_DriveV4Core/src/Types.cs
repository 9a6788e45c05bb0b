/*
 * Shared enums for the OBSARIO layer and the core: Windows attribute, error, credential and
 * access-mask values, the result and open-type values IFileSystem uses, and event and notification
 * kinds. Many members carry the exact numbers Windows uses, so their values, not their order, must
 * stay fixed.
 */
using callback.OBSARIOConnect;

namespace DriveV4.Core;

/// <summary>
/// ファイルまたはディレクトリの属性を定義する列挙型。
/// </summary>
[Flags]
public enum Attributes
{
    /// <summary>
    /// Bit values match System.IO.FileAttributes for every name both define, so a cast keeps those
    /// bits; Virtual and RecallOnOpen have no name there.
    /// </summary>
    ReadOnly = 1,
    Hidden = 2,
    System = 4,
    Directory = 16,
    Archive = 32,
    Normal = 128,
    Temporary = 256,
    SparseFile = 512,
    ReparsePoint = 1024,
    Compressed = 2048,
    Offline = 4096,
    NotContentIndexed = 8192,
    Encrypted = 16384,
    Virtual = 65536,
    RecallOnOpen = 262144,
}

/// <summary>
/// CBFSのエラーコードを定義する列挙型。
/// </summary>
public enum OBSARIOErrorCode
{
    /// <summary>
    /// Win32 error codes, returned to OBSARIO as the result of a failed callback.
    /// </summary>
    FileNotFound = 2,
    PathNotFound = 3,
    AccessDenied = 5,
    InvalidDrive = 15,
    OperationAborted = 995,
    InternalError = 1359,
    MoreData = 234,
    NotAReparsePoint = 4390,
    PrivilegeNotHeld = 1314,
    DirNotEmpty = 145,
}

/// <summary>
/// 認証情報の種類を定義する列挙型。
/// </summary>
public enum CredentialType
{
    /// <summary>
    /// Same numbers as the Windows credential types; MaximumEx is Maximum plus 1000.
    /// </summary>
    Generic = 1,
    DomainPassword = 2,
    DomainCertificate = 3,
    DomainVisiblePassword = 4,
    GenericCertificate = 5,
    DomainExtended = 6,
    Maximum = 7,
    MaximumEx = 1007,
}

/// <summary>
/// アクセス権の種類を定義する列挙型。
/// </summary>
[Flags]
public enum DesiredAccessForDirectory : int
{
    ListDirectory = 1,
    AddFile = 2,
    AddSubDirectory = 4,
    ReadExtendedAttributes = 8,
    WriteExtendedAttributes = 0x10,
    Execute = 0x20,
    DeleteChild = 0x40,
    ReadAttributes = 0x80,
    WriteAttributes = 0x100,
    ReadControl = 0x20000,
    /// <summary>
    /// Several names share 0x20000, so ToString and HasFlag cannot tell ReadControl from the
    /// StandardRights names.
    /// </summary>
    StandardRightsRead = 0x20000,
    StandardRightsWrite = 0x20000,
    StandardRightsExecute = 0x20000,
    Synchronize = 0x100000,
    AllAccess = 0x1F01FF,
    /// <summary>
    /// GenericRead 0x120089 is Synchronize 0x100000 | ReadControl 0x20000 | ReadAttributes 0x80 |
    /// ReadExtendedAttributes 8 | ListDirectory 1; every composite contains Synchronize and
    /// ReadControl, so test single bits such as AddFile to tell write access from read.
    /// </summary>
    GenericRead = 0x120089,
    GenericWrite = 0x120116,
    GenericExecute = 0x1200A0,
}

[Flags]
public enum DesiredAccessForFile : int
{
    ReadData = 1,
    WriteData = 2,
    AppendData = 4,
    ReadExtendedAttributes = 8,
    WriteExtendedAttributes = 0x10,
    Execute = 0x20,
    DeleteChild = 0x40,
    ReadAttributes = 0x80,
    WriteAttributes = 0x100,
    ReadControl = 0x20000,
    StandardRightsRead = 0x20000,
    StandardRightsWrite = 0x20000,
    StandardRightsExecute = 0x20000,
    Synchronize = 0x100000,
    AllAccess = 0x1F01FF,
    GenericRead = 0x120089,
    /// <summary>
    /// GenericWrite 0x120116 adds WriteData 2, AppendData 4, WriteExtendedAttributes 0x10 and
    /// WriteAttributes 0x100 to Synchronize and ReadControl.
    /// </summary>
    GenericWrite = 0x120116,
    GenericExecute = 0x1200A0,
}

/// <summary>
/// ファイルやディレクトリの情報を定義する列挙型。
/// </summary>
public enum FileInfo
{
    Time = 4,
    Size = 8,
    Attributes = 16, // 0x00000010
    FileId = 32, // 0x0000020
    RealName = 64, // 0x00000040
    ReparseTag = 128, // 0x00000080
    ShortName = 0x200
}

/// <summary>
/// ファイルを開く際の操作タイプを定義する列挙型。
/// </summary>
public enum FileOpenType
{
    /// <summary>
    /// Passed as the openType argument of IFileSystem.OpenFile.
    /// </summary>
    CreateFile = 0,
    OpenFile = 1,
}

public enum FileSystemEventType
{
    TestEvent = -1,

    /// <summary>
    /// Result of ModifyFile.
    /// </summary>
    ModifyFileConflicted = 0,
    /// <summary>
    /// Result of ModifyFolder.
    /// </summary>
    ModifyDirectoryConflicted = 1,
    DeleteFileConflicted = 2,
    DeleteDirectoryConflicted = 3,
    MoveFileConflicted = 4,
    MoveDirectoryConflicted = 5,
    MoveConflictedWithRefresh = 6,
    MoveFileConflictedWithRefresh = 7,
    UnexpectedCacheDeleted = 8,
    PermissionDenied = 9,
    LimitOver = 10,
    ProtectSucceeded = 11,
    ProtectFailed = 12,
    UnprotectSucceeded = 13,
    UnprotectFailed = 14,
    DeletionDenied = 15,
    ModifyAborted = 16,
    TooManyUpdatedNodes = 17,
    FileAlreadyProtected = 18,
    ServerUpdatedWhileOpen = 19,
    ServerDeletedWhileOpen = 20,
    SyncSuspendedByDevice = 21,
    SyncResumed = 22,
    /// <summary>
    /// PermissionDenied 9 and LimitOver 10 match NodeUpdateResponseType, but FolderDepthLimitOver
    /// is 23 here and 11 there, so convert between the two by name, not by cast.
    /// </summary>
    FolderDepthLimitOver = 23,
    SyncFailed = 24,
}

public enum FileSystemResult
{
    /// <summary>
    /// Returned by the IFileSystem create, modify, delete, move, read and write calls; Success is
    /// 0, the default.
    /// </summary>
    Success = 0,
    NotFound,
    Denied,
    Conflict,
    LimitOver,
    Protected,
    ReadSkip,
}

/// <summary>
/// CBFS通知の種類を定義する列挙型。
/// </summary>
public enum NotifyFlag
{
    Added = 1,
    Removed = 2,
    Modified = 3,
    MetaDataModified = 4,
    AllocationSizeModified = 5,
    ModifiedNotInvalidate = 6,
    Renamed = 7,
    /// <summary>
    /// 4096 lies above every kind value 1 to 7, so it can be OR-ed onto one, e.g. Modified |
    /// SkipLockedFile is 4099.
    /// </summary>
    SkipLockedFile = 4096,
}
