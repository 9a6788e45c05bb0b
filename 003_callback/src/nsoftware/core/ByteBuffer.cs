using System;
using System.Text;

namespace nsoftware.core {
	/// <summary>
	/// Growing text buffer that values are appended to char by char or string by string, then read
	/// back with ToString. CustomByteBuffer, beside it, holds encoded bytes instead.
	/// </summary>
	internal class ByteBuffer {
		private readonly StringBuilder buffer;

		public ByteBuffer() {
			buffer = new StringBuilder();
		}

		public ByteBuffer(String value) {
			buffer = new StringBuilder(value);
		}

		public ByteBuffer Append(String value) {
			buffer.Append(value);
			return this;
		}

		public ByteBuffer Append(char value) {
			buffer.Append(value);
			return this;
		}

		public override String ToString() {
			return buffer.ToString();
		}
	}
}
