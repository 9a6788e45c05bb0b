namespace callback.ZenteVan.Core {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using callback.ZenteVan.Core.Utilities;
    using Extensions = callback.ZenteVan.Core.Utilities.Extensions;
    using WindowsShell;

    /// <summary>
    /// An item in an ID list.
    /// </summary>
    public class ShellItemId : IEquatable<ShellItemId> {

        /// <summary>
        /// The minimal header size, in bytes.
        /// </summary>
        public const int HeaderSize = 2;

        /// <summary>
        /// The two magic values sit right after the 2-byte size header and mark the file-system
        /// layout: V1 goes straight to the name length, and V2 puts 4 bytes of SFGAO attributes
        /// first.
        /// </summary>
        private const int _fileSystemMagicV1 = -506281052;
        private const int _fileSystemMagicV2 = -506281051;
        private const int _fileSystemMagicSize = 4;
        private const int _fileSystemAttributesSize = 4;
        private const int _fileSystemNameBytesSize = 2;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static ushort ToUInt16(byte[] bytes) {
            // Reads the size header as little-endian, low byte first, so the result does not
            // depend on the host byte order.
            return (ushort)(bytes[0] | (bytes[1] << 8));
        }

        /// <summary>
        /// The terminator item.
        /// </summary>
        public static readonly ShellItemId Terminator = new(new byte[2]);

        readonly Lazy<byte[]> _payload;
        readonly Lazy<int> _hashCode;

        /// <summary>
        /// Content of thi item size; 0 for the terminator.
        /// </summary>
        public ushort Size => ToUInt16(this.Data);

        /// <summary>
        /// Raw data of this ID.
        /// </summary>
        public byte[] Data { get; }

        /// <summary>
        /// Whether this item is a terminator.
        /// </summary>
        public bool IsTerminator => this.Size == 0;

        /// <summary>
        /// Payload of this ID - i.e. data without size header.
        /// </summary>
        public byte[] Payload => this._payload.Value;

        /// <summary>
        /// Meant to be called only when data is known to be valid.
        /// </summary>
        /// <param name="data"></param>
        protected internal ShellItemId(byte[] data) {
            // The lazies are wired before validation so that both fields are set on every instance
            // that finishes the constructor; they compute only on first use.
            this._hashCode = new(this.ComputeHashCode);
            this._payload = new(this.GetPayload);

            if (data.Length < HeaderSize)
                throw new ArgumentException(null, nameof(data));

            // The size header is either 0 (terminator) or exactly the array length; a terminator
            // may carry extra bytes, but any other item must not.
            var s = ToUInt16(data);
            if (s != 0 && s != data.Length)
                throw new ArgumentException(null, nameof(data));

            this.Data = data;
        }

        /// <summary>
        /// Get the payload; in other words, the data, without size header.
        /// </summary>
        /// <returns></returns>
        protected virtual byte[] GetPayload() {
            // For the 2-byte terminator this gives an empty payload; it never returns null.
            var payload = new byte[this.Data.Length - HeaderSize];
            Array.Copy(this.Data, HeaderSize, payload, 0, payload.Length);
            return payload;
        }

        /// <summary>
        /// Whether this item is "known" i.e. will be shown in the shell.
        /// </summary>
        public virtual bool IsKnown => KeyShellItemId.IsValid(this.Data) || this.IsValidFileSystem;

        /// <summary>
        /// Equality comparison.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj) => this.Equals(obj as ShellItemId);

        /// <summary>
        /// Hash code impl.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode() => this._hashCode.Value;

        /// <summary>
        /// Compute the hash code for this item (cache it instead).
        /// </summary>
        /// <returns></returns>
        protected virtual int ComputeHashCode() {
            unchecked {
                // Hashes every byte of Data, so padding bytes count; Equals compares only Size
                // bytes, which is the same range for any non-terminator.
                var hash = (int)17;
                foreach (var b in this.Data)
                    hash = hash * 31 + b;
                return hash;
            }
        }

        /// <summary>
        /// Typed equality comparison.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public virtual bool Equals(ShellItemId other) {
            if (other is null)
                return false;

            // Two terminators both have Size 0 and so compare equal whatever trailing bytes they
            // carry.
            var size = this.Size;
            if (size != other.Size)
                return false;

            var otherData = other.Data;
            var thisData = this.Data;

            for (var i = 0; i < size; i++)
                if (thisData[i] != otherData[i])
                    return false;

            return true;
        }

        internal bool EqualsOrSameBeginning(ShellItemId other) {
            if (other is null)
                return false;

            // Equal sizes need every byte to match, header included; unequal sizes skip the header
            // (from index 2) and compare only the shorter item's bytes.
            if (this.Size == other.Size) {
                for (var i = 0; i < this.Size; i++)
                    if (this.Data[i] != other.Data[i])
                        return false;
                return true;
            } else if (this.Size <= other.Size) {
                // Byte-for-byte prefix match of the payload: an item of 8 bytes matches a 12-byte
                // item whose bytes 2..7 are the same.
                for (var i = 2; i < this.Size; i++)
                    if (this.Data[i] != other.Data[i])
                        return false;
                return true;
            } else {
                for (var i = 2; i < other.Size; i++)
                    if (this.Data[i] != other.Data[i])
                        return false;
                return true;
            }
        }

        /// <summary>
        /// Equality comparison.
        /// </summary>
        /// <param name="item1"></param>
        /// <param name="item2"></param>
        /// <returns></returns>
        public static bool operator ==(ShellItemId item1, ShellItemId item2) {
            // Two nulls are equal; a null against a non-null is not.
            if (item1 is null)
                return item2 is null;
            return item1.Equals(item2);
        }

        /// <summary>
        /// Inequality comparison.
        /// </summary>
        /// <param name="item1"></param>
        /// <param name="item2"></param>
        /// <returns></returns>
        public static bool operator !=(ShellItemId item1, ShellItemId item2) {
            if (item1 is null)
                return item2 is not null;
            return !item1.Equals(item2);
        }

        /// <summary>
        /// Debug info
        /// </summary>
        public string DebugString {
            get {
                if (this.IsTerminator)
                    return "∅∅";

                var res = $"({this.Size.ToHex()}){this.Payload.ToHexa(this.Payload.Length)}";
                // Passes false to From; anything not recognised as a key item falls back to a
                // file-system name, if present.
                var keyId = KeyShellItemId.From(this.Data, false);
                if (keyId != null) {
                    res += $" [{keyId.Type}: {keyId.Value}]";
                } else {
                    if (this.TryGetFileSystemName(out var name))
                        res += $" {{{name}}}";
                }

                return res;
            }
        }

        /// <summary>
        /// Get a See <see cref="ShellItemIdList.CopyToPointer"/>.
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static IntPtr CopyToPointer(IEnumerable<ShellItemId> ids, out int size) {
            return new ShellItemIdList(ids).CopyToPointer(out size);
        }

        bool IsValidFileSystem {
            get {
                // Needs more than header + magic + name-length bytes (8), so an item of 8 bytes or
                // fewer is never treated as file-system.
                if (this.Data.Length <= _fileSystemMagicSize + HeaderSize + _fileSystemNameBytesSize) return false;
                var fileSystemMagicV = BitConverter.ToInt32(this.Data, HeaderSize);
                return fileSystemMagicV == _fileSystemMagicV1 || fileSystemMagicV == _fileSystemMagicV2;
            }
        }

        /// <summary>
        /// Try to get the file system name in this ID.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public bool TryGetFileSystemName(out string name) => this.TryGetFileSystemName(out name, out var _);

        /// <summary>
        /// Try to get the file system name and attributes in this ID.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="attributes"></param>
        /// <returns></returns>
        public bool TryGetFileSystemName(out string name, out SFGAO attributes) {
            attributes = SFGAO.SFGAO_NONE;
            name = null!;
            // Same 8-byte minimum as IsValidFileSystem; the out values are reset first so that
            // every false return leaves them as NONE and null.
            if (this.Data.Length <= _fileSystemMagicSize + HeaderSize + _fileSystemNameBytesSize)
                return false;

            var fileSystemMagicV = BitConverter.ToInt32(this.Data, HeaderSize);
            int nameLengthOffset;
            SFGAO attr;
            if (fileSystemMagicV == _fileSystemMagicV1) {
                // V1 items carry no attribute field, so a fixed file attribute set is assumed.
                attr = SFGAO.SFGAO_CANLINK | SFGAO.SFGAO_STORAGE | SFGAO.SFGAO_HASPROPSHEET
                    | SFGAO.SFGAO_FILESYSTEM | SFGAO.SFGAO_STREAM;
                nameLengthOffset = HeaderSize + _fileSystemMagicSize;
            } else if (fileSystemMagicV == _fileSystemMagicV2) {
                nameLengthOffset = HeaderSize + _fileSystemMagicSize + _fileSystemAttributesSize;
                // V2 needs 12 bytes to reach past the name length: header 2 + magic 4 + attributes
                // 4 + length 2.
                if (this.Data.Length < nameLengthOffset + _fileSystemNameBytesSize)
                    return false;
                attr = (SFGAO)BitConverter.ToInt32(this.Data, HeaderSize + _fileSystemMagicSize);
            } else {
                return false;
            }

            var nameLength = BitConverter.ToUInt16(this.Data, nameLengthOffset);
            var nameOffset = nameLengthOffset + _fileSystemNameBytesSize;
            // The stored length must fit in the bytes left after the length field; otherwise
            // nothing is returned rather than reading past the array.
            if (nameLength > this.Data.Length - nameOffset)
                return false;

            attributes = attr;
            name = Encoding.UTF8.GetString(this.Data, nameOffset, nameLength);

            // The name is cut at the first NUL, so trailing NULs in the stored name are dropped.
            var nul = name.IndexOf('\0');
            if (nul >= 0)
                name = name[0..nul];

            return true;
        }

        /// <summary>
        /// Get a size checked to be under 65k.
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        protected static ushort CheckedSize(int size) {
            // The size header is only 16 bits, so anything above 65535 cannot be encoded.
            if (size > ushort.MaxValue) {
                throw new ZenteVanCoreException($"SHB0004: ShellItemId size ({size}) over limit ({ushort.MaxValue}).");
            }
            return (ushort)size;
        }

        /// <summary>
        /// Create a new ID with a file/directory in the file system.
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static ShellItemId FromFileSystem(FileSystemInfo info) {
            if (info is null)
                throw new ArgumentNullException(nameof(info));

            return FromFileSystem(info.Name, info.Attributes);
        }

        /// <summary>
        /// Create a new ID with a file/directory in the file system.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="attributes"></param>
        /// <returns></returns>
        public static ShellItemId FromFileSystem(string name, FileAttributes attributes) {
            if (name is null)
                throw new ArgumentNullException(nameof(name));

            // Be careful about alignment!
            // It seems that the size must be padded to 4 bytes.
            // If not, the item gets ignored on Windows 7 at least.
            var mainBytes = Encoding.UTF8.GetBytes(name);
            // Layout: size 2 + magic 4 + attributes 4 + name length 2 + UTF-8 name; for example, a
            // 5-byte name gives 17, which is padded to 20.
            var size = mainBytes.Length + HeaderSize + _fileSystemMagicSize + _fileSystemAttributesSize + _fileSystemNameBytesSize;

            // rem is kept because the padding loop below reuses it.
            var rem = size % 4;
            if (rem > 0)
                size += (4 - rem);
            size = CheckedSize(size);

            var bytes = new byte[size];
            // BitConverter uses the machine's byte order, while ToUInt16 always reads
            // little-endian; the two agree only on little-endian hosts.
            var s = BitConverter.GetBytes((ushort)size);
            bytes[0] = s[0];
            bytes[1] = s[1];

            // New items are always written in the V2 layout, with explicit attributes.
            var magic = BitConverter.GetBytes(_fileSystemMagicV2);
            bytes[2] = magic[0];
            bytes[3] = magic[1];
            bytes[4] = magic[2];
            bytes[5] = magic[3];

            SFGAO attr;
            if (attributes.HasFlag(FileAttributes.Directory)) {
                attr = SFGAO.SFGAO_CANLINK | SFGAO.SFGAO_HASPROPSHEET
                    | SFGAO.SFGAO_FOLDER | SFGAO.SFGAO_HASSUBFOLDER
                    | SFGAO.SFGAO_BROWSABLE
                    | SFGAO.SFGAO_STORAGEANCESTOR | SFGAO.SFGAO_FILESYSANCESTOR;
            } else {
                attr = SFGAO.SFGAO_CANLINK | SFGAO.SFGAO_STORAGE | SFGAO.SFGAO_HASPROPSHEET
                    | SFGAO.SFGAO_STREAM;
            }
            // Added after the branch so that both folders and files carry FILESYSTEM.
            attr |= SFGAO.SFGAO_FILESYSTEM;

            if (attributes.HasFlag(FileAttributes.Hidden)) {
                attr |= SFGAO.SFGAO_HIDDEN;
            }
            var attrBytes = BitConverter.GetBytes((int)attr);
            bytes[6] = attrBytes[0];
            bytes[7] = attrBytes[1];
            bytes[8] = attrBytes[2];
            bytes[9] = attrBytes[3];

            // The name length stores the unpadded UTF-8 byte count, so readers stop before the
            // padding.
            var mainLenBytes = BitConverter.GetBytes((ushort)mainBytes.Length);
            bytes[10] = mainLenBytes[0];
            bytes[11] = mainLenBytes[1];

            Array.Copy(mainBytes, 0, bytes, 12, mainBytes.Length);

            // Padding runs from offset 12 + name length to the padded size; without it those bytes
            // would stay 0.
            if (rem > 0) {
                // Filling - use some mojibake ("烉") just in case this gets read elsewhere.
                for (var i = 0; i < 4 - rem; i++)
                    bytes[12 + mainBytes.Length + i] = 0xCC;
            }

            return new ShellItemId(bytes);
        }

        /// <summary>
        /// Create a new ID from a payload.
        /// </summary>
        /// <param name="payload"></param>
        /// <returns></returns>
        public static ShellItemId FromPayload(byte[]? payload)
            => FromPayload(payload, 0, payload != null ? payload.Length : 0);

        /// <summary>
        /// Create a new ID from a payload.
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static ShellItemId FromPayload(byte[]? payload, int offset) {
            if (payload != null && offset > payload.Length)
                throw new ArgumentException(null, nameof(offset));
            return FromPayload(payload, offset, payload != null ? payload.Length - offset : 0);
        }
    
        /// <summary>
        /// Create a new ID from a payload.
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static ShellItemId FromPayload(byte[]? payload, int offset, int count) {
            // Null, empty or zero-count input yields the shared Terminator instance, not a new
            // item.
            if (payload is null || payload.Length == 0 || (count is 0))
                return Terminator;

            // Size is count + 2, rounded up to a multiple of 4; for example, a count of 5 gives 7
            // and then 8, with one pad byte.
            var size = count + 2;
            var rem = size % 4;
            if (rem > 0)
                size += (4 - rem);

            size = CheckedSize(size);
            var bytes = new byte[size];

            var s = BitConverter.GetBytes((ushort)size);
            bytes[0] = s[0];
            bytes[1] = s[1];
            // Throws if offset + count goes past the payload array.
            Array.Copy(payload, offset, bytes, 2, count);

            if (rem > 0) {
                // padding - mojibake (烉) just in case this gets read elsewhere
                for (var i = 0; i < 4 - rem; i++)
                    bytes[2 + count + i] = 0xCC;
            }

            return new ShellItemId(bytes);
        }

        /// <summary>
        /// Create a new ID from data - the ID may not be parsed correctly!
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static ShellItemId FromData(byte[] data) {
            if (data is null)
                return Terminator;

            // A 2-byte zero array is mapped to the shared Terminator; any other data is validated
            // by the constructor.
            if (data.Length == HeaderSize && data[0] == 0 && data[1] == 0)
                return Terminator;

            return new ShellItemId(data);
        }
    }
}
