/*
 * Wraps a regex match collection so callers can step through matches and rebuild the input with
 * each match replaced, and supplies a growable byte buffer used for binary and string assembly.
 * MyMatches keeps the current match and the end of the previous one, so the text between matches
 * can be copied out while the replaced text is written into a ByteBuffer. CustomByteBuffer keeps a
 * backing array and a write index. Appends grow the array as needed, and search, replace, insert
 * and delete all work only on the bytes before the write index.
 */
using System;
using System.Linq;
using System.Text;
using nsoftware.core;
using nsoftware.core.j2cs;

#pragma warning disable 1591
namespace nsoftware.core {
	/// <summary>
	/// Moves forward through a fixed MatchCollection. Construction and Reset place it on the first
	/// match, and success records whether there was any match at all.
	/// </summary>
	internal class MyMatches {
		private System.Text.RegularExpressions.MatchCollection matches;
		private int currentMatchIndex;
		private System.Text.RegularExpressions.Match currentMatch;
		private int currentMatchStart;
		private int currentMatchEnd;
		private int lastMatchEnd;
		private Boolean success;
		private String input = "";

		public MyMatches(String input, System.Text.RegularExpressions.MatchCollection matches) {
			this.input = input;
			this.matches = matches;
			this.Reset();
		}

		public Boolean Success() {
			return success;
		}

		public Boolean MoveNext() {
			Boolean hasMatches = false;
			if (matches != null) {
				hasMatches = (currentMatchIndex < matches.Count);
				if (hasMatches) {
					currentMatch = matches[currentMatchIndex++];
					// Saving the old end before it is overwritten is what lets GetHead return only
					// the text between this match and the previous one.
					lastMatchEnd = currentMatchEnd;
					currentMatchStart = currentMatch.Index;
					currentMatchEnd = currentMatchStart + currentMatch.Length;
				} else {
					currentMatch = null;
				}
			}
			return hasMatches;
		}

		public Boolean Matches() { return success; }

		public Boolean GetValueIsEmpty(int group) {
			String value = GetValue(group);
			return (value == null || value.Length == 0);
		}

		public String GetValue(int group) {
			System.Text.RegularExpressions.Group g = currentMatch.Groups[group];
			return g.Value;
		}

		public void Reset() {
			currentMatchIndex = 0;
			currentMatch = null;
			currentMatchStart = 0;
			currentMatchEnd = 0;
			lastMatchEnd = 0;
			success = MoveNext();
		}

		/// <summary>
		/// Returns the input text that lies between the end of the previous match (0 for the first)
		/// and the start of the current match.
		/// </summary>
		public String GetHead() {
			return Converter.GetSubstring(input, lastMatchEnd, currentMatchStart);
		}

		public void ReplaceMatch(ByteBuffer buffer, String replacement) {
			buffer.Append(currentMatch.Result(replacement));
		}

		public String ReplaceMatch(String replacement) {
			ByteBuffer buffer = new ByteBuffer();
			ReplaceMatch(buffer, replacement);
			return buffer.ToString();
		}

		public String GetTail() {
			return Converter.GetSubstring(input, currentMatchEnd);
		}

		/// <summary>
		/// Writes each head and the expanded replacement, then the tail after the last match. For
		/// input "a1b2c", pattern \d and replacement "[$0]" this gives "a", "[1]", "b", "[2]", then
		/// "c". With no matches, currentMatchEnd stays 0, so the whole input is copied as the tail.
		/// </summary>
		public void ReplaceMatches(ByteBuffer buffer, String replacement) {
			this.Reset();
			if (success) do {
				buffer.Append(GetHead());
				ReplaceMatch(buffer, replacement);
			} while (MoveNext());
			buffer.Append(GetTail());
			// Resetting again puts the object back on its first match, so it can be iterated or
			// replaced once more.
			this.Reset();
		}

		public String ReplaceMatches(String replacement) {
			ByteBuffer buffer = new ByteBuffer();
			ReplaceMatches(buffer, replacement);
			return buffer.ToString();
		}
	}
	/// <summary>
	/// Growable byte array. writeIndex is the count of valid bytes, and the capacity beyond it
	/// holds unused or stale data.
	/// </summary>
	internal class CustomByteBuffer {
		private byte[] buffer;
		bool m_IncreaseBufFast = false;
		private int readIndex;
		private int writeIndex;
		private int preferredSize;
		private bool forceGC = false;
		public void SetForceGC(bool fgc) { this.forceGC = fgc; }

		public void SetIncreaseBufFase(bool val) { m_IncreaseBufFast = val; }

		internal CustomByteBuffer() : this(256) { }
		internal CustomByteBuffer(String str) : this(Converter.GetPlatformBytes(str)) { }
		internal CustomByteBuffer(byte[] data) : this(data, 0, data.Length) { }
		internal CustomByteBuffer(byte[] data, int offset, int length) : this(256) {
			this.Set(data, offset, length);
		}

		/// <summary>
		/// The initializer runs before any constructor body, so the Set(String), Append(String),
		/// SubString and GetString methods all use the default encoding until SetEncoding changes
		/// it.
		/// </summary>
		String encoding = Converter.GetDefaultEncoding().WebName;
		internal CustomByteBuffer(int preferredSize) {
			buffer = new byte[preferredSize];
			this.preferredSize = preferredSize;
		}

		public CustomByteBuffer SetEncoding(String encoding) {
			this.encoding = encoding;
			return this;
		}

		/// <summary>
		/// Unlike ResetPosition, this also shrinks or grows the backing array back to preferredSize
		/// when it has drifted.
		/// </summary>
		public void Reset() {
			writeIndex = 0;
			if (buffer.Length != preferredSize) {
				buffer = new byte[preferredSize];
			}
		}

		public void ResetPosition() {
			writeIndex = 0;
		}

		public void SetPreferredSize(int size) {
			preferredSize = size;
			Reset();
		}

		/// <summary>
		/// If the current array is strictly larger than length, the bytes are copied into it and it
		/// is kept. Otherwise the array is replaced by the one from Converter.GetNormalizedCopy. In
		/// both cases the previous contents are discarded.
		/// </summary>
		public CustomByteBuffer Set(byte[] buffer, int offset, int length) {
			if (this.buffer.Length > length) {
				JavaSystem.Arraycopy(buffer, offset, this.buffer, 0, length);
			} else {
				this.buffer = Converter.GetNormalizedCopy(buffer, offset, length);
			}
			writeIndex = length;
			return this;
		}

		public CustomByteBuffer Set(byte[] buffer, int length) { return Set(buffer, 0, length); }
		public CustomByteBuffer Set(byte[] buffer) { return Set(buffer, buffer.Length); }
		public CustomByteBuffer Set(String str) { return Set(Converter.GetBytes(str, encoding)); }
		public CustomByteBuffer SetOrAppend(byte[] buffer) { if (writeIndex != 0) { return Append(buffer); } else { return Set(buffer); } }
		public CustomByteBuffer SetOrAppend(byte[] buffer, int offset, int length) { if (writeIndex != 0) { return Append(buffer, offset, length); } else { return Set(buffer, offset, length); } }
		public CustomByteBuffer Append(CustomByteBuffer customByteBuffer) {
			Append(customByteBuffer.GetBytes());
			return this;
		}

		public CustomByteBuffer Append(String value) { return Append(Converter.GetBytes(value, encoding)); }
		public CustomByteBuffer Append(byte[] bytes) { return Append(bytes, 0, bytes.Length); }
		/// <summary>
		/// The third argument is an end index, not a count, so the number of bytes copied is end -
		/// start. A null array is ignored.
		/// </summary>
		public CustomByteBuffer Append(byte[] bytes, int start, int end) {
			if (bytes != null) {
				int length = end - start;
				ExtendBufferToFit(length);
				JavaSystem.Arraycopy(bytes, start, buffer, writeIndex, length);
				writeIndex += length;
			}

			return this;
		}

		public CustomByteBuffer Append(int i) { return Append(Converter.GetBytes(i)); }
		public CustomByteBuffer Append(int i, int length) { return Append(Converter.IntToBytes(i, length)); }
		public CustomByteBuffer Append(long l) {

			return Append(Converter.LongToBytes(l, 8));
		}

		private CustomByteBuffer append(uint i) { return Append(Converter.GetBytes((int)i)); }

		public CustomByteBuffer AppendByte(byte b) {
			ExtendBufferToFit(1);
			buffer[writeIndex++] = b;
			return this;
		}

		/// <summary>
		/// Moves the bytes after end down to start. Ranges that are out of bounds or empty leave
		/// the buffer unchanged.
		/// </summary>
		public CustomByteBuffer Delete(int start, int end) {
			if (0 <= start && start < end && end <= writeIndex) {
				JavaSystem.Arraycopy(buffer, end, buffer, start, (writeIndex - end));
				writeIndex -= (end - start);
			}
			return this;
		}

		/// <summary>
		/// Appending first both grows the array and advances writeIndex by b.Length. The old bytes
		/// from pos onward are then moved right and b is copied into the gap. If pos is outside the
		/// range, b simply stays at the end.
		/// </summary>
		public CustomByteBuffer Insert(byte[] b, int pos) {
			int l = writeIndex;
			Append(b);
			if (0 <= pos && pos < writeIndex) {
				JavaSystem.Arraycopy(buffer, pos, buffer, pos + b.Length, (l - pos));
				JavaSystem.Arraycopy(b, 0, buffer, pos, b.Length);
			}
			return this;
		}

		public CustomByteBuffer Delete(int start) { return Delete(start, writeIndex); }

		/// <summary>
		/// Each match is replaced in place. Scanning restarts just after the inserted value, so
		/// newValue is never searched again; for "aXbX" with "X" replaced by "YY" this gives
		/// "aYYbYY". When newValue is shorter, lenChange is negative and no growth occurs.
		/// </summary>
		public CustomByteBuffer Replace(byte[] oldValue, byte[] newValue, int start) {
			if (0 <= start && start < writeIndex) {
				while (true) {
					int oldStart = IndexOf(oldValue, start);
					if (oldStart == -1) {
						break;
					}
					int oldEnd = oldStart + oldValue.Length;
					int newEnd = oldStart + newValue.Length;
					int lenChange = newEnd - oldEnd;
					this.ExtendBufferToFit(lenChange);
					JavaSystem.Arraycopy(buffer, oldEnd, buffer, newEnd, (writeIndex - oldEnd));
					JavaSystem.Arraycopy(newValue, 0, buffer, oldStart, newValue.Length);
					start = oldStart + newValue.Length;
					writeIndex += lenChange;
				}
			}
			return this;
		}

		public CustomByteBuffer Replace(byte[] oldValue, byte[] newValue) { return Replace(oldValue, newValue, 0); }

		/// <summary>
		/// Grows to 125% of the needed size. For example, writeIndex 250 plus 10 extra bytes needs
		/// 260, so the new size is 325. In fast mode the current capacity is doubled until it fits
		/// instead, so 256 becomes 512. Only the first writeIndex bytes are carried over.
		/// </summary>
		private void ExtendBufferToFit(int extraBytes) {
			int totalBytesNeeded = writeIndex + extraBytes;
			if (buffer.Length < totalBytesNeeded) {
				int newSize = totalBytesNeeded + (totalBytesNeeded / 4);
				if (m_IncreaseBufFast) {
					newSize = buffer.Length;
					for (; newSize < totalBytesNeeded; newSize *= 2) ;
				}
				byte[] newBuffer = new byte[newSize];
				JavaSystem.Arraycopy(buffer, 0, newBuffer, 0, writeIndex);
				buffer = newBuffer;
				if (forceGC) {
					GC.Collect();
				}
			}
		}

		public Boolean StartsWith(byte[] mark) {
			if (writeIndex < mark.Length) { return false; }
			for (int j = 0; j < mark.Length; j++) { 
				if (buffer[j] != mark[j]) { 
					return false; 
				} 
			}
			return true;
		}

		public static Boolean StartsWith(byte[] buff, byte[] mark) {
			if (buff.Length < mark.Length) { return false; }
			for (int j = 0; j < mark.Length; j++) {
				if (buff[j] != mark[j]) {
					return false;
				}
			}
			return true;
		}

		public static Boolean EndsWith(byte[] buff, byte[] mark) {
			if (buff.Length < mark.Length) { return false; }
			for (int j = 1; j <= mark.Length; j++) {
				if (buff[buff.Length - j] != mark[mark.Length - j]) {
					return false;
				}
			}
			return true;
		}

		public static int IndexOf(byte[] buffer, byte[] mark, int start) { return IndexOf(buffer, mark, start, buffer.Length); }
		/// <summary>
		/// The search stops at end (exclusive). max is the last start index at which the whole mark
		/// still fits: with end 5 and a 2-byte mark, i runs from 0 to 3. An empty mark always
		/// returns -1.
		/// </summary>
		public static int IndexOf(byte[] buffer, byte[] mark, int start, int end) {
			int max = end - mark.Length + 1;
			if (mark.Length == 0 || max < 0) { return -1; }
			byte m = mark[0];
			for (int i = start; i < max; i++) {
				if (buffer[i] == m) {
					int j;
					for (j = 1; j < mark.Length; j++) {
						if (buffer[i + j] != mark[j]) {
							break;
						}
					}
					if (j == mark.Length) {
						return i;
					}
				}
			}
			return -1;
		}

		public static int IndexOf(byte[] buffer, byte[] mark) { return IndexOf(buffer, mark, 0, buffer.Length); }



		public int IndexOf(byte[] mark, int start) { return CustomByteBuffer.IndexOf(buffer, mark, start, writeIndex); }
		/// <summary>
		/// Unlike the overloads on either side of it, the caller's end is not limited to
		/// writeIndex, so stale bytes past the data can be matched.
		/// </summary>
		public int IndexOf(byte[] mark, int start, int end) { return CustomByteBuffer.IndexOf(buffer, mark, start, end); }
		public int IndexOf(byte[] mark) { return CustomByteBuffer.IndexOf(buffer, mark, 0, writeIndex); }

		/// <summary>
		/// Scans downward from start toward end, where end is an exclusive lower bound and -1
		/// covers index 0. start is first moved back so the whole mark fits. For example, start 9
		/// with a 3-byte mark begins at index 7.
		/// </summary>
		public static int LastIndexOf(byte[] buffer, byte[] mark, int start, int end) {
			start -= mark.Length - 1;
			if (start < 0) { return -1; }
			byte m = mark[0];
			for (int i = start; i > end; i--) {
				if (buffer[i] == m) {
					int j;
					for (j = 1; j < mark.Length; j++) {
						if (buffer[i + j] != mark[j]) {
							break;
						}
					}
					if (j == mark.Length) { return i; }
				}
			}
			return -1;
		}

		public static int LastIndexOf(byte[] buffer, byte[] mark) { return LastIndexOf(buffer, mark, buffer.Length - 1, -1); }
		public int LastIndexOf(byte[] mark, int end) { return CustomByteBuffer.LastIndexOf(buffer, mark, end, -1); }
		public int LastIndexOf(byte[] mark) { return CustomByteBuffer.LastIndexOf(buffer, mark, writeIndex - 1, -1); }

		/// <summary>
		/// Stores value big-endian at index without changing writeIndex. For example, 0x01020304 is
		/// written as 01 02 03 04. GetInt reads it back in the same order.
		/// </summary>
		public void SetInt(int index, int value) {
			buffer[index + 3] = (byte)((value & 0xff));
			buffer[index + 2] = (byte)((value >> 8 & 0xff));
			buffer[index + 1] = (byte)((value >> 16 & 0xff));
			buffer[index] = (byte)((value >> 24 & 0xff));
		}

		public int GetInt(int index) {
			return ((((buffer[index] & 0xff) << 8 | (buffer[index + 1] & 0xff)) << 8 | (buffer[index + 2] & 0xff)) << 8 | (buffer[index + 3] & 0xff));
		}

		public byte GetByte(int index) { return buffer[index]; }
		/// <summary>
		/// Returns a new array trimmed to the written length. GetRefBuffer instead exposes the live
		/// backing array together with its unused capacity.
		/// </summary>
		public byte[] GetBytes() {
			byte[] newBuffer = new byte[writeIndex];
			JavaSystem.Arraycopy(buffer, 0, newBuffer, 0, writeIndex);
			return newBuffer;
		}

		public byte[] GetBytes(int start, int end) {
			byte[] newBuffer = new byte[end - start];
			JavaSystem.Arraycopy(buffer, start, newBuffer, 0, (end - start));
			return newBuffer;
		}

		public byte[] GetBytes(int start) { return GetBytes(start, writeIndex); }
		public int GetLength() { return writeIndex; }
		public byte[] GetRefBuffer() { return buffer; }
		public static Boolean AreEqual(byte[] b1, byte[] b2) {
			if (b1 == null || b2 == null || b1.Length != b2.Length) { return false; }
			for (int i = 0; i < b1.Length; i++) { if (b1[i] != b2[i]) { return false; } }
			return true;
		}

		/// <summary>
		/// Negative offsets are treated as 0. The result is false if either array has fewer than
		/// length bytes after its offset.
		/// </summary>
		public static Boolean AreEqual(byte[] b1, int offset1, byte[] b2, int offset2, int length) {
			if (b1 == null || b2 == null) { return false; }
			if (offset1 < 0) { offset1 = 0; }
			if (offset2 < 0) { offset2 = 0; }
			if ((b1.Length - offset1) < length || (b2.Length - offset2) < length) { return false; }
			for (int i = 0; i < length; i++) { if (b1[offset1 + i] != b2[offset2 + i]) { return false; } }
			return true;
		}

		/// <summary>
		/// Returns the position of the first entry in values whose bytes equal value, or -1 if none
		/// does.
		/// </summary>
		public static int IndexOf(byte[] value, byte[][] values) {
			for (int i = 0; i < values.Length; i++) {
				if (AreEqual(value, values[i])) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Decodes using Converter's platform string conversion rather than the encoding field,
		/// whereas SubString and GetString use the encoding field.
		/// </summary>
		public String ToString() { return Converter.GetPlatformString(buffer, 0, writeIndex); }
		public String SubString(int startIndex, int endIndex) { return Converter.GetString(buffer, startIndex, (endIndex - startIndex), encoding); }
		public String GetString() { return Converter.GetString(buffer, 0, writeIndex, encoding); }
	}
}
