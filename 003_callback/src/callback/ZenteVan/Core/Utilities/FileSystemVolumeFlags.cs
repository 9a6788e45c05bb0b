using System;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// The file system flags of a volume, as returned by GetVolumeInformation (FILE_ values).
    /// </summary>
    [Flags]
    public enum FileSystemVolumeFlags : uint
    {
    }
}
