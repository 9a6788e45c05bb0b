using System.Security;
using System.Threading;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// Options that affect the behavior of the <see cref="ISyncStateProvider.UpdateEntryAsync"/> and <see cref="ISyncStateProvider.UpdateEntryAsync"/> methods.
    /// </summary>
    public class SyncUpdateEntryOptions
    {
        /// <summary>
        /// Whether the update may create the entry when it does not yet exist.
        /// </summary>
        public virtual bool CanCreate { get; set; }

        public virtual CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// The job change driving the update; only set inside this assembly.
        /// </summary>
        public virtual SyncJobChange JobChange { get; internal set; }
    }
}
