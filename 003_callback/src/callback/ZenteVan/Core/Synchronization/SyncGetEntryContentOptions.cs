using System.Threading;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// Parameters for <see cref="EndPointSynchronizer.GetEntryContent(string,SyncGetEntryContentOptions)"/>.
    /// </summary>
    public class SyncGetEntryContentOptions
    {

        /// <summary>
        /// Initializes a new <see cref="SyncGetEntryContentOptions"/> instance.
        /// </summary>
        public SyncGetEntryContentOptions()
        {
            // Count defaults to long.MaxValue, meaning read to the end from Offset; the buffer
            // defaults to 64 KiB (65536 bytes).
            Count = long.MaxValue;
            BufferSize = 64 * 1024;
        }


        public virtual long Offset { get; set; }
        public virtual long Count { get; set; }
        public virtual int BufferSize { get; set; }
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
