/*
 * Typed wrappers over KeyShellItemId for string and unsigned integer keys. Each pairs a value
 * constructor with a byte-array constructor and re-exposes Value with its own type by casting the
 * base value.
 */
using System;

namespace callback.ZenteVan.Core
{
    public class StringKeyShellItemId : KeyShellItemId
    {
        public StringKeyShellItemId(string value) : base(value)
        {
        }

        /// <summary>
        /// The base constructor receives the array before this null check runs.
        /// </summary>
        public StringKeyShellItemId(byte[] data) : base(data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
        }

        public new string Value => (string)base.Value;
    }

    public class UInt16KeyShellItemId : KeyShellItemId
    {
        public UInt16KeyShellItemId(UInt16 value) : base(value)
        {
        }

        public UInt16KeyShellItemId(byte[] data) : base(data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
        }

        public new ushort Value => (ushort)base.Value;
    }

    public class UInt32KeyShellItemId : KeyShellItemId
    {
        public UInt32KeyShellItemId(uint value) : base(value)
        {
        }

        public UInt32KeyShellItemId(byte[] data) : base(data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
        }

        public new uint Value => (uint)base.Value;
    }

    public class UInt64KeyShellItemId : KeyShellItemId
    {
        /// <summary>
        /// A signed value is reinterpreted bit for bit, so -1 comes back from Value as
        /// 18446744073709551615.
        /// </summary>
        public UInt64KeyShellItemId(Int64 value) : base(unchecked((ulong)value))
        {
        }

        public UInt64KeyShellItemId(byte[] data) : base(data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
        }

        public new ulong Value => (ulong)base.Value;
    }
}
