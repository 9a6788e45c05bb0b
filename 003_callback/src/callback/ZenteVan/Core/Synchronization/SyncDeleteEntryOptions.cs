using System.Threading;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// Parameters for <see cref="EndPointSynchronizer.DeleteEntry(string,SyncDeleteEntryOptions)"/>.
    /// </summary>
    public class SyncDeleteEntryOptions
    {

        /// <summary>
        /// Initializes a new SyncDeleteEntryOptions instance.
        /// </summary>
        public SyncDeleteEntryOptions()
        {
            // Both unprotect and recursive deletion are on unless the caller turns them off.
            Unprotect = true;
            Recursive = true;
        }


        /// <summary>
        /// Returns or sets the unprotect option.
        /// </summary>
        public virtual bool Unprotect { get; set; }
        /// <summary>
        /// Returns or sets the recursive option.
        /// </summary>
        public virtual bool Recursive { get; set; }
        /// <summary>
        /// Returns or sets the cancellation token.
        /// </summary>
        public virtual CancellationToken CancellationToken { get; set; }
        /// <summary>
        /// Returns the optional job change.
        /// </summary>
        public virtual SyncJobChange JobChange { get; internal set; }
    }
}
