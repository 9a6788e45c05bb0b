/*
 * Path-based view of the drive's nodes: lookup and child listing with optional invisible nodes,
 * create, resize, attribute change, delete, move, and reads and writes through native buffers,
 * these returning a FileSystemResult. StartAsync with a disk size and folder depth limit and
 * StopAsync bracket the running state that IsRunning publishes. Full and delta sync, resync
 * readiness, protection and the list of processes holding files sit alongside.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using R3;

namespace DriveV4.Core;

public interface IFileSystem
{
    long DiskSize { get; set; }

    long UsedSize { get; }

    bool TryGetNode(string path, [NotNullWhen(true)] out Node? node, bool allowInvisible = false);

    /// <summary>
    /// 未送信の一時ノードを回収する
    /// </summary>
    /// <returns>回収した件数</returns>
    int RecoverUnsentNodes();

    /// <summary>
    /// Unlike the create, modify and move calls, OpenFile and CloseFile return nothing; readData
    /// and writeData are separate flags, writeData last and false by default.
    /// </summary>
    void OpenFile(string path, FileOpenType openType, bool readData, ProcessInfo processInfo, LogContext? logContext = null, bool writeData = false);

    void CloseFile(string path, ProcessInfo processInfo, LogContext? logContext = null);

    FileSystemResult Create(string path, FileAttributes attributes, ProcessInfo processInfo, LogContext? logContext = null);

    FileSystemResult ModifyAllocationSize(string path, long allocationSize, ProcessInfo processInfo, LogContext? logContext = null);

    FileSystemResult ModifySize(string path, long size, ProcessInfo processInfo, LogContext? logContext = null);

    FileSystemResult ModifyAttributes(string path, ProcessInfo processInfo,
        FileAttributes? attributes = null,
        DateTime? creationTime = null,
        DateTime? lastAccessTime = null,
        DateTime? lastWriteTime = null,
        LogContext? logContext = null);

    FileSystemResult Delete(string path, LogContext? logContext = null);

    FileSystemResult Move(string sourcePath, string destinationPath, ProcessInfo processInfo, LogContext? logContext = null);

    IEnumerable<Node> GetChildren(string parentPath, bool recursive = false, string? mask = null, bool includeInvisible = false, LogContext? logContext = null);

    bool IsEmpty(string path);

    /// <summary>
    /// bufferPointer is a native buffer address taken from the OBSARIO callback. The count actually
    /// moved is returned in the out value.
    /// </summary>
    FileSystemResult ReadFile(string path, long bytesToRead, long bufferPointer, long position, ProcessInfo processInfo, out long bytesRead);

    /// <summary>
    /// Same contract as ReadFile, with the count written returned in bytesWritten.
    /// </summary>
    FileSystemResult WriteFile(string path, long bytesToWrite, long bufferPointer, long position, ProcessInfo processInfo, out long bytesWritten);

    Task StartAsync(long diskSize, int maxFolderDepth);

    Task StopAsync();

    Task SyncAllNodesAsync(CancellationToken cancellationToken = default);

    Task SyncDeltaNodesAsync(CancellationToken cancellationToken = default);

    ResyncReadiness CheckResyncReadiness();

    Task ProtectNodeAsync(string path);

    Task UnprotectNodeAsync(string path);

    void SuspendAutoProtection();

    FileOpenProcess[] GetFileProcesses();

    Node[] GetNodes();

    /// <summary>
    /// An R3 ReactiveProperty: a subscriber receives the current value at once and then each
    /// change.
    /// </summary>
    ReactiveProperty<bool> IsRunning { get; }


}
