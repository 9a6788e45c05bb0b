/*
 * Gathers ids of nodes whose local content has not yet been uploaded by reading each subfolder of
 * the app data folder. For each folder it loads the file-system data and the sync queue with
 * MemoryPack. It adds nodes with unsynced local changes and the source and new nodes of each
 * queued upstream request. Any failure in any folder returns null, discarding everything gathered
 * so far.
 */
namespace DriveV4.Core;

public static class UnsentContentsScanner
{
    public static HashSet<Guid>? Collect(DriveEnvironments environments, ILogContextFactory logContextFactory)
    {
        using var ctx = logContextFactory.Create(nameof(UnsentContentsScanner) + ":" + nameof(Collect));

        // HashSet semantics: a node id is kept when it has unsynced local
        // changes, or is referenced by a queued upstream request.
        var result = new HashSet<Guid>();

        // A missing data directory means no local data - an empty result is
        // a valid answer, so result.Count alone cannot tell success from failure.
        if (!Directory.Exists(environments.AppDataFolder)) return result;

        try
        {
            foreach (var driveDirectory in Directory.GetDirectories(environments.AppDataFolder))
            {
                var fsBytes = ReadIfExists(Path.Combine(driveDirectory, environments.FileSystemDataFilename));
                // A missing file is skipped, so a drive folder may hold either file, both or
                // neither.
                if (fsBytes is not null)
                {
                    // A null deserialization result becomes an exception so it reaches the catch
                    // below, and the caller gets null instead of a partial set.
                    var fsData = MemoryPack.MemoryPackSerializer.Deserialize<FileSystemData>(fsBytes)
                                 ?? throw new InvalidDataException(
                                     $"Failed to load {Path.Combine(driveDirectory, environments.FileSystemDataFilename)}");
                    foreach (var node in fsData.Nodes.Where(FileSystem.HasUnsyncedLocalChanges))
                    {
                        result.Add(node.NodeId);
                    }
                }

                var syncBytes = ReadIfExists(Path.Combine(driveDirectory, environments.SyncManagerDataFilename));
                if (syncBytes is not null)
                {
                    var nsData = MemoryPack.MemoryPackSerializer.Deserialize<NodeSynchronizerData>(syncBytes)
                                 ?? throw new InvalidDataException(
                                     $"Failed to load {Path.Combine(driveDirectory, environments.SyncManagerDataFilename)}");
                    foreach (var request in nsData.UpstreamRequests)
                    {
                        result.Add(request.SourceNode.NodeId);
                        if (request.NewNode is not null)
                        {
                            result.Add(request.NewNode.NodeId);
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            ctx.Builder.LogException(e);
            return null;
        }

        ctx.Builder.LogMessage($"{result.Count} nodes");
        return result;
    }

    private static byte[]? ReadIfExists(string path)
    {
        // Only not-found errors count as absence; other I/O failures propagate and make Collect
        // return null.
        try { return File.ReadAllBytes(path); }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException) { return null; }
    }
}
