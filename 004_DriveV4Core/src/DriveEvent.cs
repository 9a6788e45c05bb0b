/*
 * Defines the unit of recorded drive activity: a non-generic base holding the process, start time
 * and duration, and a generic subclass holding copies of one callback's arguments before and after
 * it ran. The attributes let System.Text.Json write and read a list of the base type
 * polymorphically.
 */
using System.Text.Json.Serialization;

namespace DriveV4.Core;

// Each subtype is tagged in JSON with a "$type" discriminator naming the operation, and an item
// whose tag is not listed here cannot be read back as a DriveEvent.
[JsonPolymorphic]
[JsonDerivedType(typeof(DriveEvent<OBSARIOCreateFileEventArgsParameters>), typeDiscriminator: "CreateFile")]
[JsonDerivedType(typeof(DriveEvent<OBSARIOOpenFileEventArgsParameters>), typeDiscriminator: "OpenFile")]
[JsonDerivedType(typeof(DriveEvent<OBSARIOCloseFileEventArgsParameters>), typeDiscriminator: "CloseFile")]
[JsonDerivedType(typeof(DriveEvent<OBSARIOGetFileInfoEventArgsParameters>), typeDiscriminator: "GetFileInfo")]
[JsonDerivedType(typeof(DriveEvent<OBSARIOSetAllocationSizeEventArgsParameters>), typeDiscriminator: "SetAllocationSize")]
[JsonDerivedType(typeof(DriveEvent<OBSARIOSetFileSizeEventArgsParameters>), typeDiscriminator: "SetFileSize")]
[JsonDerivedType(typeof(DriveEvent<OBSARIOSetFileAttributesEventArgsParameters>), typeDiscriminator: "SetFileAttributes")]
[JsonDerivedType(typeof(DriveEvent<OBSARIODeleteFileEventArgsParameters>), typeDiscriminator: "DeleteFile")]
[JsonDerivedType(typeof(DriveEvent<OBSARIORenameOrMoveFileEventArgsParameters>), typeDiscriminator: "RenameOrMoveFile")]
[JsonDerivedType(typeof(DriveEvent<OBSARIOReadFileEventArgsParameters>), typeDiscriminator: "ReadFile")]
[JsonDerivedType(typeof(DriveEvent<OBSARIOWriteFileEventArgsParameters>), typeDiscriminator: "WriteFile")]
[JsonDerivedType(typeof(DriveEvent<OBSARIOCanFileBeDeletedEventArgsParameters>), typeDiscriminator: "CanFileBeDeleted")]
[JsonDerivedType(typeof(DriveEvent<OBSARIOEnumerateDirectoryEventArgsParameters>), typeDiscriminator: "EnumerateDirectory")]
[JsonDerivedType(typeof(DriveEvent<OBSARIOCloseDirectoryEnumerationEventArgsParameters>), typeDiscriminator: "CloseDirectoryEnumeration")]
public abstract class DriveEvent
{
	public ProcessInfo ProcessInfo { get; set; }
	// Stopwatch ticks since recording started, not DateTime ticks.
	public long Ticks { get; set; }
	// Stays zero for entries added by Log; only EndEvent sets it.
	public long ElapsedTicks { get; set; }
}

public class DriveEvent<T> : DriveEvent
{
	public T Before { get; set; }
	/// <summary>
	/// Null for entries added by Log, so ExportJson omits it.
	/// </summary>
	public T After { get; set; }
}
