/*
 * Local store of file contents keyed by node Guid: read a byte range, write from memory or from a
 * stream at a position, resize, delete, move contents between node ids and look up a hash.
 * Conflicting contents can be stashed under a name, or into a folder such as the string
 * CreateStashFolder returns. PurgeAsync and TrimAsync each take a set of protected node ids.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace DriveV4.Core;

public interface IFileContentsProvider
{
    Memory<byte> GetFileContents(Guid nodeId, long position, int length);

    void FetchContents(Guid nodeId);

    void WriteFileContents(Guid nodeId, Memory<byte> contents, long position, FileAttributes? attributes = null);

    Task WriteFileContentsAsync(Guid nodeId, Stream contents, long position, FileAttributes? attributes = null);

    void DeleteFileContents(Guid nodeId);

    string StashConflictFile(Guid nodeId, string name);

    string CreateStashFolder(string name);
    void StashConflictFile(Guid nodeId, string stashFolder, string relativePath);

    void SetFileSize(Guid nodeId, long size);

    bool TryGetFileHash(Guid nodeId, [NotNullWhen(true)] out string? fileHash);

    void MoveContents(Guid sourceNodeId, Guid destinationNodeId, LogContext? logContext = null, bool allowMissingSource = false);

    Task PurgeAsync(TimeSpan threshold, IReadOnlySet<Guid> protectedNodeIds);

    Task TrimAsync(long size, IReadOnlySet<Guid> protectedNodeIds);

    string CreateCacheFilePath(Guid nodeId);
}
