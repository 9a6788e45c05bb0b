/*
 * Encodes typed keys as shell item ids and decodes them again. Build writes a two-byte size, a
 * fixed marker byte at index 2 and the KeyShellItemIdType at index 3. The payload follows from
 * index 4, and strings carry an extra two-byte length first. The whole array is padded to a
 * multiple of 4. Value reads the payload back by type, IsValid checks only the header, and From
 * picks the typed subclass for an existing byte array.
 */
using System;
using System.Runtime.InteropServices;

#nullable enable

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public class KeyShellItemId : ShellItemId
    {
        /// <summary>
        /// Marker byte that IsValid and From expect at index 2 of every id built here.
        /// </summary>
        internal const Byte _magicByte = 0xAE;

        /// <summary>
        /// Each value constructor turns its value into bytes with BitConverter, in the machine's
        /// byte order, and tags them with the matching type.
        /// </summary>
        public KeyShellItemId(Guid value)
            : base(Build(KeyShellItemIdType.Guid, value.ToByteArray()))
        { }

        public KeyShellItemId(SByte value)
            : base(Build(KeyShellItemIdType.SByte, new[] { unchecked((Byte)value) }))
        { }

        public KeyShellItemId(Byte value)
            : base(Build(KeyShellItemIdType.Byte, new[] { value }))
        { }

        public KeyShellItemId(Int16 value)
            : base(Build(KeyShellItemIdType.Int16, BitConverter.GetBytes(value)))
        { }

        public KeyShellItemId(UInt16 value)
            : base(Build(KeyShellItemIdType.UInt16, BitConverter.GetBytes(value)))
        { }

        public KeyShellItemId(Int32 value)
            : base(Build(KeyShellItemIdType.Int32, BitConverter.GetBytes(value)))
        { }

        public KeyShellItemId(UInt32 value)
            : base(Build(KeyShellItemIdType.UInt32, BitConverter.GetBytes(value)))
        { }

        public KeyShellItemId(Int64 value)
            : base(Build(KeyShellItemIdType.Int64, BitConverter.GetBytes(value)))
        { }

        public KeyShellItemId(UInt64 value)
            : base(Build(KeyShellItemIdType.UInt64, BitConverter.GetBytes(value)))
        { }

        public KeyShellItemId(String value)
            : base(Build(value))
        { }

        protected KeyShellItemId(Byte[] data)
            : base(data)
        { }

        public override Boolean IsKnown => true;

        /// <summary>
        /// The type tag is byte 3, so Data must hold at least 4 bytes.
        /// </summary>
        public virtual KeyShellItemIdType Type => (KeyShellItemIdType)Data[3];

        public virtual Object? Value
        {
            get
            {
                // Each case decodes from index 4 with the width its type implies. For IntPtr the
                // width follows the current process: 4 bytes when IntPtr.Size is 4, otherwise 8.
                switch (Type)
                {
                    case KeyShellItemIdType.SByte:
                        return unchecked((SByte)Data[4]);
                    case KeyShellItemIdType.Byte:
                        return Data[4];
                    case KeyShellItemIdType.Int16:
                        return BitConverter.ToInt16(Data, 4);
                    case KeyShellItemIdType.UInt16:
                        return BitConverter.ToUInt16(Data, 4);
                    case KeyShellItemIdType.Int32:
                        return BitConverter.ToInt32(Data, 4);
                    case KeyShellItemIdType.UInt32:
                        return BitConverter.ToUInt32(Data, 4);
                    case KeyShellItemIdType.Int64:
                        return BitConverter.ToInt64(Data, 4);
                    case KeyShellItemIdType.IntPtr:
                        return IntPtr.Size == 4 ?
                            new IntPtr(BitConverter.ToInt32(Data, 4)) :
                            new IntPtr(BitConverter.ToInt64(Data, 4));
                    case KeyShellItemIdType.UInt64:
                        return BitConverter.ToUInt64(Data, 4);
                    case KeyShellItemIdType.String:
                        // Strings store their UTF-8 byte count at index 4 and their bytes from
                        // index 6. The padding after them is not read.
                        var length = BitConverter.ToUInt16(Data, 4);
                        return System.Text.Encoding.UTF8.GetString(Data, 6, length);
                    case KeyShellItemIdType.Guid:
                        // A Guid takes the 16 bytes from index 4, in the order ToByteArray wrote
                        // them.
                        var b = new byte[16];
                        Array.Copy(Data, 4, b, 0, b.Length);
                        return new Guid(b);
                    default:
                        throw new ZenteVanCoreException(
                            "SHB0007: Unknown ShellItemId type " +
                            ((Byte)Type) +
                            ".");
                }
            }
        }

        /// <summary>
        /// Checks only the size, the marker and that the type byte is at most 11. It neither builds
        /// an instance nor looks at the payload.
        /// </summary>
        public static bool IsValid(Byte[]? data)
        {
            if (data is null || data.Length < 4)
                return false;
            if (data[2] != _magicByte)
                return false;
            var type = (KeyShellItemIdType)data[3];
            if ((Byte)type > 11)
                return false;
            return true;
        }

        /// <summary>
        /// With throwOnError false, a short array, a wrong marker or an unknown type returns null
        /// instead of throwing a coded ZenteVanCoreException. A known type returns the subclass for
        /// that type.
        /// </summary>
        public static KeyShellItemId? From(Byte[]? data, Boolean throwOnError = true)
        {
            if (data is null || data.Length < 4)
            {
                if (!throwOnError)
                    return null;

                throw new ZenteVanCoreException("SHB0027: Invalid ShellItemId.");
            }

            if (data[2] != _magicByte)
            {
                if (!throwOnError)
                    return null;

                throw new ZenteVanCoreException("SHB0005: Unknown ShellItemId.");
            } 
            var type = (KeyShellItemIdType)data[3];
            switch (type)
            {
                case KeyShellItemIdType.Guid:
                    return new GuidKeyShellItemId(data);
                case KeyShellItemIdType.Int16:
                    return new Int16KeyShellItemId(data);
                case KeyShellItemIdType.UInt16:
                    return new UInt16KeyShellItemId(data);
                case KeyShellItemIdType.Int32:
                    return new Int32KeyShellItemId(data);
                case KeyShellItemIdType.UInt32:
                    return new UInt32KeyShellItemId(data);
                case KeyShellItemIdType.Int64:
                    return new Int64KeyShellItemId(data);
                case KeyShellItemIdType.IntPtr:
                    return new IntPtrKeyShellItemId(data);
                case KeyShellItemIdType.UInt64:
                    return new UInt64KeyShellItemId(data);
                case KeyShellItemIdType.Byte:
                    return new ByteKeyShellItemId(data);
                case KeyShellItemIdType.SByte:
                    return new SByteKeyShellItemId(data);
                case KeyShellItemIdType.String:
                    return new StringKeyShellItemId(data);
                default:
                    if (!throwOnError)
                        return null;
                    throw new ZenteVanCoreException(
                        "SHB0006: Unknown ShellItemId type " +
                        ((Byte)type) +
                        ".");
            }
        }

        /// <summary>
        /// A null string throws. The UTF-8 bytes and their count go to the general Build, so the
        /// string form gets its length prefix.
        /// </summary>
        private static Byte[] Build(String value)
        {
            if (value is null)
                throw new ArgumentNullException(nameof(value));
            
            var data = System.Text.Encoding.UTF8.GetBytes(value);
            return Build(KeyShellItemIdType.String, data, data.Length);
        }

        /// <summary>
        /// Size starts as 4 header bytes plus the payload, plus 2 when a length is given, and
        /// rounds up to a multiple of 4. For "abc", 4 + 3 + 2 = 9, remainder 1, so 3 pad bytes make
        /// 12. An Int32 gives 4 + 4 = 8 with no padding.
        /// </summary>
        protected static Byte[] Build(KeyShellItemIdType type, Byte[] payload, Int32 length = -1)
        {
            if (payload is null)
                throw new ArgumentNullException(nameof(payload));

            var size = 4 + payload.Length;
            if (length >= 0)
                size += 2;

            var modulo = (size % 4);
            if (modulo != 0)
                size += (4 - modulo);
            

            // The size returned by CheckedSize both sets the array length and is written into
            // bytes 0 and 1.
            var newSize = CheckedSize(size);

            var data = new Byte[newSize];

            Array.Copy(BitConverter.GetBytes((Int16)newSize), 0, data, 0, 2);
            data[2] = _magicByte;
            data[3] = (Byte)type;
            var i = 4;
            if (length >= 0)
            {
                // The length, when present, takes bytes 4 and 5, which moves the payload start to
                // index 6 to match the String case in Value.
                Array.Copy(BitConverter.GetBytes((UInt16)length), 0, data, i, 2);
                i += 2;
            }
            Array.Copy(payload, 0, data, i, payload.Length);
            // Pad bytes fill the gap after the payload; for "abc" they occupy indexes 9 to 11.
            if (modulo > 0)
            {
                for (int j = 0; j < (4 - modulo); j++)
                {
                    data[i + payload.Length + j] = 0xCC;
                }
            }
            return data;
        }

    }

}
