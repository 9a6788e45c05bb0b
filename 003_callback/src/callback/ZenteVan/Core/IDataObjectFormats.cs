using System;

#nullable enable

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// A set of clipboard formats with their raw data, filled through the AddFormat extensions.
    /// </summary>
    public interface IDataObjectFormats
    {
        /// <summary>
        /// Sets, or replaces, the data for a clipboard format.
        /// </summary>
        void SetFormat(Int32 format, Byte[]? bytes);
    }
}
