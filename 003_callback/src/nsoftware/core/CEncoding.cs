/*
 * Wraps another Encoding and forwards every conversion and size query to it unchanged. Only the
 * preamble differs: the wrapped encoding's preamble is reported only when requested at
 * construction, and Constant.BYTE0 is returned otherwise.
 */
using System.Text;

namespace nsoftware.core
{
	class CEncoding:Encoding
	{
		private Encoding encoding;
		private bool providePreamble;

		public CEncoding(Encoding encoding, bool providePreamble) : base() 
		{
			this.encoding = encoding;
			this.providePreamble = providePreamble;
		}

		/// <summary>
		/// Callers of this constructor get the wrapped encoding with its preamble suppressed.
		/// </summary>
		internal CEncoding(Encoding encoding) : this(encoding, false)
		{
		}

		/// <summary>
		/// Writers such as StreamWriter emit the GetPreamble() bytes at the start of a stream, so
		/// this flag decides whether a byte-order mark is written.
		/// </summary>
		public override byte[] GetPreamble()
		{
			if (this.providePreamble) {
				return encoding.GetPreamble();
			}

			return Constant.BYTE0;
		}

		public override int GetByteCount(char[] chars, int index, int count) 
		{
			return encoding.GetByteCount(chars, index, count);
		}

		public override int GetBytes(char[] chars, int charIndex, int charCount, byte[] bytes, int byteIndex) 
		{
			return encoding.GetBytes(chars, charIndex, charCount, bytes, byteIndex);
		}

		public override int GetCharCount(byte[] bytes, int index, int count) 
		{
			return encoding.GetCharCount(bytes, index, count);
		}

		public override int GetChars(byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex) 
		{
			return encoding.GetChars(bytes, byteIndex, byteCount, chars, charIndex);
		}

		public override int GetMaxByteCount(int charCount) 
		{
			return encoding.GetMaxByteCount(charCount);
		}

		public override int GetMaxCharCount(int byteCount) 
		{
			return encoding.GetMaxCharCount(byteCount);
		}
	}
}
