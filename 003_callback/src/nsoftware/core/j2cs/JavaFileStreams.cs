using System;
using System.IO;

namespace nsoftware.core.j2cs {
	/// <summary>
	/// java.io.FileInputStream: reads a file (long paths included, through JavaFile.OpenFile).
	/// Opening a missing file throws FileNotFoundException, an IOException.
	/// </summary>
	internal class FileInputStream : CoreStream {
		private readonly Stream file;

		internal FileInputStream(String name) {
			file = JavaFile.OpenFile(name, FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		public override Stream BaseStream {
			get { return file; }
		}

		public override bool CanRead {
			get { return true; }
		}

		public override int Read(byte[] buffer, int offset, int count) {
			if (count == 0) {
				return 0;
			}
			int n = file.Read(buffer, offset, count);
			return n == 0 ? -1 : n;
		}

		public override long Skip(long n) {
			long skipped = Math.Max(0, Math.Min(n, file.Length - file.Position));
			file.Seek(skipped, SeekOrigin.Current);
			return skipped;
		}

		public override int Available() {
			return (int)Math.Min(int.MaxValue, file.Length - file.Position);
		}

		public override void Close() {
			file.Dispose();
			base.Close();
		}
	}

	/// <summary>
	/// java.io.FileOutputStream: creates (or empties) a file and writes to it.
	/// </summary>
	internal class FileOutputStream : CoreStream {
		private readonly Stream file;

		internal FileOutputStream(String name) {
			file = JavaFile.OpenFile(name, FileMode.Create, FileAccess.Write, FileShare.Read);
		}

		public override Stream BaseStream {
			get { return file; }
		}

		public override bool CanWrite {
			get { return true; }
		}

		public override void Write(int b) {
			file.WriteByte((byte)b);
		}

		public override void Write(byte[] buffer, int offset, int count) {
			file.Write(buffer, offset, count);
		}

		public override void Flush() {
			file.Flush();
		}

		public override void Close() {
			file.Dispose();
			base.Close();
		}
	}

	/// <summary>
	/// java.io.BufferedInputStream: reads the wrapped stream through a buffer of
	/// DEFAULT_BUFFER_SIZE bytes, so single-byte reads do not each reach the file.
	/// </summary>
	internal class BufferedInputStream : CoreStream {
		private const int DEFAULT_BUFFER_SIZE = 8192;

		private readonly CoreStream stream;
		private readonly byte[] buffer = new byte[DEFAULT_BUFFER_SIZE];
		private int position;
		private int count;

		internal BufferedInputStream(CoreStream stream) {
			this.stream = stream;
		}

		public override Stream BaseStream {
			get { return stream.BaseStream; }
		}

		public override bool CanRead {
			get { return true; }
		}

		/// <summary>
		/// Refills the buffer once it is used up; false at the end of the wrapped stream.
		/// </summary>
		private bool Fill() {
			if (position < count) {
				return true;
			}
			int n = stream.Read(buffer, 0, buffer.Length);
			position = 0;
			count = n < 0 ? 0 : n;
			return count > 0;
		}

		public override int Read() {
			return Fill() ? buffer[position++] : -1;
		}

		public override int Read(byte[] b, int offset, int length) {
			if (length == 0) {
				return 0;
			}
			if (!Fill()) {
				return -1;
			}
			int n = Math.Min(length, count - position);
			Array.Copy(buffer, position, b, offset, n);
			position += n;
			return n;
		}

		public override long Skip(long n) {
			long fromBuffer = Math.Max(0, Math.Min(n, count - position));
			position += (int)fromBuffer;
			return fromBuffer + (n > fromBuffer ? stream.Skip(n - fromBuffer) : 0);
		}

		public override int Available() {
			return (count - position) + stream.Available();
		}

		public override void Close() {
			stream.Close();
			base.Close();
		}
	}

	/// <summary>
	/// java.io.BufferedOutputStream: collects writes in a buffer of DEFAULT_BUFFER_SIZE bytes and
	/// hands them to the wrapped stream when it is full, on Flush and on Close.
	/// </summary>
	internal class BufferedOutputStream : CoreStream {
		private const int DEFAULT_BUFFER_SIZE = 8192;

		private readonly CoreStream stream;
		private readonly byte[] buffer = new byte[DEFAULT_BUFFER_SIZE];
		private int count;

		internal BufferedOutputStream(CoreStream stream) {
			this.stream = stream;
		}

		public override Stream BaseStream {
			get { return stream.BaseStream; }
		}

		public override bool CanWrite {
			get { return true; }
		}

		private void FlushBuffer() {
			if (count > 0) {
				stream.Write(buffer, 0, count);
				count = 0;
			}
		}

		public override void Write(int b) {
			if (count == buffer.Length) {
				FlushBuffer();
			}
			buffer[count++] = (byte)b;
		}

		/// <summary>
		/// Data larger than the buffer goes straight to the wrapped stream.
		/// </summary>
		public override void Write(byte[] b, int offset, int length) {
			if (length >= buffer.Length) {
				FlushBuffer();
				stream.Write(b, offset, length);
				return;
			}
			if (length > buffer.Length - count) {
				FlushBuffer();
			}
			Array.Copy(b, offset, buffer, count, length);
			count += length;
		}

		public override void Flush() {
			FlushBuffer();
			stream.Flush();
		}

		public override void Close() {
			Flush();
			stream.Close();
			base.Close();
		}
	}
}
