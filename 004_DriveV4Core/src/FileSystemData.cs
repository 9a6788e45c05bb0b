namespace DriveV4.Core;

using MemoryPack;

/// <summary>
/// Root container for snapshot persistence.
/// </summary>
[MemoryPackable(GenerateType.Object)]
public partial class FileSystemData
{
    #region Properties

    /// <summary>
    /// Cached nodes of the file system snapshot.
    /// </summary>
    public Node[] Nodes { get; set; } = null!;

    #endregion
}
