using System;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// The file dialog events a folder wants the shell proxy to report.
    /// </summary>
    [Flags]
    public enum FileDialogEventProperties
    {
        All = -1,
    }
}
