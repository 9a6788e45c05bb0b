/*
 * Keeps stream content in 64 KiB arrays held in a list, and adds arrays as writes or SetLength
 * need more room. Read and Write turn the long position into a chunk index (position / ChunkSize)
 * and an offset inside that chunk (position % ChunkSize). Each step copies no further than the end
 * of the chunk, so one call can span several chunks. The position may lie past the length, and
 * bytes in any gap read as zeros. Chunks are never removed, so shrinking frees no memory.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// An in-memory stream kept as a list of fixed-size chunks, so a large content does not need
    /// one large contiguous buffer while it is written.
    /// </summary>
    public sealed class ChunkedMemoryStream : Stream
    {
        private const int ChunkSize = 64 * 1024;

        private readonly List<byte[]> _chunks = new List<byte[]>();
        private long _length;
        private long _position;

        public override bool CanRead => true;

        public override bool CanSeek => true;

        public override bool CanWrite => true;

        public override long Length => _length;

        public override long Position
        {
            get => _position;
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException(nameof(value));
                _position = value;
            }
        }

        public override void Flush()
        {
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            ValidateBufferArguments(buffer, offset, count);
            // Counts the bytes from the position to the end and caps them at count. A position at
            // or past the length gives 0 and leaves the position unchanged.
            var read = (int)Math.Max(0, Math.Min(count, _length - _position));
            for (var done = 0; done < read;)
            {
                var chunkOffset = (int)(_position % ChunkSize);
                // For example, position 70000 is chunk 1 at offset 4464, so at most 61072 bytes
                // are copied before the loop moves into chunk 2.
                var n = Math.Min(read - done, ChunkSize - chunkOffset);
                Buffer.BlockCopy(_chunks[(int)(_position / ChunkSize)], chunkOffset, buffer, offset + done, n);
                done += n;
                _position += n;
            }
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            ValidateBufferArguments(buffer, offset, count);
            // Allocates every chunk up to position + count first, so the loop can index chunks
            // without checking.
            EnsureCapacity(_position + count);
            for (var done = 0; done < count;)
            {
                var chunkOffset = (int)(_position % ChunkSize);
                var n = Math.Min(count - done, ChunkSize - chunkOffset);
                Buffer.BlockCopy(buffer, offset + done, _chunks[(int)(_position / ChunkSize)], chunkOffset, n);
                done += n;
                _position += n;
            }
            // A write that stays inside the existing content leaves the length as it is. Only
            // writing past the end extends it.
            _length = Math.Max(_length, _position);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            var position = origin switch
            {
                SeekOrigin.Begin => offset,
                SeekOrigin.Current => _position + offset,
                SeekOrigin.End => _length + offset,
                _ => throw new ArgumentOutOfRangeException(nameof(origin))
            };
            // Goes through the setter, so a negative result throws before the position changes.
            Position = position;
            return position;
        }

        public override void SetLength(long value)
        {
            if (value < 0)
                throw new ArgumentOutOfRangeException(nameof(value));

            // When the stream grows, this only allocates chunks, because value is not below the
            // old length and nothing is cleared.
            EnsureCapacity(value);
            // Bytes past a shortened end are cleared, so growing again reads zeros.
            for (var p = value; p < _length;)
            {
                var chunkOffset = (int)(p % ChunkSize);
                var n = (int)Math.Min(_length - p, ChunkSize - chunkOffset);
                Array.Clear(_chunks[(int)(p / ChunkSize)], chunkOffset, n);
                p += n;
            }
            _length = value;
        }

        /// <summary>
        /// Copies the whole content into one array.
        /// </summary>
        public byte[] ToArray()
        {
            var bytes = new byte[_length];
            for (long p = 0; p < _length; p += ChunkSize)
            {
                Buffer.BlockCopy(_chunks[(int)(p / ChunkSize)], 0, bytes, (int)p, (int)Math.Min(ChunkSize, _length - p));
            }
            return bytes;
        }

        private void EnsureCapacity(long length)
        {
            // Rounds up to whole chunks: a length of 65537 needs two chunks, and a length of 0
            // needs none.
            while ((long)_chunks.Count * ChunkSize < length)
            {
                _chunks.Add(new byte[ChunkSize]);
            }
        }
    }
}
