using System;
using System.Globalization;
using System.Text;

namespace nsoftware.core {
	/// <summary>
	/// Text and number conversions shared by the runtime: strings to and from bytes in a named
	/// encoding, the platform (ANSI) encoding or 8-bit Latin-1, Java-style substrings, hex numbers
	/// and big-endian integers. ConverterEx adds the per-connection incoming and outgoing encodings.
	/// </summary>
	internal class Converter {
		public const string ENCODING_UTF8 = "UTF-8";
		public const string ENCODING_ISO2022JP = "ISO-2022-JP";

		private static Encoding defaultEncoding;

		/// <summary>
		/// The code page encodings (ISO-2022-JP, the ANSI code pages) are not built into .NET; the
		/// provider that serves them is registered once here.
		/// </summary>
		static Converter() {
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		}

		/// <summary>
		/// The platform encoding: the ANSI code page of the current culture on Windows (932 on a
		/// Japanese system), UTF-8 elsewhere.
		/// </summary>
		public static Encoding GetDefaultEncoding() {
			if (defaultEncoding == null) {
				Encoding result = Encoding.UTF8;
				if (Cnx.IsWindows()) {
					try {
						int codepage = CultureInfo.CurrentCulture.TextInfo.ANSICodePage;
						if (codepage > 0) {
							result = Encoding.GetEncoding(codepage);
						}
					} catch (Exception) {
					}
				}
				defaultEncoding = result;
			}
			return defaultEncoding;
		}

		private static Encoding GetEncoding(string encoding) {
			if (encoding == null || encoding.Length == 0) {
				return GetDefaultEncoding();
			}
			try {
				return Encoding.GetEncoding(encoding);
			} catch (ArgumentException e) {
				throw new CoreException(e, Cnx.MYERR_INVALID_ARGUMENT_TODO, "Unsupported encoding \"" + encoding + "\".");
			}
		}

		/// <summary>
		/// Gives the name .NET knows the encoding by ("utf8" becomes "utf-8"); a name it does not
		/// know is returned as it is.
		/// </summary>
		public static string NormalizeEncoding(string encoding) {
			try {
				return Encoding.GetEncoding(encoding).WebName;
			} catch (Exception) {
				return encoding;
			}
		}

		/// <summary>
		/// Java substring: from start up to the end of the string.
		/// </summary>
		public static string GetSubstring(string value, int start) {
			return value.Substring(start);
		}

		/// <summary>
		/// Java substring: end is exclusive, so GetSubstring("abcdef", 1, 3) gives "bc".
		/// </summary>
		public static string GetSubstring(string value, int start, int end) {
			return value.Substring(start, end - start);
		}

		public static bool GetEqualsIgnoreCase(string left, string right) {
			return string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Composes the string to Unicode normalization form C, so names a file system returns
		/// decomposed (as macOS does) compare equal to the names callers give.
		/// </summary>
		public static string GetNormalizedString(string value) {
			return value == null ? null : value.Normalize(NormalizationForm.FormC);
		}

		public static byte[] GetBytes(string value, string encoding) {
			return GetEncoding(encoding).GetBytes(value);
		}

		public static string GetString(byte[] value, string encoding) {
			return GetString(value, 0, value.Length, encoding);
		}

		public static string GetString(byte[] value, int offset, int length, string encoding) {
			return GetEncoding(encoding).GetString(value, offset, length);
		}

		public static byte[] GetPlatformBytes(string value) {
			return GetDefaultEncoding().GetBytes(value);
		}

		public static string GetPlatformString(byte[] value) {
			return GetPlatformString(value, 0, value.Length);
		}

		public static string GetPlatformString(byte[] value, int offset, int length) {
			return GetDefaultEncoding().GetString(value, offset, length);
		}

		/// <summary>
		/// One byte per char: chars above 0xFF keep only their low byte.
		/// </summary>
		public static byte[] Get8BitBytes(string value) {
			byte[] result = new byte[value.Length];
			for (int i = 0; i < result.Length; i++) {
				result[i] = (byte)value[i];
			}
			return result;
		}

		public static string Get8BitString(byte[] value) {
			return Encoding.Latin1.GetString(value);
		}

		/// <summary>
		/// The four bytes of the value, most significant first.
		/// </summary>
		public static byte[] GetBytes(int value) {
			return IntToBytes(value, 4);
		}

		/// <summary>
		/// The low length bytes of the value, most significant first: IntToBytes(0x0102, 2) gives
		/// 01 02.
		/// </summary>
		public static byte[] IntToBytes(int value, int length) {
			return LongToBytes(value, length);
		}

		public static byte[] LongToBytes(long value, int length) {
			byte[] result = new byte[length];
			for (int i = length - 1; i >= 0; i--) {
				result[i] = (byte)(value & 0xff);
				value >>= 8;
			}
			return result;
		}

		/// <summary>
		/// A copy of length bytes of the buffer from offset.
		/// </summary>
		public static byte[] GetNormalizedCopy(byte[] buffer, int offset, int length) {
			byte[] result = new byte[length];
			Array.Copy(buffer, offset, result, 0, length);
			return result;
		}

		/// <summary>
		/// Reads hex digits without a prefix; up to 8 digits, so "ffffffff" gives 4294967295.
		/// </summary>
		public static long ToIntFromHex(string value) {
			return uint.Parse(value, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
		}

		public static long ToLongFromHex(string value) {
			return long.Parse(value, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
		}
	}
}
