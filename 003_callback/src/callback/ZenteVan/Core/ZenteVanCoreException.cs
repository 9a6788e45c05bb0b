using System;
using System.Globalization;
using System.Linq;
using System.Security.Permissions;
using SerializationInfo = System.Runtime.Serialization.SerializationInfo;
using StreamingContext = System.Runtime.Serialization.StreamingContext;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// Encapsulates <see cref="ZenteVan"/> exceptions.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Prefix: <c>SHB</c>
    /// </para>
    /// </remarks>
    [Serializable]
    public class ZenteVanCoreException : ZenteVanException
    {
        /// <summary>
        /// Uses the same "SHB" + number + ":" form, so GetCode returns 55 for this message.
        /// </summary>
        internal const string sErrorMsgNotInstalled = "SHB0055: Proxy DLL not installed properly.";

        /// <summary>
        /// The prefix to use for error messages.
        /// </summary>
        public const string Prefix = "SHB";

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenteVanCoreException"/>
        /// class.
        /// </summary>
        public ZenteVanCoreException()
            : base("SHB0001: OBSARIO Shell exception.")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenteVanCoreException"/>
        /// class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public ZenteVanCoreException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenteVanCoreException"/>
        /// class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">
        /// The exception that is the cause of the current exception, or a null reference if no inner exception is specified.
        /// </param>
        public ZenteVanCoreException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenteVanCoreException"/>
        /// class.
        /// </summary>
        /// <param name="innerException">
        /// The exception that is the cause of the current exception, or a null reference if no inner exception is specified.
        /// </param>
        public ZenteVanCoreException(Exception innerException)
            : base(null, innerException)
        {
        }

        /// <summary>
        /// Gets the error code from a <see cref="ZenteVanCoreException"/> message.
        /// </summary>
        /// <param name="message">The <c><see cref="ZenteVanCoreException"/></c>'s message to evaluate.</param>
        public static int GetCode(string message)
        {
            // Every failure, whether null, wrong prefix, missing colon or non-numeric text, gives
            // -1, so -1 never names a real code.
            if (message is null)
            {
                return -1;
            }

            if (!message.StartsWith(Prefix, StringComparison.Ordinal))
            {
                return -1;
            }

            // The search for ':' starts after the prefix, so a colon inside the prefix cannot end
            // the number early.
            int idx = message.IndexOf(':', Prefix.Length);

            if (idx < 0)
            {
                return -1;
            }

            // NumberStyles.None accepts digits only, with no sign or spaces. "SHB0055: ..." gives
            // 55, while "SHB 55:" or an empty number gives -1.
            if (int.TryParse(message.Substring(Prefix.Length, idx - Prefix.Length), NumberStyles.None,
                CultureInfo.InvariantCulture, out int value))
            {
                return value;
            }

            return -1;
        }

        /// <summary>
        /// Obtains the entry code of the exception.
        /// </summary>
        public int Code => GetCode(this.Message);
    }
}
