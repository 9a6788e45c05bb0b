using System.Linq;
using System.Security;
using System.Threading;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// Options that affect the behavior of the <see cref="ISyncStateProvider.SetEntryContentAsync(string, System.IO.Stream, SyncSetEntryContentOptions)"/> method.
    /// </summary>
    public class SyncSetEntryContentOptions
    {
        /// <summary>
        /// Gets or sets the starting offset in the stream from which to read.
        /// </summary>
        /// <remarks>
        /// The default is <c>0</c>.
        /// </remarks>
        public virtual long Offset { get; set; }

        /// <summary>
        /// Gets or sets the number of bytes to read.
        /// </summary>
        /// <remarks>
        /// The default is <c>0</c>.
        /// </remarks>
        public virtual long Count { get; set; }

        /// <summary>
        /// Token used to cancel the content write.
        /// </summary>
        public virtual CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// The job change on whose behalf the content is written; only settable inside this
        /// assembly.
        /// </summary>
        public virtual SyncJobChange JobChange { get; internal set; }
    }
}
