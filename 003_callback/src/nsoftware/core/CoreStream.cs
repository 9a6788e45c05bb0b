using System;
using System.IO;

namespace nsoftware.core {
	/// <summary>
	/// Base of the runtime's streams: a System.IO.Stream that also has the java.io stream calls the
	/// ported code makes. Read() gives one byte (0..255) or -1 at the end, and reads of a byte
	/// array return -1 at the end, as in Java. Write(int) writes the low byte of the value. A
	/// derived stream overrides what it supports; the rest throws NotSupportedException.
	/// </summary>
	internal abstract class CoreStream : Stream {
		/// <summary>
		/// The stream the data finally comes from or goes to (a FileStream for a file); the stream
		/// itself when it wraps none.
		/// </summary>
		public virtual Stream BaseStream {
			get { return this; }
		}

		public virtual int Read() {
			byte[] b = new byte[1];
			return Read(b, 0, 1) > 0 ? b[0] : -1;
		}

		public virtual int Read(byte[] b) {
			return Read(b, 0, b.Length);
		}

		public override int Read(byte[] buffer, int offset, int count) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Reads and drops up to n bytes; returns how many were dropped.
		/// </summary>
		public virtual long Skip(long n) {
			long skipped = 0;
			while (skipped < n && Read() != -1) {
				skipped++;
			}
			return skipped;
		}

		/// <summary>
		/// Bytes that can be read without blocking.
		/// </summary>
		public virtual int Available() {
			return 0;
		}

		public virtual bool MarkSupported() {
			return false;
		}

		public virtual void Write(int b) {
			throw new NotSupportedException();
		}

		public virtual void Write(byte[] b) {
			Write(b, 0, b.Length);
		}

		public override void Write(byte[] buffer, int offset, int count) {
			throw new NotSupportedException();
		}

		public virtual void Write(String s) {
			Write(Converter.GetPlatformBytes(s));
		}

		public virtual void Write(long l) {
			Write((int)l);
		}

		public virtual void Write(char c) {
			Write((int)c);
		}

		public override void Flush() {
		}

		public override bool CanRead {
			get { return false; }
		}

		public override bool CanWrite {
			get { return false; }
		}

		public override bool CanSeek {
			get { return false; }
		}

		public override long Length {
			get { throw new NotSupportedException(); }
		}

		public override long Position {
			get { throw new NotSupportedException(); }
			set { throw new NotSupportedException(); }
		}

		public override long Seek(long offset, SeekOrigin origin) {
			throw new NotSupportedException();
		}

		public override void SetLength(long value) {
			throw new NotSupportedException();
		}
	}
}
