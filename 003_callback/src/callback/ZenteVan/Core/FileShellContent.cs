/*
 * Exposes a file on disk as ShellContent. Metadata comes from a FileInfo made in the constructor.
 * The read stream is opened lazily on the first Read, Seek or GetContentStream call and is then
 * shared by all three. Dispose closes that stream only if it was ever opened.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public class FileShellContent : ShellContent, IDisposable
    {
        /// <summary>
        /// One stream per instance; OpenRead is virtual, so a subclass can supply another stream
        /// source.
        /// </summary>
        private readonly Lazy<Stream> _stream;
        private String? _name;
        private Boolean _disposedValue;

        public FileShellContent(String filePath)
        {
            if (filePath is null)
                throw new ArgumentNullException(nameof(filePath));
            
            Info = new FileInfo(filePath);
            _stream = new Lazy<Stream>(OpenRead);
        }

        public FileInfo Info { get; }

        protected virtual Stream OpenRead()
        {
            return File.OpenRead(Info.FullName);
        }

        protected virtual Stream Stream => _stream.Value;

        public override String Name
        {
            // An assigned name overrides the file name, and assigning null restores Info.Name.
            get => _name is null ? Info.Name : _name;
            set => _name = value;
        }
        public override Int64 Length => Info.Length;
        public override DateTime CreationTime => Info.CreationTime;
        public override DateTime LastWriteTime => Info.LastWriteTime;
        public override DateTime LastAccessTime => Info.LastAccessTime;
        public override STGTY Type => STGTY.STGTY_STREAM;
        public override Int32 Read(Byte[] array, Int32 count) => Stream.Read(array, 0, count);
        public override Int64? Seek(Int64 offset, SeekOrigin origin) => Stream.Seek(offset, origin);
        public override String ToString() => Info.FullName;
        /// <summary>
        /// Returns the same shared stream used by Read and Seek. Reading through it moves their
        /// position, and disposing this object closes it.
        /// </summary>
        public override Stream GetContentStream() => Stream;

        protected virtual void Dispose(Boolean disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    if (_stream.IsValueCreated)
                        _stream.Value?.Dispose();
                }

                _disposedValue = true;
            }
        }

        ~FileShellContent()
        {
            // The finalizer passes false, which only marks the object disposed and leaves the
            // stream untouched.
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

    }

}
