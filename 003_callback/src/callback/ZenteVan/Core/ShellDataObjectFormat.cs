/*
 * Reads and writes the payloads of Windows data-object formats. Each instance holds one format's
 * id, name and raw bytes, or defers to an OnDemandDataFormat. It turns those bytes into a .NET
 * value once, on first use of ConvertedData, through the name-driven TryParseDataUsingKnownFormats
 * dispatcher and its per-format parsers. The static builders work the other way: they lay out
 * CF_HDROP, Shell IDList Array and FileGroupDescriptorW blocks in Marshal.AllocHGlobal memory, and
 * the Set* helpers hand such blocks to a COM IDataObject through SetData with fRelease set. Each
 * helper that allocates a block frees it only when an exception interrupts that hand-off.
 */
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsShell;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// Represents a single data object format with its name, data, and access methods.
    /// </summary>
    public sealed class ShellDataObjectFormat
    {
        #region Standard clipboard formats

        /// <summary>
        /// The integer constants are predefined clipboard format ids and are used as they are. The
        /// string constants are format names, which must go through RegisterClipboardFormat to get
        /// the id that FORMATETC.cfFormat needs.
        /// </summary>
        public const int CF_HDROP = 15;

        public const int CF_BITMAP = 2;

        public const int CF_TEXT = 1;

        public const int CF_UNICODETEXT = 13;

        /// <summary>
        /// Unlike the integer constants above, this is a registered format name. The parser matches
        /// it by name and decodes it as single-byte text without its terminator.
        /// </summary>
        public const string CF_RTF = "Rich Text Format";

        // Windows Shell Data Object Formats

        public const string CFSTR_SHELLIDLIST = "Shell IDList Array";

        public const string CFSTR_FILENAMEW = "FileNameW";

        public const string CFSTR_FILEDESCRIPTORW = "FileGroupDescriptorW";

        public const string CFSTR_SHELLIDLISTOFFSET = "Shell Object Offsets";

        public const string CFSTR_PREFERREDDROPEFFECT = "Preferred DropEffect";

        public const string CFSTR_PERFORMEDDROPEFFECT = "Performed DropEffect";

        public const string CFSTR_LOGICALPERFORMEDDROPEFFECT = "Logical Performed DropEffect";

        public const string CFSTR_INDRAGLOOP = "InShellDragLoop";

        public const string CFSTR_INETURL = "UniformResourceLocatorW";

        public const string CFSTR_TARGETCLSID = "TargetCLSID";

        public const string CFSTR_DROPDESCRIPTION = "DropDescription";

        public const string CFSTR_SHELLDROPHANDLER = "DropHandlerCLSID";

        public const string CFSTR_INVOKECOMMAND_DROPPARAM = "InvokeCommand DropParam";

        public const string CFSTR_PASTESUCCEEDED = "Paste Succeeded";

        public const string CFSTR_FILECONTENTS = "FileContents";

        #endregion

        #region Private fields

        /// <summary>
        /// Caches the result of GetValue. It is built in both constructors, so parsing happens at
        /// most once per instance, on the first ConvertedData read that is not answered by one of
        /// the two lists below.
        /// </summary>
        private readonly Lazy<object> _convertedData;

        /// <summary>
        /// When assigned, ConvertedData returns this list in place of parsing the raw bytes. The
        /// byte-array list below is checked before it.
        /// </summary>
        internal List<string> _convertedFiles;

        internal List<byte[]> _convertedDatas;

        #endregion

        #region User32 (clipboard API) functions

        [DllImport("user32", EntryPoint = "GetClipboardFormatName", CharSet = CharSet.Unicode)]
        private static extern int GetClipboardFormatName(int format, StringBuilder lpszFormatName, int cchMaxCount);

        #endregion

        #region OLE functions

        [DllImport("ole32", EntryPoint = "ReleaseStgMedium")]
        private static extern void ReleaseStgMedium(ref STGMEDIUM medium);

        #endregion

        // kernel API
        [DllImport("kernel32", EntryPoint = "GlobalLock")]
        private static extern IntPtr GlobalLock(IntPtr handle);

        [DllImport("kernel32", EntryPoint = "GlobalUnlock")]
        private static extern bool GlobalUnlock(IntPtr handle);

        [DllImport("kernel32", EntryPoint = "GlobalSize")]
        private static extern IntPtr GlobalSize(IntPtr handle);

        #region Private fields

        /// <summary>
        /// Backing values for Format, Name and Data. They are read only when no OnDemandDataFormat
        /// is attached, because the getters prefer the on-demand object.
        /// </summary>
        private int _format;

        private string _name;

        private byte[] _data;

        #endregion

        #region Public API
        /// <summary>
        /// Represents a DROPFILES structure.
        /// Its binary representation is the <see cref="CF_HDROP"/> clipboard format.
        /// </summary>
        private struct DROPFILES
        {
            /// <summary>
            /// Offset of the file list. This member is the offset (in bytes) from the beginning of the structure to the start of the first file in the list.를 이 구조체의 시작 부분에서부터 파일 목록의 첫 번째 파일이 시작되는 위치까지의 오프셋(바이트 단위)으로 이 멤버 등을 지정합니다.
            /// </summary>
            public int pFiles;

            /// <summary>
            /// The drop point. The coordinates depend on fNC. 드롭 지점입니다. 좌표는 fNC에 따라 달라집니다.
            /// </summary>
            public POINT pt;

            /// <summary>
            /// Nonzero if the coordinates are the nonclient area or 0 if they are in the client area. 좌표가 비클라이언트 영역에 있을 경우 0이 아닌 값이고 클라이언트 영역에 있을 경우 0입니다.
            /// </summary>
            public bool fNC;

            /// <summary>
            /// TRUE if the pFile members contains Unicode characters or FALSE if they contain singlebyte characters.이 pFile 멤버에 유니코드 문자가 포함이 될 경우  TRUE 그렇지 않을 경우 FALSE.
            /// </summary>
            public bool fWide;
        }
        #endregion
        #region Public members

        internal ShellDataObjectFormat()
        {
            // The lazy parser is created here, but it reads Name and Data only when ConvertedData
            // first needs it.
            _convertedData = new Lazy<object>(GetValue);
        }

        internal ShellDataObjectFormat(OnDemandDataFormat odf)
        {
            _convertedData = new Lazy<object>(GetValue);
            // An on-demand instance takes its Format and Name from this object, and both Data and
            // ConvertedData refuse to answer for it.
            OnDemandDataFormat = odf;
        }

        public OnDemandDataFormat OnDemandDataFormat { get; }

        /// <summary>
        /// Gets the integer identifier of the data format.
        /// </summary>
        public int Format
        {
            // The on-demand format wins. The stored id is used only when OnDemandDataFormat is
            // null.
            get => OnDemandDataFormat?.Format ?? _format;

            internal set => _format = value;
        }

        /// <summary>
        /// Gets the name of the format.
        /// </summary>
        public string Name
        {
            get => OnDemandDataFormat?.Name ?? _name;

            internal set => _name = value;
        }

        /// <summary>
        /// Gets the data (in its raw form) mapped to this format.
        /// </summary>
        public byte[] Data
        {
            get
            {
                if (OnDemandDataFormat != null)
                {
                    // On-demand formats have no stored byte array, so the raw-data getter rejects
                    // them instead of returning a stale or null buffer.
                    throw new ZenteVanCoreException("SHB0048: You cannot get an OnDemandDataFormat's data using this method.");
                }

                return _data;
            }

            internal set => _data = value;
        }

        /// <summary>
        /// Gets the data converted according to the built-in known formats.
        /// </summary>
        public object ConvertedData
        {
            get
            {
                if (OnDemandDataFormat != null)
                {
                    throw new ZenteVanCoreException("SHB0049: You cannot get an OnDemandDataFormat's converted data using this method.");
                }

                // Order of precedence: a preset byte-array list, then a preset file list, then the
                // lazily parsed value. A preset list therefore hides whatever the raw bytes would
                // parse to.
                if (_convertedDatas != null)
                {
                    return _convertedDatas;
                }

                if (_convertedFiles != null)
                {
                    return _convertedFiles;
                }

                return _convertedData.Value;
            }
        }
        #endregion

        #region

        /// <summary>
        /// Reached only through ConvertedData, which has already rejected on-demand formats, so
        /// reading Data here cannot throw. A failed parse leaves value as null, and that null is
        /// what gets cached.
        /// </summary>
        private object GetValue()
        {
            TryParseDataUsingKnownFormats(Name, Data, out object value);
            return value;
        }

        /// <summary>
        /// Runs the object-valued parser, then converts its result toward T through
        /// Conversions.ChangeType, with defaultValue passed along. An unparsable payload returns
        /// defaultValue without attempting any conversion.
        /// </summary>
        public static T ParseDataUsingKnownFormats<T>(string name, object data, T defaultValue = default)
        {
            if (!TryParseDataUsingKnownFormats(name, data, out object value))
            {
                return defaultValue;
            }
            return Conversions.ChangeType(value, defaultValue);
        }

        /// <summary>
        /// Two-stage attempt: the payload must parse, and the parsed object must then convert to T.
        /// Either failure returns false, and the first one also sets value to default.
        /// </summary>
        public static bool TryParseDataUsingKnownFormats<T>(string name, object data, out T value)
        {
            if (!TryParseDataUsingKnownFormats(name, data, out object v))
            {
                value = default;
                return false;
            }
            return Conversions.TryChangeType(v, out value);
        }

        public static bool TryParseDataUsingKnownFormats(string name, object data, out object value)
        {
            if (data is byte[] bd)
            {
                return TryParseDataUsingKnownFormats(name, bd, out value);
            }

            // The stream is copied from its current position to its end and is not rewound, so the
            // caller's stream is left at its end after the call. A stream that cannot be read
            // falls through to the false result below.
            if (data is Stream stream && stream.CanRead)
            {
                using (var ms = new ChunkedMemoryStream())
                {
                    stream.CopyTo(ms);
                    return TryParseDataUsingKnownFormats(name, ms.ToArray(), out value);
                }
            }

            value = default;
            return false;
        }

        /// <summary>
        /// Dispatches on the format name in a fixed order of if-blocks. A block whose length test
        /// fails falls through to later blocks, which can still match. For example, a 4-byte
        /// payload named FileName that fails no test is decoded as text, but a 3-byte GUID-format
        /// payload ends in the generic Int32 rule only if it has exactly 4 bytes, so it returns
        /// false.
        /// </summary>
        public static bool TryParseDataUsingKnownFormats(string name, byte[] data, out object value)
        {
            if (data == null)
            {
                value = default;
                return false;
            }

            // A purely numeric name is treated as a clipboard id. For example, "13" becomes
            // "CF_UNICODETEXT" and "1" becomes "CF_TEXT". Other numbers keep their digits and can
            // only match the generic 4-byte rule near the end.
            if (name != null && int.TryParse(name, out int id))
            {
                switch (id)
                {
                    case CF_TEXT: name = "CF_TEXT"; break;
                    case CF_UNICODETEXT: name = "CF_UNICODETEXT"; break;
                }
            }

            // Some predefined formats.
            if (name == "CF_TEXT" || name == "FileName" || name == "UniformResourceLocator" || name == ShellDataObjectFormat.CF_RTF)
            {
                if (data.Length >= 1)
                {
                    // The last byte is assumed to be the terminator and is dropped. For example,
                    // bytes 61 62 00 (length 3) decode to "ab" with the system default code page.
                    value = Encoding.Default.GetString(data, 0, data.Length - 1);
                    return true;
                }
            }

            if (name == "CF_UNICODETEXT" || name == CFSTR_FILENAMEW || name == CFSTR_INETURL || name == CFSTR_INVOKECOMMAND_DROPPARAM)
            {
                if (data.Length >= 2)
                {
                    // The last two bytes are dropped as the UTF-16 terminator. For example, 68 00
                    // 69 00 00 00 (length 6) decodes to "hi". A 1-byte payload skips this block.
                    value = Encoding.Unicode.GetString(data, 0, data.Length - 2);
                    return true;
                }
            }

            if (name == CFSTR_TARGETCLSID || name == CFSTR_SHELLDROPHANDLER)
            {
                // A GUID is taken only from exactly 16 bytes. Any other length falls through the
                // remaining checks, where it matches nothing and ends as false.
                if (data.Length == 16)
                {
                    value = new Guid(data);
                    return true;
                }
            }

            if (name == "HTML Format" && data.Length >= 2)
            {
                // HTML Format is decoded as UTF-8, dropping the last two bytes as its terminator.
                value = Encoding.UTF8.GetString(data, 0, data.Length - 2);
                return true;
            }

            if (name == CFSTR_PREFERREDDROPEFFECT || name == CFSTR_LOGICALPERFORMEDDROPEFFECT || name == CFSTR_PERFORMEDDROPEFFECT || name == CFSTR_PASTESUCCEEDED)
            {
                if (data.Length == 4)
                {
                    // The 4-byte DWORD is cast straight to DragDropEffects, so combined flags such
                    // as 3 come through as a bitwise combination.
                    value = (DragDropEffects)BitConverter.ToInt32(data, 0);
                    return true;
                }
            }

            if (name == "AsyncFlag" && data.Length == 4)
            {
                // BitConverter.ToBoolean reads only the first byte. For example, 01 00 00 00 gives
                // true, but 00 01 00 00 gives false.
                value = BitConverter.ToBoolean(data, 0);
                return true;
            }

            if (name == CFSTR_INDRAGLOOP && data.Length == 4)
            {
                value = BitConverter.ToBoolean(data, 0);
                return true;
            }

            // The structured parsers below are called with throwOnError set. Malformed data for
            // these names therefore raises out of this Try method instead of returning false.
            if (name == ShellDataObjectFormat.CFSTR_SHELLIDLIST)
            {
                value = ParseCFSTR_SHELLIDLISTFormatData(data, true);
                return true;
            }

            if (name == ShellDataObjectFormat.CFSTR_SHELLIDLISTOFFSET)
            {
                value = ParseCFSTR_SHELLIDLISTOFFSETFormatData(data, true);
                return true;
            }

            if (name == ShellDataObjectFormat.CFSTR_FILEDESCRIPTORW)
            {
                value = ParseCFSTR_FILEDESCRIPTORFormatData(data, true);
                return true;
            }

            if (name == CFSTR_DROPDESCRIPTION)
            {
                value = ParseCFSTR_DROPDESCRIPTIONFormatData(data, true);
                return true;
            }

            if (name == CFSTR_FILECONTENTS)
            {
                // File contents are never decoded from bytes. The method reports failure and sets
                // value to false, not null.
                value = false;
                return false;
            }

            if (name == "FileDrop" || name == "CF_HDROP")
            {
                value = ParseCF_HDROPFormatData(data, true);
                return true;
            }

            // Fallback: any other 4-byte payload is read as a little-endian Int32, except for the
            // two named drag-image formats, which are excluded.
            if (data != null && data.Length == 4 && name != "ComputedDragImage" && name != "DragWindow")
            {
                value = BitConverter.ToInt32(data, 0);
                return true;
            }

            value = null;
            return false;
        }
        #endregion


        #region


        /// <summary>
        /// Parses a DROPFILES header followed by a list of null-terminated paths. fWide in the
        /// header selects between UTF-16 and default code page decoding.
        /// </summary>
        public static IReadOnlyList<string> ParseCF_HDROPFormatData(byte[] data, bool throwOnError = true)
        {
            if (data == null)
            {
                if (throwOnError)
                {
                    throw new ArgumentNullException(nameof(data));
                }

                return Array.Empty<string>();
            }

            DROPFILES dropFiles = data.ToStructure<DROPFILES>(0, throwOnError);

            // pFiles must point inside the buffer before the scan begins. An offset equal to
            // data.Length is allowed and yields an empty list.
            if (dropFiles.pFiles < 0 || dropFiles.pFiles > data.Length)
            {
                if (throwOnError)
                {
                    throw new ArgumentException(null, nameof(data));
                }

                return Array.Empty<string>();
            }

            List<string> strings = new List<string>();
            int indexStart = dropFiles.pFiles;
            if (dropFiles.fWide)
            {
                // The scan walks 2-byte code units from pFiles. After a path ends at i, indexStart
                // becomes i + 2, so the list's closing extra terminator sits exactly at indexStart
                // and fails the i > indexStart + 2 test. No empty string is added.
                for (int i = dropFiles.pFiles; i + 1 < data.Length; i += 2)
                {
                    // A zero unit splits off a path only when more than two bytes lie between
                    // indexStart and i. For example, with pFiles = 20 and "ab" followed by two
                    // terminators, i = 24 yields "ab" and i = 26 is skipped.
                    if (data[i] == 0 && data[i + 1] == 0 && i > indexStart + 2)
                    {
                        string s = Encoding.Unicode.GetString(data, indexStart, i - indexStart);
                        strings.Add(s);
                        indexStart = i + 2;
                    }
                }
            }
            else
            {
                for (int i = dropFiles.pFiles; i < data.Length; i++)
                {
                    // Same rule for single-byte text: a zero byte ends a path only when it lies
                    // more than one byte past indexStart, and the closing terminator at indexStart
                    // is ignored.
                    if (data[i] == 0 && i > indexStart + 1)
                    {
                        string s = Encoding.Default.GetString(data, indexStart, i - indexStart);
                        strings.Add(s);
                        indexStart = i + 1;
                    }
                }
            }

            return strings;
        }

        /// <summary>
        /// The data is a flat array of 8-byte records, each holding two Int32 coordinates. For
        /// example, 16 bytes give two points, at offsets 0 and 8.
        /// </summary>
        public static IReadOnlyList<Point> ParseCFSTR_SHELLIDLISTOFFSETFormatData(byte[] data, bool throwOnError = true)
        {
            if (data == null)
            {
                if (throwOnError)
                {
                    throw new ArgumentNullException(nameof(data));
                }

                return Array.Empty<Point>();
            }

            List<Point> points = new List<Point>();
            for (int p = 0; p < data.Length;)
            {
                try
                {
                    // A trailing partial record makes BitConverter throw. For example, with 20
                    // bytes, reading y at offset 20 fails. The catch then rethrows or, without
                    // throwOnError, discards every point already read.
                    int x = BitConverter.ToInt32(data, p);
                    int y = BitConverter.ToInt32(data, p + 4);
                    points.Add(new Point(x, y));
                }
                catch
                {
                    if (throwOnError)
                    {
                        throw;
                    }
                    return Array.Empty<Point>();
                }

                p += 8;
            }

            return points;
        }

        /// <summary>
        /// Convenience overload that drops the parent folder PIDL and returns only the absolute
        /// item lists.
        /// </summary>
        public static IReadOnlyList<ShellItemIdList> ParseCFSTR_SHELLIDLISTFormatData(byte[] data, bool throwOnError = true)
        {
            return ParseCFSTR_SHELLIDLISTFormatData(data, out _, throwOnError);
        }

        /// <summary>
        /// Layout: an Int32 count, then count + 1 Int32 offsets (the folder first, then each item),
        /// then the PIDLs at those offsets. Each returned list is the folder PIDL followed by the
        /// item's relative PIDL.
        /// </summary>
        public static IReadOnlyList<ShellItemIdList> ParseCFSTR_SHELLIDLISTFormatData(byte[] data, out ShellItemIdList folder, bool throwOnError = true)
        {
            folder = null;
            if (data == null)
            {
                if (throwOnError)
                {
                    throw new ArgumentNullException(nameof(data));
                }

                return Array.Empty<ShellItemIdList>();
            }

            try
            {
                int itemsCount = BitConverter.ToInt32(data, 0);
                // The bound leaves room for the count, the folder offset and one offset per item.
                // For example, a 24-byte buffer allows at most (24 - 8) / 4 = 4 items. A negative
                // count is rejected too.
                if (itemsCount < 0 || itemsCount > (data.Length - 8) / 4)
                {
                    throw new ArgumentException(null, nameof(data));
                }

                List<ShellItemIdList> itemLists = new List<ShellItemIdList>(itemsCount);

                int offset = BitConverter.ToInt32(data, 4);
                folder = new ShellItemIdList(data, offset);

                for (int i = 0; i < itemsCount; i++)
                {
                    // Item i's offset is the (i + 1)th entry after the count, because entry 0 at
                    // byte 4 belongs to the folder. For example, item 0 is read at byte 8 and item
                    // 1 at byte 12.
                    offset = BitConverter.ToInt32(data, 4 + (i + 1) * 4);
                    var pidl = new ShellItemIdList(data, offset);
                    // Prepend current folder
                    var fullPidl = new ShellItemIdList((IEnumerable<ShellItemId>)folder);
                    fullPidl.AddRange(pidl);
                    itemLists.Add(fullPidl);
                }

                return itemLists;
            }
            catch
            {
                // Any failure while reading offsets or building PIDLs ends up here. folder may
                // already hold the parent list when the empty result is returned.
                if (throwOnError)
                {
                    throw;
                }

                return Array.Empty<ShellItemIdList>();
            }
        }

        /// <summary>
        /// Layout: an Int32 count followed by count FILEDESCRIPTOR structures packed back to back
        /// at the marshaled size.
        /// </summary>
        public static IReadOnlyList<FILEDESCRIPTOR> ParseCFSTR_FILEDESCRIPTORFormatData(byte[] data, bool throwOnError = true)
        {
            if (data == null)
            {
                if (throwOnError)
                {
                    throw new ArgumentNullException(nameof(data));
                }

                return Array.Empty<FILEDESCRIPTOR>();
            }

            int count = BitConverter.ToInt32(data, 0);
            int descriptorSize = Marshal.SizeOf<FILEDESCRIPTOR>();
            // The long multiplication keeps a huge count from overflowing Int32 and slipping past
            // the check. For example, count 2 with structure size S needs at least 4 + 2S bytes.
            if (count < 0 || 4 + (long)count * descriptorSize > data.Length)
            {
                if (throwOnError)
                {
                    throw new ArgumentException(null, nameof(data));
                }

                return Array.Empty<FILEDESCRIPTOR>();
            }

            int offset = 4;
            List<FILEDESCRIPTOR> descriptors = new List<FILEDESCRIPTOR>();
            for (int i = 0; i < count; i++)
            {
                var fd = data.ToStructure<FILEDESCRIPTOR>(offset, throwOnError);
                descriptors.Add(fd);
                offset += descriptorSize;
            }

            return descriptors;
        }

        /// <summary>
        /// Null or short input yields a default DROPDESCRIPTION, not null and not an exception. The
        /// throwOnError flag therefore matters only to ToStructure on buffers that are long enough.
        /// </summary>
        public static DROPDESCRIPTION? ParseCFSTR_DROPDESCRIPTIONFormatData(byte[] data, bool throwOnError = true)
        {
            int sizeOfStructure = Marshal.SizeOf<DROPDESCRIPTION>();
            if (data == null || data.Length < sizeOfStructure)
            {
                return new DROPDESCRIPTION();
            }

            return data.ToStructure<DROPDESCRIPTION>(0, throwOnError);
        }

        #endregion

        #region Data Object helpers

        /// <summary>
        /// The cast to the private COM IDataObject interface drives a QueryInterface on a COM
        /// object. Anything that does not implement it yields null, and each caller turns that null
        /// into an ArgumentException or an empty result.
        /// </summary>
        public static object GetNativeDataObject(object dataObject)
        {
            if (dataObject == null)
            {
                return null;
            }

            IDataObject native = dataObject as IDataObject;
            return native;
        }

        /// <summary>
        /// Copies the bytes into a new block of unmanaged memory and hands that block to the
        /// handle-based overload. The block is freed here only if an exception escapes. On an
        /// HRESULT error without throwOnError, the code returns without freeing it.
        /// </summary>
        private static ShellN.HRESULT SetHGlobalData(IDataObject dataObject, int format, DVASPECT aspect, byte[] data, bool throwOnError, int index = -1)
        {
            IntPtr hGlobal = Marshal.AllocHGlobal(data.Length);
            try
            {
                Marshal.Copy(data, 0, hGlobal, data.Length);
                return SetHGlobalData(dataObject, format, aspect, hGlobal, throwOnError, index);
            }
            catch (Exception ex)
            {
                Marshal.FreeHGlobal(hGlobal);
                if (throwOnError)
                {
                    throw;
                }
                else
                {
                    // Without throwOnError, the exception's HResult is returned in place of a
                    // SetData result, so callers see a single integer error channel.
                    return (ShellN.HRESULT)ex.HResult;
                }
            }
        }

        public static int SetHGlobalFormat(object dataObject, string format, byte[] data, int index = -1, DVASPECT aspect = DVASPECT.DVASPECT_CONTENT, bool throwOnError = true)
        {
            // The name is registered first. Registering an existing name returns the same id, so
            // repeated calls target the same format.
            return SetHGlobalFormat(dataObject, RegisterClipboardFormat(format), data, index, aspect, throwOnError);
        }

        /// <summary>
        /// Validates its arguments and then returns the raw HRESULT value from SetData. Zero means
        /// success, and a negative value is a failure that was not thrown because throwOnError was
        /// false.
        /// </summary>
        public static int SetHGlobalFormat(object dataObject, int format, byte[] data, int index = -1, DVASPECT aspect = DVASPECT.DVASPECT_CONTENT, bool throwOnError = true)
        {
            if (dataObject == null)
            {
                throw new ArgumentNullException(nameof(dataObject));
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (!(GetNativeDataObject(dataObject) is IDataObject native))
            {
                throw new ArgumentException(null, nameof(dataObject));
            }

            return SetHGlobalData(native, format, aspect, data, throwOnError, index).Value;
        }

        public static int SetHGlobalFormat(object dataObject, string format, string text, Encoding encoding = null, int index = -1, DVASPECT aspect = DVASPECT.DVASPECT_CONTENT, bool throwOnError = true)
        {
            return SetHGlobalFormat(dataObject, RegisterClipboardFormat(format), text, encoding, index, aspect, throwOnError);
        }

        public static int SetHGlobalFormat(object dataObject, int format, string text, Encoding encoding = null, int index = -1, DVASPECT aspect = DVASPECT.DVASPECT_CONTENT, bool throwOnError = true)
        {
            if (dataObject == null)
            {
                throw new ArgumentNullException(nameof(dataObject));
            }

            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            if (!(GetNativeDataObject(dataObject) is IDataObject native))
            {
                throw new ArgumentException(null, nameof(dataObject));
            }

            // 0-ended
            encoding = encoding ?? Encoding.Unicode;
            // The terminator is appended before encoding, so its width follows the encoding. With
            // the UTF-16 default, "hi" becomes 6 bytes. That matches the parser, which drops the
            // last two bytes for CF_UNICODETEXT.
            return SetHGlobalData(native, format, aspect, encoding.GetBytes(text + '\0'), throwOnError, index).Value;
        }

        /// <summary>
        /// Builds an HGLOBAL FORMATETC/STGMEDIUM pair and calls SetData with fRelease true, so on
        /// success the data object owns hglobal and the caller must not free it.
        /// </summary>
        private static ShellN.HRESULT SetHGlobalData(IDataObject dataObject, int format, DVASPECT aspect, IntPtr hglobal, bool throwOnError, int index = -1)
        {
            FORMATETC fmt = new FORMATETC();
            fmt.dwAspect = aspect;
            // Registered format ids lie above short.MaxValue, so the unchecked cast keeps the
            // 16-bit pattern and drops the sign. For example, 0xC000 (49152) is stored as -16384.
            fmt.cfFormat = unchecked((short)format);
            // lindex -1 is the usual value meaning the whole content. The file-contents path
            // passes item indexes 0..n-1 instead.
            fmt.lindex = index;
            fmt.tymed = TYMED.TYMED_HGLOBAL;

            STGMEDIUM stg = new STGMEDIUM();
            stg.tymed = fmt.tymed;
            stg.unionmember = hglobal;

            // The HRESULT passes through ThrowOnError with the caller's flag and is then returned
            // for the IsError and Value checks done by callers.
            return (ShellN.HRESULT)dataObject.SetData(ref fmt, ref stg, true).ThrowOnError(throwOnError);
        }

        public static int SetHGlobalFormat(object dataObject, string format, IntPtr hGlobal, int index = -1, DVASPECT aspect = DVASPECT.DVASPECT_CONTENT, bool throwOnError = true)
        {
            return SetHGlobalFormat(dataObject, RegisterClipboardFormat(format), hGlobal, index, aspect, throwOnError);
        }

        /// <summary>
        /// The caller keeps responsibility for hGlobal if SetData fails. On success, the data
        /// object owns it.
        /// </summary>
        public static int SetHGlobalFormat(object dataObject, int format, IntPtr hGlobal, int index = -1, DVASPECT aspect = DVASPECT.DVASPECT_CONTENT, bool throwOnError = true)
        {
            if (dataObject == null)
            {
                throw new ArgumentNullException(nameof(dataObject));
            }

            if (!(GetNativeDataObject(dataObject) is IDataObject native))
            {
                throw new ArgumentException(null, nameof(dataObject));
            }

            return SetHGlobalData(native, format, aspect, hGlobal, throwOnError, index).Value;
        }

        public static int SetCF_HDROP(object dataObject, IEnumerable<string> strings, POINT? point = null, bool pointInNonClientArea = false, bool throwOnError = true)
        {
            if (dataObject == null)
            {
                throw new ArgumentNullException(nameof(dataObject));
            }

            if (!(GetNativeDataObject(dataObject) is IDataObject native))
            {
                throw new ArgumentException(null, nameof(dataObject));
            }

            // An empty or whitespace-only list makes the builder return IntPtr.Zero, and that zero
            // handle is still passed to SetData below.
            IntPtr handle = BuildCF_HDROP(strings, out int _, point, pointInNonClientArea);
            try
            {
                return SetHGlobalData(native, ShellDataObjectFormat.CF_HDROP, DVASPECT.DVASPECT_CONTENT, handle, throwOnError).Value;
            }
            catch (Exception ex)
            {
                // The block is freed only when an exception is raised. After a successful SetData,
                // the data object owns it.
                Marshal.FreeHGlobal(handle);
                if (throwOnError)
                {
                    throw;
                }
                return ex.HResult;
            }
        }

        /// <summary>
        /// Builds the block, copies exactly the computed size into a managed array, and always
        /// frees the unmanaged block. Null or effectively empty input returns null.
        /// </summary>
        public static byte[] BuildCF_HDROPAsByteArray(IEnumerable<string> strings, POINT? point = null, bool pointInNonClientArea = false)
        {
            IntPtr dropFilesHandle = BuildCF_HDROP(strings, out int size, point, pointInNonClientArea);
            if (dropFilesHandle == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                byte[] data = new byte[size];
                Marshal.Copy(dropFilesHandle, data, 0, size);
                return data;
            }
            finally
            {
                Marshal.FreeHGlobal(dropFilesHandle);
            }
        }

        /// <summary>
        /// Layout: a DROPFILES header whose pFiles equals the header size, then each path as UTF-16
        /// followed by a 2-byte null, then one more 2-byte null that closes the list.
        /// </summary>
        public static IntPtr BuildCF_HDROP(IEnumerable<string> strings, out int size, POINT? point = null, bool pointInNonClientArea = false)
        {
            if (strings == null)
            {
                size = 0;
                return IntPtr.Zero;
            }

            // The total size of the structure. 전체 구조체의 크기
            size = Marshal.SizeOf<DROPFILES>();

            // strings contains all the path names, terminated by a final null character, and the whole structure is terminated with an additional null character.
            // 문자열에는 마지막 null 문자로 종료되는 모든 경로 이름이 포함되며 전체 구조는 추가로 null 문자로 종료된다.
            // If fWide is FALSE, the strings are ANSI; otherwise, the strings are Unicode. pFiles 멤버가 지정하는 문자열은 ANSI 혹은 유니코드 문자열이다
            DROPFILES dropFiles = new DROPFILES();
            dropFiles.fWide = true;
            dropFiles.pFiles = size;
            if (point != null)
            {
                dropFiles.pt = point.Value;
            }

            dropFiles.fNC = pointInNonClientArea;

            List<string> copyStrings = new List<string>();

            // In case the list is empty do not add the additional null character. Othewise we will get access denied error later on (probably future use).
            // if count is 0 it will return with 0 at the end
            foreach (string s in strings)
            {
                if (string.IsNullOrWhiteSpace(s))
                {
                    continue;
                }
                copyStrings.Add(s);
                // Each kept path costs (length + 1) * 2 bytes. For example, "a.txt" and "b" add 12
                // + 4 bytes, and the final terminator brings the total to header + 18.
                size += (s.Length + 1) * 2;
            }
            // When every entry was null or whitespace, nothing is allocated and size keeps only
            // the header size.
            if (copyStrings.Count == 0)
            {
                return IntPtr.Zero;
            }
            // total strings + 1 extra null character.
            size += 2;

            IntPtr hGlobal = Marshal.AllocHGlobal(size);
            IntPtr ptr = hGlobal;

            // fDeleteOld is false because the block is fresh memory with no earlier structure to
            // destroy.
            Marshal.StructureToPtr(dropFiles, ptr, false);
            ptr += Marshal.SizeOf<DROPFILES>();

            foreach (string s in copyStrings)
            {
                byte[] chars = Encoding.Unicode.GetBytes(s);
                Marshal.Copy(chars, 0, ptr, chars.Length);
                // skip copied bytes.
                ptr += chars.Length;
                // Each path's terminator is written immediately after its bytes. Encoding.Unicode
                // yields two bytes per char, matching the (length + 1) * 2 budget.
                Marshal.WriteInt16(ptr, 0);
                // wide chars.
                ptr += 2;
            }

            // The list's closing null goes in the final two bytes reserved by size += 2.
            Marshal.WriteInt16(ptr, 0);

            return hGlobal;
        }

        /// <summary>
        /// Sets the <see cref="CFSTR_SHELLIDLIST"/> clipboard format.
        /// </summary>
        /// <param name="dataObject">A writable <see cref="IDataObject"/>.</param>
        /// <param name="idLists">A list of items with a <see cref="ShellItemIdList"/>. The common root between the items will become the PIDLs folder as described in the format.</param>
        public static int SetCFSTR_SHELLIDLIST(object dataObject, IEnumerable<IWithIdList> idLists, bool throwOnError = true)
        {
            if (dataObject == null)
            {
                throw new ArgumentNullException(nameof(dataObject));
            }

            if (!(GetNativeDataObject(dataObject) is IDataObject native))
            {
                throw new ArgumentException(null, nameof(dataObject));
            }

            // With no usable entries the builder still produces a block holding only the Desktop
            // folder and a zero count, so this path always has a handle to set.
            IntPtr handle = BuildCFSTR_SHELLIDLIST(idLists, out int _);
            try
            {
                return SetHGlobalData(native, RegisterClipboardFormat(CFSTR_SHELLIDLIST), DVASPECT.DVASPECT_CONTENT, handle, throwOnError).Value;
            }
            catch (Exception ex)
            {
                // Freed only when SetData threw. A successful SetData transfers ownership to the
                // data object.
                Marshal.FreeHGlobal(handle);
                if (throwOnError)
                {
                    throw;
                }
                return ex.HResult;
            }
        }

        /// <summary>
        /// Same pattern as the CF_HDROP byte-array builder: allocate, copy size bytes, and always
        /// free the unmanaged block.
        /// </summary>
        public static byte[] BuildCFSTR_SHELLIDLISTAsByteArray(IEnumerable<IWithIdList> idLists)
        {
            IntPtr idListHandle = BuildCFSTR_SHELLIDLIST(idLists, out int size);
            if (idListHandle == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                byte[] data = new byte[size];
                Marshal.Copy(idListHandle, data, 0, size);
                return data;
            }
            finally
            {
                Marshal.FreeHGlobal(idListHandle);
            }
        }

        /// <summary>
        /// See https://learn.microsoft.com/en-us/windows/win32/shell/clipboard#cf_idlist
        /// </summary>
        public static IntPtr BuildCFSTR_SHELLIDLIST(IEnumerable<IWithIdList> idLists, out int size)
        {
            // Entries whose IdList is null are skipped, so the count written below includes only
            // the lists that were collected.
            List<ShellItemIdList> list = new List<ShellItemIdList>();
            if (idLists != null)
            {
                foreach (var entry in idLists)
                {
                    if (entry.IdList != null)
                    {
                        list.Add(entry.IdList);
                    }
                }
            }

            // The common root becomes the parent folder, and each item is then stored relative to
            // it. When no common root exists, for example with an empty list, the Desktop PIDL is
            // used.
            ShellItemIdList folder = list.GetCommonRoot();
            if (folder == null)
            {
                folder = ShellItemIdList.Desktop;
            }

            List<int> offsets = new List<int>();
            // The header holds the count plus count + 1 offsets. With 2 items it is 4 + 3 * 4 = 16
            // bytes, so the folder offset is 16, item 0 starts at 16 + folder.Size, and item 1
            // follows item 0.
            size = sizeof(int) + (list.Count + 1) * 4; // cidl + aoffset[1]
            offsets.Add(size);
            size += folder.Size; // Folder pidl

            List<ShellItemIdList> relativeList = new List<ShellItemIdList>(list.Count);
            foreach (ShellItemIdList pidl in list)
            {
                // Each offset is recorded before size grows, so it points at the start of that
                // item's relative PIDL.
                offsets.Add(size);
                var relative = pidl.GetAsRelativeFrom(folder);
                relativeList.Add(relative);
                size += relative.Size;
            }

            IntPtr hGlobal = Marshal.AllocHGlobal(size);
            IntPtr ptr = hGlobal;

            // The write order must match the offsets computed above: count, offsets, folder bytes,
            // then the relative PIDLs in list order.
            Marshal.WriteInt32(ptr, list.Count);
            ptr += 4;

            foreach (int o in offsets)
            {
                Marshal.WriteInt32(ptr, o);
                ptr += 4;
            }

            Marshal.Copy(folder.Data, 0, ptr, (int)folder.Size);
            ptr += (int)folder.Size;

            foreach (ShellItemIdList pidl in relativeList)
            {
                Marshal.Copy(pidl.Data, 0, ptr, (int)pidl.Size);
                ptr += (int)pidl.Size;
            }

            return hGlobal;
        }

        /// <summary>
        /// Returns a managed copy of the descriptor block and also hands back the materialized
        /// descriptor list, so a caller can pair each descriptor with its stream by index.
        /// </summary>
        internal static byte[] BuildCFSTR_FILEDESCRIPTORWAsByteArray(IEnumerable<FileStreamDescriptor> files, out IReadOnlyList<FileStreamDescriptor> descriptors)
        {
            IntPtr handle = BuildCFSTR_FILEDESCRIPTORW(files, out int size, out descriptors);
            if (handle == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                byte[] data = new byte[size];
                Marshal.Copy(handle, data, 0, size);
                return data;
            }
            finally
            {
                Marshal.FreeHGlobal(handle);
            }
        }

        /// <summary>
        /// See https://learn.microsoft.com/en-us/windows/win32/shell/clipboard#cf_filegroupdescriptorw
        /// </summary>
        internal static IntPtr BuildCFSTR_FILEDESCRIPTORW(IEnumerable<FileStreamDescriptor> files, out int size, out IReadOnlyList<FileStreamDescriptor> descriptors)
        {
            size = 0;
            descriptors = null;
            if (files == null)
            {
                return IntPtr.Zero;
            }

            // The sequence is enumerated once into a list, so the count and every later index
            // refer to the same snapshot.
            descriptors = files.ToList();
            if (descriptors.Count == 0)
            {
                descriptors = null;
                return IntPtr.Zero;
            }

            // All descriptors are checked before any memory is allocated, so a descriptor without
            // a Stream or a GetStreamFunc throws without leaving a block behind.
            foreach (var fd in descriptors)
            {
                if (fd.Stream == null && fd.GetStreamFunc == null)
                {
                    throw new ZenteVanCoreException($"SHB0044: The descriptor '{fd}' must provide a non nullable Stream or a non nullable GetStreamFunc.",
                        new ArgumentException(null, nameof(files))
                    );
                }
            }

            int itemSize = Marshal.SizeOf<FILEDESCRIPTOR>();
            // Size is an Int32 count followed by one FILEDESCRIPTOR per file. For example, 3 files
            // need 4 + 3 * S bytes, where S is the marshaled structure size.
            size = itemSize * descriptors.Count + sizeof(int);
            IntPtr hGlobal = Marshal.AllocHGlobal(size);
            IntPtr ptr = hGlobal;

            Marshal.WriteInt32(ptr, descriptors.Count);
            ptr += 4;

            foreach (FileStreamDescriptor fd in descriptors)
            {
                Marshal.StructureToPtr(fd.Descriptor, ptr, false);
                ptr += itemSize;
            }

            return hGlobal;
        }

        /// <summary>
        /// Sets FileGroupDescriptorW first and then one FileContents entry per descriptor, using
        /// lindex i. Index i in the data object therefore matches the ith descriptor in the block.
        /// </summary>
        public static int SetCFSTR_FILECONTENTS(object dataObject, IEnumerable<FileStreamDescriptor> files, bool realizeStreams = false, bool throwOnError = true)
        {
            if (dataObject == null)
            {
                throw new ArgumentNullException(nameof(dataObject));
            }

            if (!(GetNativeDataObject(dataObject) is IDataObject native))
            {
                throw new ArgumentException(null, nameof(dataObject));
            }

            IntPtr handle = BuildCFSTR_FILEDESCRIPTORW(files, out int _, out var descriptors);
            try
            {
                // CF_FILEDESCRIPTOR. If the structure contains more than one file, the values of the fileindex parameters
                // for subsequent calls to GetData is set from 0 (zero) to cItems minus 1. fileindex is set to − 1 for a CF_FILEDESCRIPTORW
                var hr = SetHGlobalData(native, RegisterClipboardFormat(CFSTR_FILEDESCRIPTORW), DVASPECT.DVASPECT_CONTENT, handle, throwOnError);
                if (hr.IsError)
                {
                    // If setting the descriptor block fails without an exception, the method
                    // returns here and nothing is freed.
                    return hr.Value;
                }

                // The data object now owns the descriptor block.
                handle = IntPtr.Zero;

                // Register the CF_FILECONTENTS format.
                int fcFormat = RegisterClipboardFormat(CFSTR_FILECONTENTS);
                // A failure on any item stops the loop. Entries already set for earlier items stay
                // in the data object.
                for (int i = 0; i < descriptors.Count; i++)
                {
                    if (realizeStreams && descriptors[i].Stream != null)
                    {
                        // Since this dataobject might be volatile and we have a custom stream we need to realize the stream or it might stop working.
                        // Let's try to copy the stream to a memory stream.
                        MemoryStream ms = descriptors[i].Stream as MemoryStream;
                        // A MemoryStream is used directly. Any other stream is copied from its
                        // current position. A descriptor with only a GetStreamFunc is offered
                        // as a stream medium instead.
                        if (ms == null)
                        {
                            ms = new MemoryStream();
                            descriptors[i].Stream.CopyTo(ms);
                        }
                        ms.Position = 0;
                        // ToArray copies the whole buffer regardless of Position. A MemoryStream
                        // supplied directly therefore contributes all its bytes, not just those
                        // after its current position.
                        byte[] data = ms.ToArray();
                        // The bytes travel as an HGLOBAL medium with lindex i, through the
                        // byte-array overload, which allocates and hands off a new block.
                        hr = SetHGlobalData(native, fcFormat, DVASPECT.DVASPECT_CONTENT, data, throwOnError, i);
                        if (hr.IsError)
                        {
                            return hr.Value;
                        }
                    }
                    else
                    {
                        FORMATETC fmt = new FORMATETC();
                        fmt.dwAspect = DVASPECT.DVASPECT_CONTENT;
                        fmt.cfFormat = unchecked((short)fcFormat);
                        fmt.lindex = i;
                        fmt.tymed = TYMED.TYMED_ISTREAM;

                        STGMEDIUM stg = new STGMEDIUM();
                        stg.tymed = TYMED.TYMED_ISTREAM;

                        IStream s = descriptors[i].GetNativeStream();
                        IntPtr ppStream = Marshal.GetComInterfaceForObject(s, typeof(IStream));
                        stg.unionmember = ppStream;
                        // pUnkForRelease holds the managed stream object so that the data object's
                        // release of the medium goes through it.
                        stg.pUnkForRelease = s;

                        hr = (ShellN.HRESULT)native.SetData(ref fmt, ref stg, true).ThrowOnError(throwOnError);

                        // Always release the IStream com *not* the cli reference.
                        Marshal.Release(ppStream);
                        // Do not release the STG here (as always).

                        if (hr.IsError)
                        {
                            return hr.Value;
                        }
                    }
                }

                // Zero means the descriptor block and every FileContents entry were set.
                return 0;
            }
            catch (Exception ex)
            {
                // The handle is freed here only when SetData threw. After a successful SetData
                // with fRelease set, the data object owns the handle, so freeing it would release
                // memory it still uses. The handle is cleared once the data object takes it, so
                // a later FileContents exception frees nothing.
                Marshal.FreeHGlobal(handle);
                if (throwOnError)
                {
                    throw;
                }
                return ex.HResult;
            }
        }

        #endregion

        #region Enumerating IDataObject formats

        /// <summary>
        /// An object that is not a COM IDataObject yields an empty sequence instead of throwing.
        /// </summary>
        public static IEnumerable<FORMATETC> EnumerateFormats(object dataObject)
        {
            if (!(GetNativeDataObject(dataObject) is IDataObject native))
            {
                return Enumerable.Empty<FORMATETC>();
            }
            return EnumerateFormats(native);
        }

        /// <summary>
        /// This is an iterator, so EnumFormatEtc is called only when enumeration starts. Its
        /// HRESULT is ignored, and a null enumerator simply ends the sequence.
        /// </summary>
        private static IEnumerable<FORMATETC> EnumerateFormats(IDataObject dataObject)
        {
            dataObject.EnumFormatEtc(DATADIR.DATADIR_GET, out IEnumFORMATETC en);
            if (en == null)
            {
                yield break;
            }

            FORMATETC[] fs = new FORMATETC[1];
            // Formats are fetched one at a time. Next returns 0 (S_OK) only when it filled the
            // single slot, so any other result ends the loop.
            while (en.Next(1, fs, null) == 0)
            {
                yield return fs[0];
            }
        }
        #endregion

        #region Utilities

        /// <summary>
        /// The members must keep the COM IDataObject vtable order: GetData, GetDataHere,
        /// QueryGetData, GetCanonicalFormatEtc, SetData, EnumFormatEtc. The parameterless methods
        /// that are never called exist only to hold their slots, so SetData and EnumFormatEtc bind
        /// to the right entries.
        /// </summary>
        [ComImport]
        [Guid("0000010E-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IDataObject
        {
            [PreserveSig]
            ShellN.HRESULT GetData(ref FORMATETC pformatetcIn, out STGMEDIUM pmedium);

            void GetDataHere();

            void QueryGetData();

            void GetCanonicalFormatEtc();

            [PreserveSig]
            ShellN.HRESULT SetData(ref FORMATETC pformatetc, ref STGMEDIUM pmedium, bool fRelease);

            [PreserveSig]
            ShellN.HRESULT EnumFormatEtc(DATADIR dwDirection, out IEnumFORMATETC ppenumFormatEtc);
        }

        /// <summary>
        /// Wraps the HGLOBAL contents in a MemoryStream. A zero handle or a failed lock yields
        /// null, not an empty stream.
        /// </summary>
        private static Stream ReadHGlobalAsStream(IntPtr handle)
        {
            byte[] data = ReadHGlobal(handle);
            if (data == null)
            {
                return null;
            }
            return new MemoryStream(data);
        }

        private static byte[] ReadHGlobal(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
            {
                return null;
            }

            // GlobalLock returns zero on failure, in which case nothing is unlocked and null is
            // returned.
            IntPtr ptr = GlobalLock(handle);
            if (ptr == IntPtr.Zero)
            {
                return null;
            }

            try
            {
                // GlobalSize reports the block's allocated size, which can be larger than the
                // payload that was written, so trailing bytes may be included.
                byte[] bytes = new byte[(int)GlobalSize(handle)];
                Marshal.Copy(ptr, bytes, 0, bytes.Length);
                return bytes;
            }
            finally
            {
                // The unlock is in finally so the lock count drops even when the copy throws.
                GlobalUnlock(handle);
            }
        }

        [DllImport("user32", EntryPoint = "RegisterClipboardFormat", CharSet = CharSet.Unicode)]
        public static extern int RegisterClipboardFormat(string format);

        /// <summary>
        /// The 256-character buffer caps the returned name length. Predefined formats have no
        /// registered name, so the builder stays empty and the result passes through Nullify.
        /// </summary>
        public static string GetClipboardFormatName(int format)
        {
            StringBuilder sb = new StringBuilder(256);
            GetClipboardFormatName(format, sb, sb.Capacity);
            return sb.ToString().Nullify();
        }

        public override string ToString()
        {
            // Shows the format name, which for an on-demand format comes from that object.
            return Name;
        }

        #endregion
    }
}
