using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.WindowsPropertySystem {
    /// <summary>
    /// A managed PROPVARIANT. The fields follow the native layout (a 2-byte VARTYPE, three reserved
    /// words, then the value union), so an instance can be passed [In, Out] to the property system
    /// and filled in place. The union is read through two pointer-sized fields: on 64-bit the
    /// 8-byte scalars sit in the first one and a counted array's pointer in the second; on 32-bit
    /// an 8-byte scalar spans both. The memory it owns is released by Dispose.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public sealed class PropVariant : IDisposable {
        private const ushort VT_VECTOR = 0x1000;

        [DllImport("ole32.dll")]
        private static extern int PropVariantClear([In, Out] PropVariant pvar);

        private ushort _vt;
        private ushort _reserved1;
        private ushort _reserved2;
        private ushort _reserved3;
        private IntPtr _value1;
        private IntPtr _value2;

        /// <summary>
        /// Creates an empty (VT_EMPTY) variant, for example for the property system to fill.
        /// </summary>
        public PropVariant() { }

        /// <summary>
        /// Creates a variant holding the given value. Null gives VT_EMPTY; strings become
        /// VT_LPWSTR, string collections VT_VECTOR | VT_LPWSTR, byte arrays VT_VECTOR | VT_UI1,
        /// dates VT_FILETIME, GUIDs VT_CLSID, enums their underlying integer and COM objects
        /// VT_UNKNOWN.
        /// </summary>
        public PropVariant(object value) {
            if (value is IPropVariantConvertible convertible) {
                value = convertible.GetValue();
            }
            if (value is Enum) {
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);
            }
            switch (value) {
                case null:
                    break;
                case string s:
                    Set(PropertyType.VT_LPWSTR, Marshal.StringToCoTaskMemUni(s));
                    break;
                case bool b:
                    Set(PropertyType.VT_BOOL, b ? 0xFFFF : 0);
                    break;
                case sbyte i1:
                    Set(PropertyType.VT_I1, i1);
                    break;
                case byte ui1:
                    Set(PropertyType.VT_UI1, ui1);
                    break;
                case short i2:
                    Set(PropertyType.VT_I2, i2);
                    break;
                case ushort ui2:
                    Set(PropertyType.VT_UI2, ui2);
                    break;
                case int i4:
                    Set(PropertyType.VT_I4, i4);
                    break;
                case uint ui4:
                    Set(PropertyType.VT_UI4, ui4);
                    break;
                case long i8:
                    Set(PropertyType.VT_I8, i8);
                    break;
                case ulong ui8:
                    Set(PropertyType.VT_UI8, unchecked((long)ui8));
                    break;
                case float r4:
                    Set(PropertyType.VT_R4, BitConverter.SingleToInt32Bits(r4));
                    break;
                case double r8:
                    Set(PropertyType.VT_R8, BitConverter.DoubleToInt64Bits(r8));
                    break;
                case DateTime date:
                    Set(PropertyType.VT_FILETIME, Conversions.ToPositiveFileTime(date));
                    break;
                case Guid guid:
                    var pguid = Marshal.AllocCoTaskMem(16);
                    Marshal.Copy(guid.ToByteArray(), 0, pguid, 16);
                    Set(PropertyType.VT_CLSID, pguid);
                    break;
                case byte[] bytes:
                    var pbytes = Marshal.AllocCoTaskMem(Math.Max(1, bytes.Length));
                    Marshal.Copy(bytes, 0, pbytes, bytes.Length);
                    SetVector(PropertyType.VT_UI1, bytes.Length, pbytes);
                    break;
                case IEnumerable<string> strings:
                    var list = new List<string>(strings);
                    var pstrings = Marshal.AllocCoTaskMem(Math.Max(1, list.Count) * IntPtr.Size);
                    for (var i = 0; i < list.Count; i++) {
                        Marshal.WriteIntPtr(pstrings, i * IntPtr.Size, Marshal.StringToCoTaskMemUni(list[i]));
                    }
                    SetVector(PropertyType.VT_LPWSTR, list.Count, pstrings);
                    break;
                default:
                    if (Marshal.IsComObject(value)) {
                        Set(PropertyType.VT_UNKNOWN, Marshal.GetIUnknownForObject(value));
                        break;
                    }
                    throw new ArgumentException("Values of type " + value.GetType().FullName + " cannot be stored in a PropVariant.", nameof(value));
            }
        }

        /// <summary>
        /// Gets a new empty (VT_EMPTY) variant.
        /// </summary>
        public static PropVariant Empty => new PropVariant();

        /// <summary>
        /// Gets the variant type.
        /// </summary>
        public PropertyType VarType => (PropertyType)_vt;

        /// <summary>
        /// Gets the value as a CLR object: null for VT_EMPTY and VT_NULL, the matching CLR type for
        /// the scalar types, a local DateTime for VT_FILETIME and VT_DATE, and an array for the
        /// vector types. Types this class does not read give null.
        /// </summary>
        public object Value {
            get {
                if ((_vt & VT_VECTOR) != 0) {
                    return GetVector((ushort)(_vt & ~VT_VECTOR));
                }
                switch ((ushort)_vt) {
                    case 16: // VT_I1
                        return unchecked((sbyte)Int64Value);
                    case 17: // VT_UI1
                        return unchecked((byte)Int64Value);
                    case 2: // VT_I2
                        return unchecked((short)Int64Value);
                    case 18: // VT_UI2
                        return unchecked((ushort)Int64Value);
                    case 3: // VT_I4
                    case 22: // VT_INT
                    case 10: // VT_ERROR
                        return unchecked((int)Int64Value);
                    case 19: // VT_UI4
                    case 23: // VT_UINT
                        return unchecked((uint)Int64Value);
                    case 20: // VT_I8
                        return Int64Value;
                    case 21: // VT_UI8
                        return unchecked((ulong)Int64Value);
                    case 4: // VT_R4
                        return BitConverter.Int32BitsToSingle(unchecked((int)Int64Value));
                    case 5: // VT_R8
                        return BitConverter.Int64BitsToDouble(Int64Value);
                    case 6: // VT_CY
                        return decimal.FromOACurrency(Int64Value);
                    case 7: // VT_DATE
                        return DateTime.FromOADate(BitConverter.Int64BitsToDouble(Int64Value));
                    case 11: // VT_BOOL
                        return unchecked((short)Int64Value) != 0;
                    case 64: // VT_FILETIME
                        return DateTime.FromFileTime(Int64Value);
                    case 8: // VT_BSTR
                        return Marshal.PtrToStringBSTR(_value1);
                    case 31: // VT_LPWSTR
                        return Marshal.PtrToStringUni(_value1);
                    case 30: // VT_LPSTR
                        return Marshal.PtrToStringAnsi(_value1);
                    case 72: // VT_CLSID
                        return ReadGuid(_value1);
                    case 65: // VT_BLOB
                        return ReadBytes(Count, _value2);
                    case 13: // VT_UNKNOWN
                    case 9: // VT_DISPATCH
                        return _value1 == IntPtr.Zero ? null : Marshal.GetObjectForIUnknown(_value1);
                    case 14: // VT_DECIMAL: the 16 bytes overlay the whole variant.
                        var hi = (int)((uint)_reserved2 | ((uint)_reserved3 << 16));
                        var lo = Int64Value;
                        return new decimal(unchecked((int)lo), unchecked((int)(lo >> 32)), hi,
                            (_reserved1 & 0x8000) != 0, (byte)(_reserved1 & 0xFF));
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// The 8-byte scalar at offset 8, whichever the pointer size.
        /// </summary>
        private long Int64Value => IntPtr.Size == 8 ? (long)_value1
            : (long)(uint)(int)_value1 | ((long)(int)_value2 << 32);

        /// <summary>
        /// The element count of a counted array (VT_VECTOR, VT_BLOB), a ULONG at offset 8.
        /// </summary>
        private int Count => unchecked((int)((long)_value1 & 0xFFFFFFFF));

        private object GetVector(ushort elementType) {
            var count = Count;
            var p = _value2;
            switch (elementType) {
                case 17: // VT_UI1
                    return ReadBytes(count, p);
                case 31: // VT_LPWSTR
                case 8: // VT_BSTR
                    var strings = new string[count];
                    for (var i = 0; i < count; i++) {
                        var ps = Marshal.ReadIntPtr(p, i * IntPtr.Size);
                        strings[i] = elementType == 8 ? Marshal.PtrToStringBSTR(ps) : Marshal.PtrToStringUni(ps);
                    }
                    return strings;
                case 2: // VT_I2
                    return ReadArray(count, p, 2, (b, o) => BitConverter.ToInt16(b, o));
                case 18: // VT_UI2
                    return ReadArray(count, p, 2, (b, o) => BitConverter.ToUInt16(b, o));
                case 3: // VT_I4
                    return ReadArray(count, p, 4, (b, o) => BitConverter.ToInt32(b, o));
                case 19: // VT_UI4
                    return ReadArray(count, p, 4, (b, o) => BitConverter.ToUInt32(b, o));
                case 20: // VT_I8
                    return ReadArray(count, p, 8, (b, o) => BitConverter.ToInt64(b, o));
                case 21: // VT_UI8
                    return ReadArray(count, p, 8, (b, o) => BitConverter.ToUInt64(b, o));
                case 5: // VT_R8
                    return ReadArray(count, p, 8, (b, o) => BitConverter.ToDouble(b, o));
                case 11: // VT_BOOL
                    return ReadArray(count, p, 2, (b, o) => BitConverter.ToInt16(b, o) != 0);
                case 64: // VT_FILETIME
                    return ReadArray(count, p, 8, (b, o) => DateTime.FromFileTime(BitConverter.ToInt64(b, o)));
                case 72: // VT_CLSID
                    return ReadArray(count, p, 16, (b, o) => new Guid(new ReadOnlySpan<byte>(b, o, 16)));
                default:
                    return null;
            }
        }

        private static T[] ReadArray<T>(int count, IntPtr p, int size, Func<byte[], int, T> read) {
            var bytes = ReadBytes(count * size, p);
            var result = new T[count];
            for (var i = 0; i < count; i++) {
                result[i] = read(bytes, i * size);
            }
            return result;
        }

        private static byte[] ReadBytes(int count, IntPtr p) {
            var bytes = new byte[count];
            if (count > 0 && p != IntPtr.Zero) {
                Marshal.Copy(p, bytes, 0, count);
            }
            return bytes;
        }

        private static Guid? ReadGuid(IntPtr p) {
            if (p == IntPtr.Zero) {
                return null;
            }
            return new Guid(ReadBytes(16, p));
        }

        private void Set(PropertyType type, long value) {
            _vt = (ushort)type;
            if (IntPtr.Size == 8) {
                _value1 = new IntPtr(value);
            } else {
                _value1 = new IntPtr(unchecked((int)value));
                _value2 = new IntPtr(unchecked((int)(value >> 32)));
            }
        }

        private void Set(PropertyType type, IntPtr value) {
            _vt = (ushort)type;
            _value1 = value;
        }

        private void SetVector(PropertyType elementType, int count, IntPtr elements) {
            _vt = (ushort)((ushort)elementType | VT_VECTOR);
            _value1 = new IntPtr(count);
            _value2 = elements;
        }

        /// <summary>
        /// Releases the memory the variant owns and leaves it VT_EMPTY. On Windows this is
        /// PropVariantClear; elsewhere only the memory this class allocates (strings, GUIDs and
        /// vectors of bytes or strings) is freed.
        /// </summary>
        public void Dispose() {
            if (OperatingSystem.IsWindows()) {
                PropVariantClear(this);
            } else {
                switch (_vt) {
                    case 31: // VT_LPWSTR
                    case 72: // VT_CLSID
                        Marshal.FreeCoTaskMem(_value1);
                        break;
                    case VT_VECTOR | 17: // VT_UI1
                        Marshal.FreeCoTaskMem(_value2);
                        break;
                    case VT_VECTOR | 31: // VT_LPWSTR
                        for (var i = 0; i < Count; i++) {
                            Marshal.FreeCoTaskMem(Marshal.ReadIntPtr(_value2, i * IntPtr.Size));
                        }
                        Marshal.FreeCoTaskMem(_value2);
                        break;
                    case 13: // VT_UNKNOWN
                        if (_value1 != IntPtr.Zero) {
                            Marshal.Release(_value1);
                        }
                        break;
                }
                _vt = 0;
                _value1 = IntPtr.Zero;
                _value2 = IntPtr.Zero;
            }
        }
    }
}
