using System.Runtime.InteropServices;
using Marshal = System.Runtime.InteropServices.Marshal;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// Represents a <see cref="KeyShellItemId"/> encapsulating a <see cref="sbyte"/>.
    /// </summary>
    public class SByteKeyShellItemId : KeyShellItemId
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SByteKeyShellItemId"/> class.
        /// </summary>
        /// <param name="value">The value within this instance.</param>
        public SByteKeyShellItemId(sbyte value)
            : base(value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SByteKeyShellItemId"/> class.
        /// </summary>
        /// <param name="data">The data to store within this instance.</param>
        public SByteKeyShellItemId(byte[] data)
            : base(data) =>
            _ = data ?? throw new System.ArgumentNullException(nameof(data));

        /// <summary>
        /// Gets the value within this instance.
        /// </summary>
        public sbyte Value { get => (sbyte)base.Value; }
    }
}
