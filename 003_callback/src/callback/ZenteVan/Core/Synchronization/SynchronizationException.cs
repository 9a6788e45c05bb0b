using System;
using System.Runtime.Serialization;
using System.Globalization;

namespace callback.ZenteVan.Core.Synchronization
{

    /// <summary>
    /// An <see cref="Exception"/> from synchronization.
    /// </summary>
    [Serializable]
    public class SynchronizationException : Exception
    {

        /// <summary>
        /// The default message carries code 1, so Code returns 1 for this constructor.
        /// </summary>
        public SynchronizationException()
            : base("SYN0001: " + nameof(SynchronizationException) + " exception.")
        {
        }


        public SynchronizationException(string message)
            : base(message)
        {
        }


        public SynchronizationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }


        /// <summary>
        /// A null message makes the base class supply its default message, which lacks the prefix,
        /// so Code is -1.
        /// </summary>
        public SynchronizationException(Exception innerException)
            : base(null, innerException)
        {
        }


        protected SynchronizationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }


        /// <summary>
        /// Returns the integer code value from the <see cref="Exception.Message"/> prefix of this instance, or -1 if not present.
        /// </summary>
        public static int GetCode(string message)
        {
            // Returns -1 for null, a missing "SYN" prefix, no colon after it, or digits that do
            // not parse; "SYN0001: x" gives 1.
            if (message == null)
                return -1;
            if (!message.StartsWith(Prefix, StringComparison.Ordinal))
                return -1;
            var i = message.IndexOf(':', Prefix.Length);
            if (i < 0)
                return -1;
            // NumberStyles.None rejects signs and spaces, so "SYN 12:" or "SYN-1:" yield -1.
            if (int.TryParse(message.Substring(Prefix.Length, i - Prefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out var code))
                return code;
            return -1;
        }

        /// <summary>
        /// Returns the code from the <see cref="Exception.Message"/> prefix.
        /// </summary>
        public int Code => GetCode(Message);

        /// <summary>
        /// Returns the prefix for the exception "SYNxxx:" which indentifies a particular error code.
        /// </summary>
        public const string Prefix = "SYN";
    }
}
