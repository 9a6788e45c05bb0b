/*
 * Answers each OBSARIO Connect callback by calling the shared IFileSystem and writing the outcome
 * back onto the event args, mapping FileSystemResult values to Win32 error codes and leaving
 * ResultCode untouched on success. Each handler that logs creates its log context with a using
 * declaration, so it is disposed whichever path returns. Directory listing keeps state between
 * callbacks: EnumerateDirectory pins a queue of child nodes behind a GCHandle stored in
 * EnumerationContext, and a restart or CloseDirectoryEnumeration frees it. Node times go out as
 * local time.
 */
using callback.OBSARIOConnect;
using System.IO;
using System.Runtime.InteropServices;

namespace DriveV4.Core;

/// <summary>
/// Answers OBSARIO Connect requests by delegating to IFileSystem. Each request opens its own log
/// context. Exceptions are caught and turned into a ResultCode, so they do not propagate back into
/// the callback.
/// </summary>
public class DriveEventHandler(IFileSystem fileSystem, ILogContextFactory logContextFactory) : IDriveEventHandler
{
    /// <summary>
    /// Compared with incoming timestamps in SetFileAttributes; a time equal to this 1601-01-01 UTC
    /// value is treated as not supplied and passed on as null.
    /// </summary>
    private static readonly DateTime DefaultDateTime = new(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    /// <summary>
    /// Read in OpenFile and CloseFile to decide whether the log context is cleared for the root
    /// node; the next flag does the same for folder and base nodes.
    /// </summary>
    private const bool IgnoreRootEvent = true;
    private const bool IgnoreFolderEvent = true;

    /// <summary>
    /// Win32 error codes written to ResultCode. ErrorOperationAborted covers both Protected and
    /// Conflict results, and ErrorInternalError covers a lost enumeration queue and ReadSkip.
    /// </summary>
    private const int ErrorFileNotFound = 2;
    private const int ErrorPathNotFound = 3;
    private const int ErrorAccessDenied = 5;
    private const int ErrorOperationAborted = 995;
    private const int ErrorInternalError = 1359;

    private readonly IFileSystem _fileSystem = fileSystem;
    private readonly ILogContextFactory _logContextFactory = logContextFactory;
    /// <summary>
    /// Mounting and unmounting need no work here and leave the args as they arrive.
    /// </summary>
    public void Mount(OBSARIOMountEventArgs e)
    {
    }

    public void Unmount(OBSARIOUnmountEventArgs e)
    {
    }

    public void GetVolumeSize(OBSARIOGetVolumeSizeEventArgs e)
    {
        using var log = _logContextFactory.Create();
        // Sizes are reported in 512-byte sectors using integer division: a DiskSize of 1,048,576
        // gives 2048 total sectors, and a UsedSize of 1,000 counts as 1 used sector, leaving 2047
        // available.
        e.TotalSectors = _fileSystem.DiskSize / 512L;
        e.AvailableSectors = e.TotalSectors - (_fileSystem.UsedSize / 512L);
        log.Builder.LogMessage($"Total:{e.TotalSectors}, Available:{e.AvailableSectors}");
    }

    public void GetVolumeLabel(OBSARIOGetVolumeLabelEventArgs e)
    {
        e.Buffer = "SecureSamba";
    }

    public void SetVolumeLabel(OBSARIOSetVolumeLabelEventArgs e)
    {
        // Renaming the volume is always refused with access denied.
        e.ResultCode = ErrorAccessDenied;
    }

    public void GetVolumeId(OBSARIOGetVolumeIdEventArgs e)
    {
        e.VolumeId = 0x12345678;
    }

    public void GetFileInfo(OBSARIOGetFileInfoEventArgs e)
    {
        using var log = _logContextFactory.Create();
        try
        {
            log.Builder.LogMessage(e.FileName ?? "");
            // A missing node is not an error here: FileExists is set to false and ResultCode stays
            // at success.
            if (_fileSystem.TryGetNode(e.FileName, out var node))
            {
                e.FileExists = true;
                // Node times are converted to local time before they are handed to the callback.
                e.CreationTime = node.CreationTime.ToLocalTime();
                e.LastAccessTime = node.LastAccessTime.ToLocalTime();
                e.LastWriteTime = node.LastWriteTime.ToLocalTime();
                e.ChangeTime = node.ChangeTime.ToLocalTime();
                e.Size = node.Size;
                e.AllocationSize = node.AllocationSize;
                // Casting through uint first keeps a high attribute bit positive, so 0x8000_0000
                // becomes 2,147,483,648 instead of sign-extending to a negative long.
                e.Attributes = (long)(uint)node.Attributes;
                // No file identifiers are reported, so every entry gets 0.
                e.FileId = 0L;

                log.Builder.LogJson(node);
            }
            else
            {
                e.FileExists = false;
                log.Builder.LogMessage("Not found");
            }
        }
        catch (Exception ex)
        {
            log.Builder.LogException(ex);
            e.ResultCode = Drive.ExceptionToErrorCode(ex);
        }
    }

    public void IsDirectoryEmpty(OBSARIOIsDirectoryEmptyEventArgs e)
    {
        using var log = _logContextFactory.Create();
        try
        {
            log.Builder.LogMessage(e.DirectoryName);
            // The existence check comes first, so a missing directory reports ErrorPathNotFound
            // instead of asking IsEmpty about an unknown path.
            if (_fileSystem.TryGetNode(e.DirectoryName, out _))
            {
                e.IsEmpty = _fileSystem.IsEmpty(e.DirectoryName);
                log.Builder.LogMessage($"{e.IsEmpty}");
            }
            else
            {
                e.ResultCode = ErrorPathNotFound;
                log.Builder.LogMessage("Not found");
            }
        }
        catch (Exception ex)
        {
            log.Builder.LogException(ex);
            e.ResultCode = Drive.ExceptionToErrorCode(ex);
        }
    }

    public void CreateFile(OBSARIOCreateFileEventArgs e, ProcessInfo processInfo)
    {
        using var log = _logContextFactory.Create();
        try
        {
            log.Builder.LogMessage($"{e.FileName}({e.FileContext}) {processInfo.ProcessName} ({processInfo.ThreadId})");
            
            // Only the low 16 bits of the requested attributes are passed on; for example
            // 0x0012_0020 becomes 0x0020.
            var result = _fileSystem.Create(e.FileName, (FileAttributes)(e.Attributes & 0x0000_ffff), processInfo, log);
            // NotFound, Denied and LimitOver become errors; any other result leaves ResultCode at
            // success.
            switch (result)
            {
                case FileSystemResult.NotFound:
                    e.ResultCode = ErrorPathNotFound;
                    return;
                case FileSystemResult.Denied:
                    e.ResultCode = ErrorAccessDenied;
                    return;
                // A LimitOver result reaches the caller as access denied.
                case FileSystemResult.LimitOver:
                    e.ResultCode = ErrorAccessDenied;
                    return;
            }
        }
        catch (Exception ex)
        {
            log.Builder.LogException(ex);
            e.ResultCode = Drive.ExceptionToErrorCode(ex);
        }
    }

    public void OpenFile(OBSARIOOpenFileEventArgs e, ProcessInfo processInfo)
    {
        using var log = _logContextFactory.Create();
        try
        {
            log.Builder.LogMessage($"{e.FileName}({e.FileContext}) {processInfo.ProcessName} ({processInfo.ThreadId}) DesiredAccess={e.DesiredAccess}");
            
            if (_fileSystem.TryGetNode(e.FileName, out var node))
            {
                // Read and write intent come from the DesiredAccess mask through the int HasFlag
                // extension, which is true when any bit of the flag is set.
                _fileSystem.OpenFile(
                    e.FileName,
                    FileOpenType.OpenFile,
                    e.DesiredAccess.HasFlag(DesiredAccessForFile.ReadData),
                    processInfo,
                    log,
                    e.DesiredAccess.HasFlag(DesiredAccessForFile.WriteData));
                // For the root node, and for folder or base nodes, the log context is cleared. The
                // pattern binds as NodeType is (Folder or Base), so IgnoreFolderEvent applies to
                // both types.
                if (IgnoreRootEvent && node.Name == "\\")
                {
                    log.Clear();
                }
                else if (IgnoreFolderEvent && node.NodeType is NodeType.Folder or NodeType.Base)
                {
                    log.Clear();
                }
            }
            else
            {
                log.Builder.LogMessage("Not found");
                e.ResultCode = ErrorFileNotFound;
            }
        }
        catch (Exception ex)
        {
            log.Builder.LogException(ex);
            e.ResultCode = Drive.ExceptionToErrorCode(ex);
        }
    }

    public void CloseFile(OBSARIOCloseFileEventArgs e, ProcessInfo processInfo)
    {
        using var log = _logContextFactory.Create();
        try
        {
            log.Builder.LogMessage($"{e.FileName}({e.FileContext}) {processInfo.ProcessName} ({processInfo.ThreadId})");
            // CloseFile runs before the node lookup, so the close reaches the file system even
            // when the node is then not found and ErrorFileNotFound is reported.
            _fileSystem.CloseFile(
                e.FileName,
                processInfo,
                log);

            // Uses the same root and folder filtering of the log as OpenFile.
            if (_fileSystem.TryGetNode(e.FileName, out var node))
            {
                if (IgnoreRootEvent && node.Name == "\\")
                {
                    log.Clear();
                }
                else if (IgnoreFolderEvent && node.NodeType is NodeType.Folder or NodeType.Base)
                {
                    log.Clear();
                }
            }
            else
            {
                log.Builder.LogMessage("Not found");
                e.ResultCode = ErrorFileNotFound;
            }
        }
        catch (Exception ex)
        {
            log.Builder.LogException(ex);
            e.ResultCode = Drive.ExceptionToErrorCode(ex);
        }
    }

    public void EnumerateDirectory(OBSARIOEnumerateDirectoryEventArgs e, ProcessInfo processInfo)
    {
        using var log = _logContextFactory.Create();
        try
        {
            log.Builder.LogMessage($"{e.DirectoryName} {processInfo.ProcessName}({processInfo.ThreadId})");

            // A restart discards the previous queue: its handle is freed and the context reset to
            // zero, so the branch below builds a fresh listing.
            if (e.Restart && e.EnumerationContext != nint.Zero)
            {
                var gh = GCHandle.FromIntPtr(e.EnumerationContext);
                if (gh.IsAllocated)
                {
                    gh.Free();
                }
                e.EnumerationContext = nint.Zero;
            }

            Queue<Node> nodeQueue;
            // A zero context marks the first call of a listing. The children matching e.Mask are
            // copied into a queue once, so entries added or removed later do not show up until a
            // restart. GCHandle.Alloc keeps the queue alive while the callback holds only its
            // pointer in EnumerationContext.
            if (e.EnumerationContext == nint.Zero)
            {
                if (_fileSystem.TryGetNode(e.DirectoryName, out var directoryNode))
                {
                    nodeQueue = new Queue<Node>(_fileSystem.GetChildren(directoryNode.FullPath, false, e.Mask, false, log).ToArray());
                    var gh = GCHandle.Alloc(nodeQueue);
                    e.EnumerationContext = GCHandle.ToIntPtr(gh);
                }
                else
                {
                    // If the directory does not exist, no handle is allocated and the context
                    // stays zero.
                    e.ResultCode = ErrorPathNotFound;
                    return;
                }
            }
            else
            {
                // Later calls recover the same queue from the pointer; a handle with no target
                // means the state is gone, and ErrorInternalError is returned.
                var gh = GCHandle.FromIntPtr(e.EnumerationContext);
                if (gh.Target == null)
                {
                    e.ResultCode = ErrorInternalError;
                    return;
                }
                else
                {
                    nodeQueue = (Queue<Node>)gh.Target;
                }
            }

            // Each call hands out one entry. With three children, calls one to three return them
            // in queue order and the fourth sets FileFound to false, ending the listing while the
            // handle stays allocated until CloseDirectoryEnumeration.
            if (nodeQueue.TryDequeue(out var node))
            {
                e.FileFound = true;
                e.FileName = node.Name;
                e.CreationTime = node.CreationTime.ToLocalTime();
                e.LastAccessTime = node.LastAccessTime.ToLocalTime();
                e.LastWriteTime = node.LastWriteTime.ToLocalTime();
                e.Size = node.Size;
                e.FileId = 0;
                e.Attributes = Convert.ToUInt32(node.Attributes);

                log.Builder.LogMessage(node.Name);
            }
            else
            {
                e.FileFound = false;
                // The log context is cleared for the final empty call of a listing.
                log.Clear();
            }
        }
        catch (Exception ex)
        {
            log.Builder.LogException(ex);
            e.ResultCode = Drive.ExceptionToErrorCode(ex);
        }
    }

    public void CloseDirectoryEnumeration(OBSARIOCloseDirectoryEnumerationEventArgs e)
    {
        using var log = _logContextFactory.Create();
        try
        {
            log.Builder.LogMessage($"{e.DirectoryName}({e.DirectoryContext})");
            // Frees the queue handle allocated by EnumerateDirectory; a zero context, as left
            // after a failed directory lookup, has nothing to free.
            if (e.EnumerationContext != nint.Zero)
            {
                var gh = GCHandle.FromIntPtr(e.EnumerationContext);
                if (gh.IsAllocated)
                {
                    gh.Free();
                }
            }
        }
        catch (Exception ex)
        {
            log.Builder.LogException(ex);
            e.ResultCode = Drive.ExceptionToErrorCode(ex);
        }
    }

    public void SetAllocationSize(OBSARIOSetAllocationSizeEventArgs e, ProcessInfo processInfo)
    {
        using var log = _logContextFactory.Create();
        try
        {
            log.Builder.LogMessage($"{e.FileName}({e.FileContext}) {processInfo.ProcessName} ({processInfo.ThreadId})");
            log.Builder.LogMessage($"e.AllocationSize={e.AllocationSize}");
            // NotFound, Denied and Protected become errors; other results, including Success,
            // leave ResultCode unchanged.
            var result = _fileSystem.ModifyAllocationSize(e.FileName, e.AllocationSize, processInfo, log);
            switch (result)
            {
                case FileSystemResult.NotFound:
                    e.ResultCode = ErrorFileNotFound;
                    return;
                case FileSystemResult.Denied:
                    e.ResultCode = ErrorAccessDenied;
                    return;
                case FileSystemResult.Protected:
                    e.ResultCode = ErrorOperationAborted;
                    return;
            }
        }
        catch (Exception ex)
        {
            log.Builder.LogException(ex);
            e.ResultCode = Drive.ExceptionToErrorCode(ex);
        }
    }

    public void SetFileSize(OBSARIOSetFileSizeEventArgs e, ProcessInfo processInfo)
    {
        using var log = _logContextFactory.Create();
        try
        {
            log.Builder.LogMessage($"{e.FileName}({e.FileContext}) {processInfo.ProcessName} ({processInfo.ThreadId})");
            log.Builder.LogMessage($"{e.Size}");
            var result = _fileSystem.ModifySize(e.FileName, e.Size, processInfo, log);
            switch (result)
            {
                case FileSystemResult.NotFound:
                    e.ResultCode = ErrorFileNotFound;
                    return;
                case FileSystemResult.Denied:
                    e.ResultCode = ErrorAccessDenied;
                    return;
                case FileSystemResult.Protected:
                    e.ResultCode = ErrorOperationAborted;
                    return;
                // Any result other than the four listed throws InvalidOperationException, which
                // the catch below converts through Drive.ExceptionToErrorCode. Case order does not
                // matter in a C# switch, so Success still just returns.
                default:
                    throw new InvalidOperationException("Not supported FileSystemResult.");
                case FileSystemResult.Success:
                    return;
            }
        }
        catch (Exception ex)
        {
            log.Builder.LogException(ex);
            e.ResultCode = Drive.ExceptionToErrorCode(ex);
        }
    }

    public void SetFileAttributes(OBSARIOSetFileAttributesEventArgs e, ProcessInfo processInfo)
    {
        using var log = _logContextFactory.Create();
        try
        {
            log.Builder.LogMessage($"{e.FileName}({e.FileContext}) {processInfo.ProcessName} ({processInfo.ThreadId})");
            // Zero attributes and timestamps equal to DefaultDateTime become null. A call that
            // carries only a new LastWriteTime therefore passes null for the attributes, creation
            // time and access time.
            var result = _fileSystem.ModifyAttributes(
                e.FileName,
                processInfo,
                e.Attributes == 0 ? null : (FileAttributes)e.Attributes,
                e.CreationTime == DefaultDateTime ? null : e.CreationTime,
                e.LastAccessTime == DefaultDateTime ? null : e.LastAccessTime,
                e.LastWriteTime == DefaultDateTime ? null : e.LastWriteTime,
                log);
            switch (result)
            {
                case FileSystemResult.NotFound:
                    e.ResultCode = ErrorFileNotFound;
                    return;
                case FileSystemResult.Denied:
                    e.ResultCode = ErrorAccessDenied;
                    return;
                case FileSystemResult.Protected:
                    e.ResultCode = ErrorOperationAborted;
                    return;
                default:
                    throw new InvalidOperationException("Not supported FileSystemResult.");
                case FileSystemResult.Success:
                    return;
            }
        }
        catch (Exception ex)
        {
            log.Builder.LogException(ex);
            e.ResultCode = Drive.ExceptionToErrorCode(ex);
        }
    }

    public void CanFileBeDeleted(OBSARIOCanFileBeDeletedEventArgs e, ProcessInfo processInfo)
    {
        // Every deletion request is approved here; NotFound, Denied and Protected outcomes are
        // reported later by DeleteFile.
        e.CanBeDeleted = true;
    }

    public void DeleteFile(OBSARIODeleteFileEventArgs e)
    {
        using var log = _logContextFactory.Create();
        try
        {
            log.Builder.LogMessage($"{e.FileName}({e.FileContext})");
            // NotFound, Denied and Protected become errors. Every other result from Delete leaves
            // ResultCode at success.
            var result = _fileSystem.Delete(e.FileName, log);
            if (result == FileSystemResult.NotFound)
            {
                log.Builder.LogMessage("Not found");
                e.ResultCode = ErrorFileNotFound;
            }
            else if (result == FileSystemResult.Denied)
            {
                log.Builder.LogError("Denied");
                e.ResultCode = ErrorAccessDenied;
            }
            else if (result == FileSystemResult.Protected)
            {
                log.Builder.LogError("Protected");
                e.ResultCode = ErrorOperationAborted;
            }
        }
        catch (Exception ex)
        {
            log.Builder.LogException(ex);
            e.ResultCode = Drive.ExceptionToErrorCode(ex);
        }
    }

    public void RenameOrMoveFile(OBSARIORenameOrMoveFileEventArgs e, ProcessInfo processInfo)
    {
        using var log = _logContextFactory.Create();
        try
        {
            log.Builder.LogMessage($"{e.FileName}({e.FileContext}) {e.NewFileName}");
            var result = _fileSystem.Move(e.FileName, e.NewFileName, processInfo, log);
            // Conflict and Protected both map to ErrorOperationAborted; any unlisted result throws
            // and is converted in the catch below.
            switch (result)
            {
                case FileSystemResult.NotFound:
                    e.ResultCode = ErrorFileNotFound;
                    return;
                case FileSystemResult.Denied:
                    e.ResultCode = ErrorAccessDenied;
                    return;
                case FileSystemResult.Conflict:
                    e.ResultCode = ErrorOperationAborted;
                    return;
                case FileSystemResult.Protected:
                    e.ResultCode = ErrorOperationAborted;
                    return;
                default:
                    throw new InvalidOperationException("Not supported FileSystemResult.");
                case FileSystemResult.Success:
                    return;
            }
        }
        catch (Exception ex)
        {
            log.Builder.LogException(ex);
            e.ResultCode = Drive.ExceptionToErrorCode(ex);
        }
    }

    public void ReadFile(OBSARIOReadFileEventArgs e, ProcessInfo processInfo)
    {
        using var log = _logContextFactory.Create();
        try
        {
            log.Builder.LogMessage($"{e.FileName}({e.FileContext}) {processInfo.ProcessName} ({processInfo.ThreadId})");
            // The buffer pointer is passed as a 64-bit address for the file system to fill.
            // BytesRead is set only on Success, ReadSkip is reported as ErrorInternalError, and
            // any unlisted result leaves ResultCode at success with BytesRead untouched.
            var result = _fileSystem.ReadFile(e.FileName, e.BytesToRead, e.Buffer.ToInt64(), e.Position, processInfo, out var bytesRead);
            switch (result)
            {
                case FileSystemResult.Success:
                    e.BytesRead = bytesRead;
                    log.Builder.LogMessage($"BytesRead: {e.BytesRead}");
                    break;
                case FileSystemResult.NotFound:
                    e.ResultCode = ErrorFileNotFound;
                    log.Builder.LogError("NotFound");
                    break;
                case FileSystemResult.Denied:
                    e.ResultCode = ErrorAccessDenied;
                    log.Builder.LogError("Denied");
                    break;
                case FileSystemResult.ReadSkip:
                    e.ResultCode = ErrorInternalError;
                    log.Builder.LogError("ReadSkip");
                    break;
            }
        }
        catch (IOException ex)
        {
            log.Builder.LogException(ex);
            e.ResultCode = Drive.ExceptionToErrorCode(ex);
        }
        catch (Exception ex)
        {
            log.Builder.LogException(ex);
            e.ResultCode = Drive.ExceptionToErrorCode(ex);
        }
    }

    public void WriteFile(OBSARIOWriteFileEventArgs e, ProcessInfo processInfo)
    {
        using var log = _logContextFactory.Create();
        try
        {
            log.Builder.LogMessage($"{e.FileName}({e.FileContext}) {processInfo.ProcessName} ({processInfo.ThreadId})");
            // Follows the same pattern as ReadFile: bytesWritten is copied only on Success,
            // NotFound, Denied and Protected become errors, and other results leave ResultCode
            // unchanged.
            var result = _fileSystem.WriteFile(e.FileName, e.BytesToWrite, e.Buffer.ToInt64(), e.Position, processInfo, out var bytesWritten);
            switch (result)
            {
                case FileSystemResult.Success:
                    e.BytesWritten = bytesWritten;
                    log.Builder.LogMessage($"BytesWritten: {e.BytesWritten}");
                    break;
                case FileSystemResult.NotFound:
                    e.ResultCode = ErrorFileNotFound;
                    log.Builder.LogError("NotFound");
                    break;
                case FileSystemResult.Denied:
                    e.ResultCode = ErrorAccessDenied;
                    log.Builder.LogError("Denied");
                    break;
                case FileSystemResult.Protected:
                    e.ResultCode = ErrorOperationAborted;
                    log.Builder.LogError("Protected");
                    break;
            }
        }
        catch (Exception ex)
        {
            log.Builder.LogException(ex);
            e.ResultCode = Drive.ExceptionToErrorCode(ex);
        }
    }
}
