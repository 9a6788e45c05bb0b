using System;
using System.IO;
using System.Runtime.InteropServices;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// A .NET stream over a COM IStream. Disposing the stream does not release the IStream,
    /// which stays owned by whoever handed it over.
    /// </summary>
    public sealed class StreamOnIStream : Stream
    {
        private const int STATFLAG_NONAME = 1;
        private const int STGM_WRITE = 0x1;
        private const int STGM_READWRITE = 0x2;

        private readonly IStream _stream;
        private readonly Lazy<int> _mode;
        /// <summary>
        /// One 8-byte cell that Read and Seek share for their results, so calls on one instance
        /// must not overlap.
        /// </summary>
        private IntPtr _result;

        public StreamOnIStream(IStream stream)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
            _mode = new Lazy<int>(GetMode);
            // Receives the counts and positions the IStream methods write back.
            _result = Marshal.AllocCoTaskMem(sizeof(long));
        }

        /// <summary>
        /// The access bits of the stream; a stream that cannot report them counts as read-write.
        /// </summary>
        private int GetMode()
        {
            try
            {
                _stream.Stat(out var stat, STATFLAG_NONAME);
                // Only the low two bits are access: 0 is read, STGM_WRITE is write-only and
                // STGM_READWRITE is both. Sharing and other flags are masked off.
                return stat.grfMode & 0x3;
            }
            catch (Exception e) when (e is COMException || e is NotImplementedException)
            {
                return STGM_READWRITE;
            }
        }

        public override bool CanRead => _mode.Value != STGM_WRITE;

        public override bool CanSeek => true;

        public override bool CanWrite => (_mode.Value & (STGM_WRITE | STGM_READWRITE)) != 0;

        public override long Length
        {
            get
            {
                // STATFLAG_NONAME skips allocating the name. Length asks the stream again on every
                // call.
                _stream.Stat(out var stat, STATFLAG_NONAME);
                return stat.cbSize;
            }
        }

        public override long Position
        {
            get => Seek(0, SeekOrigin.Current);
            set => Seek(value, SeekOrigin.Begin);
        }

        public override void Flush()
        {
            // 0 is STGC_DEFAULT.
            _stream.Commit(0);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            ValidateBufferArguments(buffer, offset, count);
            // IStream.Read fills from the start of the array, so a nonzero offset needs a
            // temporary buffer and a copy. With offset 0 the caller's buffer is used directly.
            var target = offset == 0 ? buffer : new byte[count];
            _stream.Read(target, count, _result);
            // IStream.Read writes a 32-bit count; 0 means the end of the stream.
            var read = Marshal.ReadInt32(_result);
            if (target != buffer)
                Buffer.BlockCopy(target, 0, buffer, offset, read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            ValidateBufferArguments(buffer, offset, count);
            var source = buffer;
            if (offset != 0)
            {
                source = new byte[count];
                Buffer.BlockCopy(buffer, offset, source, 0, count);
            }
            // No written count is requested.
            _stream.Write(source, count, IntPtr.Zero);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            // SeekOrigin has the values of STREAM_SEEK_SET, _CUR and _END.
            _stream.Seek(offset, (int)origin, _result);
            // The new position comes back as a 64-bit value in the shared cell.
            return Marshal.ReadInt64(_result);
        }

        public override void SetLength(long value)
        {
            _stream.SetSize(value);
        }

        protected override void Dispose(bool disposing)
        {
            // The field is cleared before freeing, so a second Dispose frees nothing.
            var result = _result;
            _result = IntPtr.Zero;
            if (result != IntPtr.Zero)
                Marshal.FreeCoTaskMem(result);
            base.Dispose(disposing);
        }
    }
}
