using System;
using System.IO;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// The content of a shell item as a stream the shell proxy reads through the IPC stream
    /// calls (init, stat, seek, read). Derived classes supply the data; the statistics default
    /// to an unnamed, read-only stream with no dates.
    /// </summary>
    public abstract class ShellContent
    {
        /// <summary>
        /// Gets or sets the name reported in the stream statistics.
        /// </summary>
        public virtual string Name { get; set; }

        public abstract long Length { get; }

        public virtual DateTime CreationTime => DateTime.MinValue;

        public virtual DateTime LastWriteTime => DateTime.MinValue;

        public virtual DateTime LastAccessTime => DateTime.MinValue;

        public virtual STGTY Type => STGTY.STGTY_STREAM;

        /// <summary>
        /// Gets the access mode; the default, 0, is STGM_READ.
        /// </summary>
        public virtual STGM Mode => default;

        public virtual Guid Clsid => Guid.Empty;

        public virtual int LocksSupported => 0;

        public virtual int StateBits => 0;

        /// <summary>
        /// Reads up to <paramref name="count"/> bytes into <paramref name="array"/> from index 0
        /// and returns the number of bytes read.
        /// </summary>
        public abstract int Read(byte[] array, int count);

        /// <summary>
        /// Moves the read position and returns the new one, or null when it is not known.
        /// </summary>
        public abstract long? Seek(long offset, SeekOrigin origin);

        /// <summary>
        /// Gets the content as a .NET stream, or null when the content has none.
        /// </summary>
        public virtual Stream GetContentStream() => null;
    }
}
