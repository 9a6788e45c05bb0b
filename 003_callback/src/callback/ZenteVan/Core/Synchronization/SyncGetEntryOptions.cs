using System.Threading;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// Parameters for <see cref="EndPointSynchronizer.GetEntry(string,SyncGetEntryOptions)"/>.
    /// </summary>
    public class SyncGetEntryOptions
    {

        /// <summary>
        /// Returns or sets whether to allow file/directory creation.
        /// </summary>
        public virtual bool CanCreate { get; set; }
        /// <summary>
        /// Returns or sets whether to create as a temporary.
        /// </summary>
        public virtual bool IsTemporary { get; set; }
        /// <summary>
        /// Returns the optional job change.
        /// </summary>
        public virtual SyncJobChange JobChange { get; internal set; }
        /// <summary>
        /// Returns or sets the cancellation token.
        /// </summary>
        public virtual CancellationToken CancellationToken { get; set; }
    }
}
