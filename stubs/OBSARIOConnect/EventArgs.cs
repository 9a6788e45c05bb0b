// Stand-in for the file-system driver's .NET API (a device that is not on this machine): the driver's
// event arguments, with the members the project reads and writes. Each property is backed by a private
// field named _<Property>; DriveEventLogger's replay writes the read-only ones by reflection.
namespace callback.OBSARIOConnect;

/// <summary>
/// These event argument classes only hold fields: properties with setters carry a handler's
/// answers, while the other fields are assigned nowhere in this stub, so they keep their defaults
/// (empty string, zero, false, DateTime.MinValue).
/// </summary>
public class OBSARIOCanFileBeDeletedEventArgs : EventArgs
{
    private bool _CanBeDeleted;
    private nint _FileContext;
    private string _FileName = string.Empty;
    private nint _HandleContext;
    private long _HandleInfo;
    private int _ResultCode;
    public bool CanBeDeleted { get => _CanBeDeleted; set => _CanBeDeleted = value; }
    public nint FileContext { get => _FileContext; set => _FileContext = value; }
    public string FileName => _FileName;
    public nint HandleContext { get => _HandleContext; set => _HandleContext = value; }
    public long HandleInfo => _HandleInfo;
    public int ResultCode { get => _ResultCode; set => _ResultCode = value; }
}

public class OBSARIOCloseDirectoryEnumerationEventArgs : EventArgs
{
    private nint _DirectoryContext;
    private string _DirectoryName = string.Empty;
    private nint _EnumerationContext;
    private int _ResultCode;
    public nint DirectoryContext { get => _DirectoryContext; set => _DirectoryContext = value; }
    public string DirectoryName => _DirectoryName;
    public nint EnumerationContext => _EnumerationContext;
    public int ResultCode { get => _ResultCode; set => _ResultCode = value; }
}

public class OBSARIOCloseFileEventArgs : EventArgs
{
    private nint _FileContext;
    private string _FileName = string.Empty;
    private nint _HandleContext;
    private long _HandleInfo;
    private bool _PendingDeletion;
    private int _ResultCode;
    public nint FileContext { get => _FileContext; set => _FileContext = value; }
    public string FileName => _FileName;
    public nint HandleContext { get => _HandleContext; set => _HandleContext = value; }
    public long HandleInfo => _HandleInfo;
    public bool PendingDeletion => _PendingDeletion;
    public int ResultCode { get => _ResultCode; set => _ResultCode = value; }
}

public class OBSARIOCreateFileEventArgs : EventArgs
{
    private int _Attributes;
    private int _DesiredAccess;
    private nint _FileContext;
    private long _FileInfo;
    private string _FileName = string.Empty;
    private nint _HandleContext;
    private long _HandleInfo;
    private int _NTCreateDisposition;
    private int _NTDesiredAccess;
    private int _ResultCode;
    private int _ShareMode;
    public int Attributes => _Attributes;
    public int DesiredAccess => _DesiredAccess;
    public nint FileContext { get => _FileContext; set => _FileContext = value; }
    public long FileInfo => _FileInfo;
    public string FileName => _FileName;
    public nint HandleContext { get => _HandleContext; set => _HandleContext = value; }
    public long HandleInfo => _HandleInfo;
    public int NTCreateDisposition => _NTCreateDisposition;
    public int NTDesiredAccess => _NTDesiredAccess;
    public int ResultCode { get => _ResultCode; set => _ResultCode = value; }
    public int ShareMode => _ShareMode;
}

public class OBSARIODeleteFileEventArgs : EventArgs
{
    private nint _FileContext;
    private string _FileName = string.Empty;
    private int _ResultCode;
    public nint FileContext { get => _FileContext; set => _FileContext = value; }
    public string FileName => _FileName;
    public int ResultCode { get => _ResultCode; set => _ResultCode = value; }
}

public class OBSARIOEnumerateDirectoryEventArgs : EventArgs
{
    private long _AllocationSize;
    private long _Attributes;
    private bool _CaseSensitive;
    private DateTime _ChangeTime;
    private DateTime _CreationTime;
    private nint _DirectoryContext;
    private string _DirectoryName = string.Empty;
    private nint _EnumerationContext;
    private bool _FileFound;
    private long _FileId;
    private string _FileName = string.Empty;
    private nint _HandleContext;
    private long _HandleInfo;
    private DateTime _LastAccessTime;
    private DateTime _LastWriteTime;
    private string _Mask = string.Empty;
    private long _ReparseTag;
    private int _RequestedInfo;
    private bool _Restart;
    private int _ResultCode;
    private string _ShortFileName = string.Empty;
    private long _Size;
    public long AllocationSize { get => _AllocationSize; set => _AllocationSize = value; }
    public long Attributes { get => _Attributes; set => _Attributes = value; }
    public bool CaseSensitive => _CaseSensitive;
    public DateTime ChangeTime { get => _ChangeTime; set => _ChangeTime = value; }
    public DateTime CreationTime { get => _CreationTime; set => _CreationTime = value; }
    public nint DirectoryContext { get => _DirectoryContext; set => _DirectoryContext = value; }
    public string DirectoryName => _DirectoryName;
    public nint EnumerationContext { get => _EnumerationContext; set => _EnumerationContext = value; }
    public bool FileFound { get => _FileFound; set => _FileFound = value; }
    public long FileId { get => _FileId; set => _FileId = value; }
    public string FileName { get => _FileName; set => _FileName = value; }
    public nint HandleContext { get => _HandleContext; set => _HandleContext = value; }
    public long HandleInfo => _HandleInfo;
    public DateTime LastAccessTime { get => _LastAccessTime; set => _LastAccessTime = value; }
    public DateTime LastWriteTime { get => _LastWriteTime; set => _LastWriteTime = value; }
    public string Mask => _Mask;
    public long ReparseTag { get => _ReparseTag; set => _ReparseTag = value; }
    public int RequestedInfo => _RequestedInfo;
    public bool Restart => _Restart;
    public int ResultCode { get => _ResultCode; set => _ResultCode = value; }
    public string ShortFileName => _ShortFileName;
    public long Size { get => _Size; set => _Size = value; }
}

public class OBSARIOGetFileInfoEventArgs : EventArgs
{
    private long _AllocationSize;
    private long _Attributes;
    private DateTime _ChangeTime;
    private DateTime _CreationTime;
    private bool _FileExists;
    private long _FileId;
    private string _FileName = string.Empty;
    private int _HardLinkCount;
    private DateTime _LastAccessTime;
    private DateTime _LastWriteTime;
    private string _RealFileName = string.Empty;
    private long _ReparseTag;
    private int _RequestedInfo;
    private int _ResultCode;
    private string _ShortFileName = string.Empty;
    private long _Size;
    public long AllocationSize { get => _AllocationSize; set => _AllocationSize = value; }
    public long Attributes { get => _Attributes; set => _Attributes = value; }
    public DateTime ChangeTime { get => _ChangeTime; set => _ChangeTime = value; }
    public DateTime CreationTime { get => _CreationTime; set => _CreationTime = value; }
    public bool FileExists { get => _FileExists; set => _FileExists = value; }
    public long FileId { get => _FileId; set => _FileId = value; }
    public string FileName => _FileName;
    public int HardLinkCount { get => _HardLinkCount; set => _HardLinkCount = value; }
    public DateTime LastAccessTime { get => _LastAccessTime; set => _LastAccessTime = value; }
    public DateTime LastWriteTime { get => _LastWriteTime; set => _LastWriteTime = value; }
    public string RealFileName { get => _RealFileName; set => _RealFileName = value; }
    public long ReparseTag { get => _ReparseTag; set => _ReparseTag = value; }
    public int RequestedInfo => _RequestedInfo;
    public int ResultCode { get => _ResultCode; set => _ResultCode = value; }
    public string ShortFileName { get => _ShortFileName; set => _ShortFileName = value; }
    public long Size { get => _Size; set => _Size = value; }
}

public class OBSARIOGetVolumeIdEventArgs : EventArgs
{
    private int _VolumeId;
    public int VolumeId { get => _VolumeId; set => _VolumeId = value; }
}

public class OBSARIOGetVolumeLabelEventArgs : EventArgs
{
    private string _Buffer = string.Empty;
    public string Buffer { get => _Buffer; set => _Buffer = value; }
}

public class OBSARIOGetVolumeSizeEventArgs : EventArgs
{
    private long _TotalSectors;
    private long _AvailableSectors;
    public long TotalSectors { get => _TotalSectors; set => _TotalSectors = value; }
    public long AvailableSectors { get => _AvailableSectors; set => _AvailableSectors = value; }
}

public class OBSARIOIsDirectoryEmptyEventArgs : EventArgs
{
    private string _DirectoryName = string.Empty;
    private bool _IsEmpty;
    private int _ResultCode;
    public string DirectoryName => _DirectoryName;
    public bool IsEmpty { get => _IsEmpty; set => _IsEmpty = value; }
    public int ResultCode { get => _ResultCode; set => _ResultCode = value; }
}

public class OBSARIOMountEventArgs : EventArgs
{
}

public class OBSARIOOpenFileEventArgs : EventArgs
{
    private int _Attributes;
    private int _DesiredAccess;
    private nint _FileContext;
    private long _FileInfo;
    private string _FileName = string.Empty;
    private nint _HandleContext;
    private long _HandleInfo;
    private int _NTCreateDisposition;
    private int _NTDesiredAccess;
    private int _ResultCode;
    private int _ShareMode;
    public int Attributes => _Attributes;
    public int DesiredAccess => _DesiredAccess;
    public nint FileContext { get => _FileContext; set => _FileContext = value; }
    public long FileInfo => _FileInfo;
    public string FileName => _FileName;
    public nint HandleContext { get => _HandleContext; set => _HandleContext = value; }
    public long HandleInfo => _HandleInfo;
    public int NTCreateDisposition => _NTCreateDisposition;
    public int NTDesiredAccess => _NTDesiredAccess;
    public int ResultCode { get => _ResultCode; set => _ResultCode = value; }
    public int ShareMode => _ShareMode;
}

public class OBSARIOReadFileEventArgs : EventArgs
{
    private nint _Buffer;
    private long _BytesRead;
    private long _BytesToRead;
    private nint _FileContext;
    private string _FileName = string.Empty;
    private nint _HandleContext;
    private long _HandleInfo;
    private long _Position;
    private int _ResultCode;
    public nint Buffer => _Buffer;
    public long BytesRead { get => _BytesRead; set => _BytesRead = value; }
    public long BytesToRead => _BytesToRead;
    public nint FileContext { get => _FileContext; set => _FileContext = value; }
    public string FileName => _FileName;
    public nint HandleContext { get => _HandleContext; set => _HandleContext = value; }
    public long HandleInfo => _HandleInfo;
    public long Position => _Position;
    public int ResultCode { get => _ResultCode; set => _ResultCode = value; }
}

public class OBSARIORenameOrMoveFileEventArgs : EventArgs
{
    private nint _FileContext;
    private string _FileName = string.Empty;
    private nint _HandleContext;
    private long _HandleInfo;
    private string _NewFileName = string.Empty;
    private int _ResultCode;
    public nint FileContext { get => _FileContext; set => _FileContext = value; }
    public string FileName => _FileName;
    public nint HandleContext { get => _HandleContext; set => _HandleContext = value; }
    public long HandleInfo => _HandleInfo;
    public string NewFileName => _NewFileName;
    public int ResultCode { get => _ResultCode; set => _ResultCode = value; }
}

public class OBSARIOSetAllocationSizeEventArgs : EventArgs
{
    private long _AllocationSize;
    private nint _FileContext;
    private string _FileName = string.Empty;
    private nint _HandleContext;
    private long _HandleInfo;
    private int _ResultCode;
    public long AllocationSize => _AllocationSize;
    public nint FileContext { get => _FileContext; set => _FileContext = value; }
    public string FileName => _FileName;
    public nint HandleContext { get => _HandleContext; set => _HandleContext = value; }
    public long HandleInfo => _HandleInfo;
    public int ResultCode { get => _ResultCode; set => _ResultCode = value; }
}

public class OBSARIOSetFileAttributesEventArgs : EventArgs
{
    private int _Attributes;
    private DateTime _ChangeTime;
    private DateTime _CreationTime;
    private nint _FileContext;
    private string _FileName = string.Empty;
    private nint _HandleContext;
    private long _HandleInfo;
    private DateTime _LastAccessTime;
    private DateTime _LastWriteTime;
    private int _ResultCode;
    public int Attributes => _Attributes;
    public DateTime ChangeTime => _ChangeTime;
    public DateTime CreationTime => _CreationTime;
    public nint FileContext { get => _FileContext; set => _FileContext = value; }
    public string FileName => _FileName;
    public nint HandleContext { get => _HandleContext; set => _HandleContext = value; }
    public long HandleInfo => _HandleInfo;
    public DateTime LastAccessTime => _LastAccessTime;
    public DateTime LastWriteTime => _LastWriteTime;
    public int ResultCode { get => _ResultCode; set => _ResultCode = value; }
}

public class OBSARIOSetFileSizeEventArgs : EventArgs
{
    private nint _FileContext;
    private string _FileName = string.Empty;
    private nint _HandleContext;
    private long _HandleInfo;
    private int _ResultCode;
    private long _Size;
    public nint FileContext { get => _FileContext; set => _FileContext = value; }
    public string FileName => _FileName;
    public nint HandleContext { get => _HandleContext; set => _HandleContext = value; }
    public long HandleInfo => _HandleInfo;
    public int ResultCode { get => _ResultCode; set => _ResultCode = value; }
    public long Size => _Size;
}

public class OBSARIOSetVolumeLabelEventArgs : EventArgs
{
    private int _ResultCode;
    public int ResultCode { get => _ResultCode; set => _ResultCode = value; }
}

public class OBSARIOUnmountEventArgs : EventArgs
{
}

public class OBSARIOWriteFileEventArgs : EventArgs
{
    private nint _Buffer;
    private long _BytesToWrite;
    private long _BytesWritten;
    private nint _FileContext;
    private string _FileName = string.Empty;
    private nint _HandleContext;
    private long _HandleInfo;
    private long _Position;
    private int _ResultCode;
    public nint Buffer => _Buffer;
    public long BytesToWrite => _BytesToWrite;
    public long BytesWritten { get => _BytesWritten; set => _BytesWritten = value; }
    public nint FileContext { get => _FileContext; set => _FileContext = value; }
    public string FileName => _FileName;
    public nint HandleContext { get => _HandleContext; set => _HandleContext = value; }
    public long HandleInfo => _HandleInfo;
    public long Position => _Position;
    public int ResultCode { get => _ResultCode; set => _ResultCode = value; }
}
