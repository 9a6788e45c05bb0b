using System;
using System.Text;

namespace nsoftware.core {
	/// <summary>
	/// Encoder and decoder of the MIME transfer encodings used in encoded words: format 1 is Base64
	/// ("B"), format 2 is Quoted-Printable ("Q"). The data to work on is set with SetDecodedData or
	/// SetEncodedData, and SetAction runs the conversion at once: action 1 decodes, action 2
	/// encodes.
	/// </summary>
	internal class CNetCode : Cnx {
		internal const int FORMAT_BASE64 = 1;
		internal const int FORMAT_QP = 2;

		internal const int ACTION_DECODE = 1;
		internal const int ACTION_ENCODE = 2;

		private readonly INetcodeEvents sink;
		private int format = FORMAT_BASE64;
		private bool base64AppendCRLF = true;
		private byte[] decodedData = BYTE0;
		private byte[] encodedData = BYTE0;

		internal CNetCode(object sink, object syncObj) : base(syncObj) {
			this.sink = sink as INetcodeEvents;
		}

		public void SetFormat(int format) {
			if (format != FORMAT_BASE64 && format != FORMAT_QP) {
				throw new CoreException(MYERR_INVALID_ARGUMENT_TODO, "Unsupported format " + format + ".");
			}
			this.format = format;
		}

		/// <summary>
		/// Whether Base64 output is broken into lines of 76 chars with CRLF; off for encoded words,
		/// which must stay on one line.
		/// </summary>
		public void SetBase64AppendCRLF(bool value) {
			base64AppendCRLF = value;
		}

		public void SetDecodedData(byte[] data) {
			decodedData = data ?? BYTE0;
		}

		public byte[] GetDecodedData() {
			return decodedData;
		}

		public void SetEncodedData(byte[] data) {
			encodedData = data ?? BYTE0;
		}

		public byte[] GetEncodedData() {
			return encodedData;
		}

		public void SetAction(int action) {
			try {
				if (action == ACTION_ENCODE) {
					encodedData = format == FORMAT_BASE64 ? EncodeBase64(decodedData) : EncodeQP(decodedData);
				} else if (action == ACTION_DECODE) {
					decodedData = format == FORMAT_BASE64 ? DecodeBase64(encodedData) : DecodeQP(encodedData);
				} else {
					throw new CoreException(MYERR_INVALID_ARGUMENT_TODO, "Unsupported action " + action + ".");
				}
			} catch (FormatException e) {
				CoreException ce = new CoreException(e, MYERR_INVALID_ARGUMENT_TODO, "Invalid encoded data: " + e.Message);
				FireError(ce);
				throw ce;
			}
		}

		public override void FireError(int code, string description) {
			if (sink != null) {
				sink.FireError(code, description);
			}
		}

		private byte[] EncodeBase64(byte[] data) {
			return Converter.Get8BitBytes(Convert.ToBase64String(data, base64AppendCRLF ? Base64FormattingOptions.InsertLineBreaks : Base64FormattingOptions.None));
		}

		/// <summary>
		/// Whitespace and line breaks in the input are ignored.
		/// </summary>
		private static byte[] DecodeBase64(byte[] data) {
			return Convert.FromBase64String(Converter.Get8BitString(data));
		}

		/// <summary>
		/// Printable ASCII other than '=', '?' and '_' stays as it is; every other byte becomes
		/// "=XX", so the result is also safe in an encoded word.
		/// </summary>
		private static byte[] EncodeQP(byte[] data) {
			StringBuilder sb = new StringBuilder(data.Length * 3);
			foreach (byte b in data) {
				if (b > 32 && b < 127 && b != '=' && b != '?' && b != '_') {
					sb.Append((char)b);
				} else {
					sb.Append('=').Append(b.ToString("X2"));
				}
			}
			return Converter.Get8BitBytes(sb.ToString());
		}

		/// <summary>
		/// "=XX" gives the byte XX and "=" before a line break (a soft break) is dropped; anything
		/// else, a malformed "=" included, is copied as it is.
		/// </summary>
		private static byte[] DecodeQP(byte[] data) {
			CustomByteBuffer result = new CustomByteBuffer(data.Length);
			for (int i = 0; i < data.Length; i++) {
				byte b = data[i];
				if (b == '=') {
					if (i + 2 < data.Length && data[i + 1] == '\r' && data[i + 2] == '\n') {
						i += 2;
						continue;
					}
					if (i + 1 < data.Length && data[i + 1] == '\n') {
						i += 1;
						continue;
					}
					if (i + 2 < data.Length && Uri.IsHexDigit((char)data[i + 1]) && Uri.IsHexDigit((char)data[i + 2])) {
						result.AppendByte((byte)((HexValue(data[i + 1]) << 4) | HexValue(data[i + 2])));
						i += 2;
						continue;
					}
				}
				result.AppendByte(b);
			}
			return result.GetBytes();
		}

		private static int HexValue(byte c) {
			return Uri.FromHex((char)c);
		}
	}
}
