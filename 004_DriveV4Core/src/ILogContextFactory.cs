/*
 * Creates a LogContext for a named operation; several IFileSystem and IFileContentsProvider calls
 * accept one optionally.
 */
namespace DriveV4.Core;

public interface ILogContextFactory
{
    LogContext Create(string operationName);
}
