/*
 * One method per OBSARIO callback, with args types from callback.OBSARIOConnect; most pair by name
 * with an IFileSystem member, e.g. SetFileSize with ModifySize, RenameOrMoveFile with Move,
 * IsDirectoryEmpty with IsEmpty, and ReadFile and WriteFile with the same names there.
 */
using callback.OBSARIOConnect;

namespace DriveV4.Core;

/// <summary>
/// Receives OBSARIO drive callbacks. Methods that take ProcessInfo are given the calling process.
/// Results are reported through the event args.
/// </summary>
public interface IDriveEventHandler
{
    void Mount(OBSARIOMountEventArgs e);
    void Unmount(OBSARIOUnmountEventArgs e);
    void GetVolumeSize(OBSARIOGetVolumeSizeEventArgs e);
    void GetVolumeLabel(OBSARIOGetVolumeLabelEventArgs e);
    void SetVolumeLabel(OBSARIOSetVolumeLabelEventArgs e);
    void GetVolumeId(OBSARIOGetVolumeIdEventArgs e);
    void GetFileInfo(OBSARIOGetFileInfoEventArgs e);
    void IsDirectoryEmpty(OBSARIOIsDirectoryEmptyEventArgs e);
    void CreateFile(OBSARIOCreateFileEventArgs e, ProcessInfo processInfo);
    void OpenFile(OBSARIOOpenFileEventArgs e, ProcessInfo processInfo);
    void CloseFile(OBSARIOCloseFileEventArgs e, ProcessInfo processInfo);
    void EnumerateDirectory(OBSARIOEnumerateDirectoryEventArgs e, ProcessInfo processInfo);
    void CloseDirectoryEnumeration(OBSARIOCloseDirectoryEnumerationEventArgs e);
    void SetAllocationSize(OBSARIOSetAllocationSizeEventArgs e, ProcessInfo processInfo);
    void SetFileSize(OBSARIOSetFileSizeEventArgs e, ProcessInfo processInfo);
    void SetFileAttributes(OBSARIOSetFileAttributesEventArgs e, ProcessInfo processInfo);
    /// <summary>
    /// CanFileBeDeleted gets the caller's ProcessInfo but DeleteFile does not, so a decision that
    /// depends on the process has to be made in CanFileBeDeleted.
    /// </summary>
    void CanFileBeDeleted(OBSARIOCanFileBeDeletedEventArgs e, ProcessInfo processInfo);
    void DeleteFile(OBSARIODeleteFileEventArgs e);
    void RenameOrMoveFile(OBSARIORenameOrMoveFileEventArgs e, ProcessInfo processInfo);
    void ReadFile(OBSARIOReadFileEventArgs e, ProcessInfo processInfo);
    void WriteFile(OBSARIOWriteFileEventArgs e, ProcessInfo processInfo);
}
