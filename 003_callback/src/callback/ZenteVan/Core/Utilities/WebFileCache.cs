using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// Options of a <see cref="WebFileCache"/> download.
    /// </summary>
    public class WebFileCacheRequestOptions
    {
    }

    /// <summary>
    /// A file the <see cref="WebFileCache"/> holds for a URL.
    /// </summary>
    public sealed class WebFileCacheEntry
    {
        internal WebFileCacheEntry(string filePath)
        {
            FilePath = filePath;
            LastModified = File.GetLastWriteTime(filePath);
        }

        public string FilePath { get; }

        /// <summary>
        /// Gets the last modification date the server gave for the file, or the download date
        /// when it gave none.
        /// </summary>
        public DateTime LastModified { get; }
    }

    /// <summary>
    /// Downloads files from the web into a local directory, once per URL. A file's last write
    /// time is set to the server's Last-Modified date.
    /// </summary>
    public class WebFileCache
    {
        private static readonly HttpClient _client = new HttpClient();
        private readonly object _lock = new object();

        public WebFileCache(string directoryPath)
        {
            DirectoryPath = directoryPath ?? throw new ArgumentNullException(nameof(directoryPath));
        }

        public string DirectoryPath { get; }

        public virtual ILogger Logger { get; set; }

        /// <summary>
        /// Gets the local path of the URL's file, downloading it when the cache does not hold it
        /// yet.
        /// </summary>
        public virtual string Download(string url, WebFileCacheRequestOptions options = null)
        {
            if (url == null)
                throw new ArgumentNullException(nameof(url));

            var path = GetFilePath(url);
            lock (_lock)
            {
                if (File.Exists(path))
                    return path;

                Logger?.Log(TraceLevel.Verbose, "Downloading '" + url + "' to '" + path + "'.");
                Directory.CreateDirectory(DirectoryPath);
                var temp = path + ".tmp";
                using (var response = _client.Send(new HttpRequestMessage(HttpMethod.Get, url)))
                {
                    response.EnsureSuccessStatusCode();
                    using (var file = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        response.Content.ReadAsStream().CopyTo(file);
                    }
                    var lastModified = response.Content.Headers.LastModified;
                    if (lastModified.HasValue)
                        File.SetLastWriteTimeUtc(temp, lastModified.Value.UtcDateTime);
                }
                File.Move(temp, path, true);
                return path;
            }
        }

        /// <summary>
        /// Gets the cached file of the URL, or null when it was not downloaded.
        /// </summary>
        public virtual WebFileCacheEntry GetDownloadedFileInfo(string url)
        {
            if (url == null)
                throw new ArgumentNullException(nameof(url));

            var path = GetFilePath(url);
            return File.Exists(path) ? new WebFileCacheEntry(path) : null;
        }

        /// <summary>
        /// The file name is a hash of the URL, keeping the extension of the URL's path so the
        /// shell can tell the file type.
        /// </summary>
        private string GetFilePath(string url)
        {
            var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url)));
            var extension = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? IOUtilities.PathGetExtension(uri.AbsolutePath.Replace('/', '\\')) : null;
            if (extension != null && !IOUtilities.PathIsValidFileName(extension))
                extension = null;
            return Path.Combine(DirectoryPath, hash + extension);
        }
    }
}
