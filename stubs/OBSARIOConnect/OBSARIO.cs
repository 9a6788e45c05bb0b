// Stand-in for the file-system driver's .NET API (class OBSARIO). The driver is a device that is not
// on this machine, so this is a plain stand-in with the members the project calls. Its runtime
// licence check stays in force: no licence string is valid, so the constructor always refuses.
namespace callback.OBSARIOConnect;

/// <summary>
/// Every driver method here throws the OBSARIOConnectException made by NoDriver, Active and
/// StoragePresent are never set and so read false, MountingPoints.Count is always 0, no event is
/// ever raised and Dispose does nothing.
/// </summary>
public enum OBSARIOSerializeEvents
{
    seOnOneWorkerThread,
}

public class OBSARIOConnectException(string message) : Exception(message);

public class OBSARIOMountingPoints
{
    public int Count => 0;
}

public class OBSARIO : IDisposable
{
    public OBSARIO(string runtimeLicense)
    {
        throw new OBSARIOConnectException("The runtime license is not valid.");
    }

    public event EventHandler<OBSARIOMountEventArgs>? OnMount;
    public event EventHandler<OBSARIOUnmountEventArgs>? OnUnmount;
    public event EventHandler<OBSARIOGetVolumeSizeEventArgs>? OnGetVolumeSize;
    public event EventHandler<OBSARIOGetVolumeLabelEventArgs>? OnGetVolumeLabel;
    public event EventHandler<OBSARIOSetVolumeLabelEventArgs>? OnSetVolumeLabel;
    public event EventHandler<OBSARIOGetVolumeIdEventArgs>? OnGetVolumeId;
    public event EventHandler<OBSARIOCreateFileEventArgs>? OnCreateFile;
    public event EventHandler<OBSARIOOpenFileEventArgs>? OnOpenFile;
    public event EventHandler<OBSARIOCloseFileEventArgs>? OnCloseFile;
    public event EventHandler<OBSARIOGetFileInfoEventArgs>? OnGetFileInfo;
    public event EventHandler<OBSARIOIsDirectoryEmptyEventArgs>? OnIsDirectoryEmpty;
    public event EventHandler<OBSARIOEnumerateDirectoryEventArgs>? OnEnumerateDirectory;
    public event EventHandler<OBSARIOCloseDirectoryEnumerationEventArgs>? OnCloseDirectoryEnumeration;
    public event EventHandler<OBSARIOSetAllocationSizeEventArgs>? OnSetAllocationSize;
    public event EventHandler<OBSARIOSetFileSizeEventArgs>? OnSetFileSize;
    public event EventHandler<OBSARIOSetFileAttributesEventArgs>? OnSetFileAttributes;
    public event EventHandler<OBSARIOCanFileBeDeletedEventArgs>? OnCanFileBeDeleted;
    public event EventHandler<OBSARIODeleteFileEventArgs>? OnDeleteFile;
    public event EventHandler<OBSARIORenameOrMoveFileEventArgs>? OnRenameOrMoveFile;
    public event EventHandler<OBSARIOReadFileEventArgs>? OnReadFile;
    public event EventHandler<OBSARIOWriteFileEventArgs>? OnWriteFile;

    public bool Active { get; private set; }
    public bool StoragePresent { get; private set; }
    public OBSARIOMountingPoints MountingPoints { get; } = new();
    public bool UseFileIds { get; set; }
    public bool UseObjectIds { get; set; }
    public bool FireAllOpenCloseEvents { get; set; }
    public int StorageCharacteristics { get; set; }
    public string FileSystemName { get; set; } = string.Empty;
    public bool SerializeAccess { get; set; }
    public OBSARIOSerializeEvents SerializeEvents { get; set; }

    private static OBSARIOConnectException NoDriver() => new("The file-system driver is not on this machine.");

    public string Config(string configurationString) => throw NoDriver();
    public int GetDriverStatus(string productGuid, int module) => throw NoDriver();
    public int Install(string cabFileName, string productGuid, string path, int modulesToInstall, int flags) => throw NoDriver();
    public int Uninstall(string cabFileName, string productGuid, string installedPath, int flags) => throw NoDriver();
    public void Initialize(string productGuid) => throw NoDriver();
    public void CreateStorage() => throw NoDriver();
    public void DeleteStorage(bool forceUnmount) => throw NoDriver();
    public void MountMedia(int timeout) => throw NoDriver();
    public void UnmountMedia(bool forceUnmount) => throw NoDriver();
    public void AddMountingPoint(string mountingPoint, int flags, long luid) => throw NoDriver();
    public void RemoveMountingPoint(int index, string mountingPoint, int flags, long luid) => throw NoDriver();
    public void NotifyDirectoryChange(string fileName, int action, string newFileName, bool wait) => throw NoDriver();
    public int GetHandleCreatorProcessId(long handleInfo) => throw NoDriver();
    public string GetHandleCreatorProcessName(long handleInfo) => throw NoDriver();
    public int GetHandleCreatorThreadId(long handleInfo) => throw NoDriver();

    public void Dispose()
    {
    }
}
