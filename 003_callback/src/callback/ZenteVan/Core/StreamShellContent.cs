/*
 * Supplies shell content backed by streams. WebCacheShellContent downloads its URL through a web
 * file cache on first use of any property or read, opens the cached file for reading and keeps
 * that stream until disposed. WebFileShellContent opens a web response stream at construction and
 * hands it to StreamShellContent. StreamShellContent forwards length, seek and read calls to
 * whatever stream it was given and reports its type as a stream.
 */
using System;
using System.IO;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{
    public class WebCacheShellContent : ShellContent, IDisposable
    {
        private readonly Utilities.WebFileCache _cache;
        private string _filePath;
        private FileStream _stream;
        private bool _disposedValue;

        /// <summary>
        /// Only the cache is checked for null; the URL is stored as given and is first used when
        /// the download happens.
        /// </summary>
        public WebCacheShellContent(Utilities.WebFileCache cache, string url, Utilities.WebFileCacheRequestOptions downloadOptions = null)
        {
            if (cache == null)
            {
                throw new ArgumentNullException(nameof(cache));
            }

            this._cache = cache;
            this.Url = url;
            this.DownloadOptions = downloadOptions;
        }

        public string Url { get; }

        public Utilities.WebFileCacheRequestOptions DownloadOptions { get; set; }

        /// <summary>
        /// Forces the download first, then reads the modification time from the cache's record, or
        /// returns DateTime.MinValue when the cache has none.
        /// </summary>
        public override DateTime LastWriteTime
        {
            get
            {
                GetStream();

                var info = _cache.GetDownloadedFileInfo(Url);
                if (info != null)
                {
                    return info.LastModified;
                }
                else
                {
                    return DateTime.MinValue;
                }
            }
        }

        public override DateTime LastAccessTime
        {
            get
            {
                GetStream();

                if (_filePath != null && Utilities.IOUtilities.FileExists(_filePath))
                {
                    var info = new FileInfo(_filePath);
                    return info.LastAccessTime;
                }
                else
                {
                    return DateTime.MinValue;
                }
            }
        }

        /// <summary>
        /// Mirrors LastWriteTime, so reading it also triggers the download.
        /// </summary>
        public override DateTime CreationTime
        {
            get
            {
                return LastWriteTime;
            }
        }

        public override long Length
        {
            get
            {
                GetStream();

                return _stream?.Length ?? 0;
            }
        }

        /// <summary>
        /// The first call downloads and opens the file; later calls return the same stream, so its
        /// position carries over between Read and Seek. FileShare.ReadWrite lets other handles keep
        /// reading and writing the cached file meanwhile. If the download or open throws, _stream
        /// stays null and the next call tries again.
        /// </summary>
        protected virtual Stream GetStream()
        {
            if (_stream != null)
            {
                return _stream;
            }

            _filePath = _cache.Download(Url, DownloadOptions);
            _stream = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return _stream;
        }

        public override Stream GetContentStream()
        {
            return GetStream();
        }

        /// <summary>
        /// Always fills the array from index 0, reading at most count bytes from the stream's
        /// current position.
        /// </summary>
        public override int Read(byte[] array, int count)
        {
            if (GetStream() == null)
            {
                return 0;
            }

            return _stream.Read(array, 0, count);
        }

        public override long? Seek(long offset, SeekOrigin origin)
        {
            if (GetStream() == null)
            {
                return null;
            }

            return _stream.Seek(offset, origin);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Exchange takes the stream and clears the field in one step, so at most one
                    // caller disposes it.
                    var stream = System.Threading.Interlocked.Exchange(ref _stream, value: null);
                    stream?.Dispose();
                }

                // On the finalizer path only this flag is set; the managed stream is left to its
                // own finalization.
                _disposedValue = true;
            }
        }

        ~WebCacheShellContent()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public class WebFileShellContent : StreamShellContent
    {
        /// <summary>
        /// WebClient.OpenRead sends the request during construction. Response streams usually can't
        /// report Length or seek, so pass length when it is known, because Length otherwise asks
        /// the stream.
        /// </summary>
        public WebFileShellContent(string url, long? length = null) 
            : base(new System.Net.WebClient().OpenRead(url), length)
        {
        }
    }

    public class StreamShellContent : ShellContent
    {
        private readonly long? _length;

        public StreamShellContent(Stream stream, long? length = null)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            this.Stream = stream;
            _length = length;
        }

        public Stream Stream { get; }

        public override long Length
        {
            get
            {
                if (_length != null)
                {
                    return _length.Value;
                }

                return this.Stream.Length;
            }
        }

        public override STGTY Type
        {
            get
            {
                return STGTY.STGTY_STREAM;
            }
        }

        /// <summary>
        /// Disposes the stream passed to the constructor, so this object owns that stream.
        /// </summary>
        public void Dispose()
        {
            this.Stream.Dispose();
        }

        public override long? Seek(long offset, SeekOrigin origin)
        {
            return this.Stream.Seek(offset, origin);
        }

        public override int Read(byte[] array, int count)
        {
            return this.Stream.Read(array, 0, count);
        }

        public override Stream GetContentStream()
        {
            return this.Stream;
        }
    }
}
