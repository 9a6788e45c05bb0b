using System.Threading;

namespace callback.ZenteVan.Core.Synchronization
{

    /// <summary>
    /// Parameters for <see cref="EndPointSynchronizer.EnumerateEntries(string,SyncEnumerateEntriesOptions)"/>
    /// </summary>
    public class SyncEnumerateEntriesOptions
    {

        /// <summary>
        /// Returns or sets the enumeration level.
        /// </summary>
        public virtual EnumerationLevel Level { get; set; }
        /// <summary>
        /// Returns or sets the optional cancellation token.
        /// </summary>
        public virtual CancellationToken CancellationToken { get; set; }
    }
}
