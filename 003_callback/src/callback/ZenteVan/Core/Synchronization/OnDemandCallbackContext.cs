using System;
using System.Threading;
using callback.ZenteVan.Core.Ipc;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// On-Demand callback data transfer context.
    /// </summary>
    public class OnDemandCallbackContext : IEquatable<OnDemandCallbackContext>
    {
        /// <summary>
        /// Together with the transfer key, this is the whole identity of a context; the file path,
        /// process and offsets play no part in equality or hashing.
        /// </summary>
        internal long _connectionKey;
        internal long _transferKey;

        /// <summary>
        /// Takes the native info by reference, so the struct is read in place without a copy; every
        /// value needed is taken here.
        /// </summary>
        internal OnDemandCallbackContext(ref IpcServer.SB_CALLBACK_INFO info)
        {
            _connectionKey = info.ConnectionKey;
            _transferKey = info.TransferKey;

            FileSize = info.FileSize;
            FullPath = info.FullPath;

            // Process details are optional; when absent, the process strings stay null and
            // ProcessId stays zero, which callers must not take as a real process.
            var processInfo = info.ProcessInfo;
            if (processInfo.HasValue)
            {
                ProcessImagePath = processInfo.Value.ImagePath;
                ProcessId = processInfo.Value.ProcessId;
                ProcessPackageName = processInfo.Value.PackageName;
                ProcessApplicationId = processInfo.Value.ApplicationId;
            }
        }

        /// <summary>
        /// Gets the caller process image path.
        /// Can be null if not retrieved.
        /// </summary>
        /// <value>
        /// The caller process image path.
        /// </value>
        public string ProcessImagePath { get; }

        /// <summary>
        /// Gets the caller process identifier.
        /// </summary>
        /// <value>
        /// The caller process identifier.
        /// </value>
        public int ProcessId { get; }

        /// <summary>
        /// Gets the size of the file.
        /// </summary>
        /// <value>
        /// The size of the file.
        /// </value>
        public long FileSize { get; }

        /// <summary>
        /// Gets the caller application package name.
        /// Can be null if not retrieved.
        /// </summary>
        /// <value>
        /// The caller application package name.
        /// </value>
        public string ProcessPackageName { get; }

        /// <summary>
        /// Gets the caller application identifier.
        /// Can be null if not retrieved.
        /// </summary>
        /// <value>
        /// The caller application identifier.
        /// </value>
        public string ProcessApplicationId { get; }

        /// <summary>
        /// Gets the full path of the file.
        /// </summary>
        /// <value>
        /// The full path of the file.
        /// </value>
        public string FullPath { get; }

        /// <summary>
        /// Gets the underlying operation cancellation token.
        /// </summary>
        /// <value>
        /// The cancellation token.
        /// </value>
        public CancellationToken CancellationToken { get; internal set; }

        /// <summary>
        /// Gets the requested start offset.
        /// </summary>
        public long? Offset { get; internal set; }

        /// <summary>
        /// Gets the reason the file was dehydrated.
        /// </summary>
        public OnDemandDehydrationReason? LastDehydrationReason { get; internal set; }

        /// <summary>
        /// Gets the time the file was last dehydrated.
        /// </summary>
        public DateTime? LastDehydrationTime { get; internal set; }

        /// <summary>
        /// Gets the fetch data flags.
        /// </summary>
        public OnDemandFetchDataFlags? FetchDataFlags { get; internal set; }

        /// <summary>
        /// Gets the optional requested file offset.
        /// </summary>
        public long? OptionalFileOffset { get; internal set; }

        /// <summary>
        /// Gets the optional requested length.
        /// </summary>
        public long? OptionalLength { get; internal set; }

        /// <summary>
        /// Gets the operation count.
        /// </summary>
        public long? Count { get; internal set; }

        /// <summary>
        /// Indicates whether the current instance is equal to specified on-demand callback context.
        /// </summary>
        /// <param name="other">The other on-demand callback context.</param>
        /// <returns>
        ///   <c>true</c> if this instance is equal to specified on-demand callback context; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(OnDemandCallbackContext other)
        {
            // Two contexts for the same connection and transfer are equal even when their Offset,
            // Count or other settable values differ.
            return other != null && _connectionKey == other._connectionKey && _transferKey == other._transferKey;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // An object of another type, or null, gives false without an exception.
            var other = obj as OnDemandCallbackContext;
            // The check against null stays here as well, since the typed Equals also tests it.
            return other != null && Equals(other);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // XOR of the two key hashes; equal keys cancel, so connection 5 with transfer 5 hashes
            // to 0, and swapping the two keys gives the same hash. This keeps agreement with
            // Equals, since both use only the two keys.
            return _connectionKey.GetHashCode() ^ _transferKey.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="String" /> that represents this instance.
        /// </summary>
        /// <returns>
        ///   <see cref="String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Text such as "12:34" shows the connection key and then the transfer key, which helps
            // match log lines to one transfer.
            return _connectionKey + ":" + _transferKey;
        }
    }
}
