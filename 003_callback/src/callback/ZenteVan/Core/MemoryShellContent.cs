using System;
using System.IO;
using System.Text;

namespace callback.ZenteVan.Core
{
	/// <summary>Represents a shell content that holds its content and metadata data in memory.</summary>
	/// <remarks>
	/// <para>Use the <strong>MemoryShellContent</strong> class to create an in-memory shell content which can be seeked to any position and read to any loaded extent.</para>
	/// </remarks>
	/// <example>
	/// <code lang="CS">
	/// <![CDATA[
	/// // let onContent be the event handler,
	/// // content be the ShellContentEventArgs
	/// var data = Encoding.UTF8.GetBytes("Hello world!");
	/// content.EventState = new MemoryShellContent(data);
	/// ]]>
	/// </code>
	/// </example>
	public class MemoryShellContent : ShellContent, IDisposable
	{
		/// <summary>
		/// The stream is the whole content: Length, Seek, Read and GetContentStream all go straight
		/// to it, so its position is shared by every caller.
		/// </summary>
		private readonly Stream _stream;
		#region Constructors

		/// <summary>Initializes a new instance of the <see cref="MemoryShellContent"/> class using a specified text string.</summary>
		/// <param name="text">The text used to initialize the class.</param>
		/// <remarks>If <paramref name="text"/> is <see langword="null"/>, a new memory stream will be created.</remarks>
		/// <seealso cref="Length"/>
		public MemoryShellContent(string text) : this(text, null)
		{
		}

		/// <summary>Initializes a new instance of the <see cref="MemoryShellContent"/> class using a specified text string and encoding.</summary>
		/// <param name="text">The text used to initialize the class.</param>
		/// <param name="encoding">The encoding used to encode the <paramref name="text"/>. The default value is <see cref="Encoding.Default"/>.</param>
		/// <remarks>If <paramref name="text"/> is <see langword="null"/>, a new memory stream will be created.</remarks>
		/// <seealso cref="Length"/>
		public MemoryShellContent(string text, Encoding encoding)
		{
			// A null encoding falls back to Encoding.Default, which differs between .NET Framework
			// (the system ANSI code page) and .NET Core (UTF-8), so the same text can give
			// different bytes.
			if (encoding == null)
				encoding = Encoding.Default;

			// Null and empty text both give an empty, growable stream rather than a fixed-size one
			// over a zero-length array.
			if (string.IsNullOrEmpty(text))
				_stream = new MemoryStream();
			else
				_stream = new MemoryStream(encoding.GetBytes(text));
		}

		/// <summary>Initializes a new instance of the <see cref="MemoryShellContent"/> class using a specified byte array.</summary>
		/// <param name="bytes">The bytes used to initialize the class.</param>
		/// <remarks>If <paramref name="bytes"/> is <see langword="null"/>, a new memory stream will be created.</remarks>
		/// <seealso cref="Length"/>
		public MemoryShellContent(byte[] bytes)
		{
			// A byte array is wrapped, not copied, so later changes to the array show through; the
			// wrapping stream cannot grow beyond its length.
			_stream = bytes != null ? new MemoryStream(bytes) : new MemoryStream();
		}

		/// <summary>Initializes a new instance of the <see cref="MemoryShellContent"/> class using a specified stream.</summary>
		/// <param name="stream">The stream used to initialize the class.</param>
		/// <exception cref="ArgumentNullException"><paramref name="stream"/> is <see langword="null"/>.</exception>
		/// <seealso cref="Length"/>
		public MemoryShellContent(Stream stream)
		{
			// A caller-supplied stream is kept as is and disposed with this object, so the caller
			// gives up ownership of it.
			if (stream == null) throw new ArgumentNullException("stream");
			_stream = stream;
		}
		#endregion

		/// <summary>Gets the length of the stream acting as the shell content.</summary>
		public override long Length => _stream.Length;

		/// <summary>Gets the type of data where the shell content can be stored.</summary>
		public override WindowsShell.STGTY Type => WindowsShell.STGTY.STGTY_STREAM;

		/// <summary>Sets the current position of this stream to the given value.</summary>
		/// <param name="offset">The point relative to <paramref name="origin"/> from which to begin seeking.</param>
		/// <param name="origin">Specifies the beginning, the end, or the current position as a reference point for <paramref name="offset"/>, using a value of type <see cref="System.IO.SeekOrigin"/>.</param>
		/// <returns>The new position within the current stream.</returns>
		/// <exception cref="System.IO.IOException">An I/O error occurs.</exception>
		/// <exception cref="System.NotSupportedException">The stream does not support seeking, such as if the stream is constructed from a pipe or console output.</exception>
		/// <exception cref="System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
		public override long? Seek(long offset, SeekOrigin origin)
		{
			// The result is never null here; the nullable return belongs to the base signature.
			return _stream.Seek(offset, origin);
		}

		/// <summary>Reads a sequence of bytes from the current stream and advances the current position within this stream by the number of bytes read.</summary>
		/// <param name="array">An array of bytes. This method copies up to <paramref name="count"/> bytes from the current stream into this buffer.</param>
		/// <param name="count">The number of bytes to be read from the current stream.</param>
		/// <returns>The total number of bytes read into the buffer. This can be less than the number of bytes requested if that many bytes are not currently available, or zero (0) if the end of the stream has been reached.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="array"/> is <see langword="null"/>.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException"><paramref name="count"/> is negative.</exception>
		/// <exception cref="System.ObjectDisposedException">Methods were called after the stream was closed.</exception>
		/// <exception cref="System.NotSupportedException">The stream does not support reading.</exception>
		public override int Read(byte[] array, int count)
		{
			// Reads always land at offset 0 of the array and continue from the stream's current
			// position.
			return _stream.Read(array, 0, count);
		}

		/// <summary>When overridden in a derived class, gets a stream that is equivalent to this instance.</summary>
		/// <returns>The stream holding the content.</returns>
		public override Stream GetContentStream()
		{
			// The same stream instance is returned, not a copy; seeking or reading it moves the
			// position used by Read.
			return _stream;
		}

		#region IDisposable Support

		/// <summary>
		/// Guards against disposing the stream twice when Dispose is called more than once.
		/// </summary>
		private bool _disposedValue = false; // To detect redundant calls

		/// <summary>Releases the unmanaged resources used by the <see cref="MemoryShellContent"/> and optionally releases the managed resources.</summary>
		/// <param name="disposing"><see langword="true"/> to release both
		/// managed and unmanaged resources; <see langword="false"/> to
		/// release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposedValue)
			{
				// The stream is managed, so it is touched only on an explicit Dispose and never
				// from the finalizer.
				if (disposing)
				{
					_stream.Dispose();
				}

				_disposedValue = true;
			}
		}

		/// <summary>Finalizes an instance of the <see cref="MemoryShellContent"/> class.</summary>
		~MemoryShellContent()
		{
			// The finalizer passes false, so the stream is left to its own finalization.
			Dispose(false);
		}

		/// <summary>Releases all resources used by the <see cref="MemoryShellContent"/>.</summary>
		public void Dispose()
		{
			Dispose(true);
			// After an explicit Dispose there is nothing left for the finalizer to do.
			GC.SuppressFinalize(this);
		}

		#endregion // IDisposable Support
	}
}
