/*
 * Exposes a .NET Stream as shell content for IPC. Construction registers the instance with
 * IpcCookie, and Dispose unregisters it; Dispose also disposes the wrapped stream, but only when
 * requested.
 */
using System;
using System.IO;
using callback.ZenteVan.Core.WindowsShell;
// ReSharper disable UnusedParameter.Global
// ReSharper disable UnusedMemberInSuper.Global

namespace callback.ZenteVan.Core.Ipc
{
    internal sealed class IpcStream : ShellContent, IDisposable
    {
        /// <summary>
        /// 1024 * 1016 = 1,040,384 bytes.
        /// </summary>
        public const int DEFAULT_BUFFER_SIZE = 1024 * 1016;
        internal readonly IpcCookie _ipcCookie;
        private readonly bool _dispose;
        private readonly Stream _stream;

        public IpcStream(Stream stream, bool dispose)
        {
            _ipcCookie = IpcCookie.Create(this);
            _stream = stream;
            _dispose = dispose;
        }

        public override STGTY Type => STGTY.STGTY_STREAM;

        public override STGM Mode => STGM.STGM_DIRECT;

        public override long Length
        {
            get
            {
                try
                {
                    // A stream that cannot report its length throws, for example a non-seekable
                    // stream throwing NotSupportedException; that case reports 0.
                    return _stream.Length;
                }
                catch
                {
                    return 0;
                }
            }
        }

        public override int Read(byte[] array, int count)
        {
            // Always fills array from index 0. The return value may be less than count, and is 0
            // at the end of the stream.
            return _stream.Read(array, 0, count);
        }

        public override long? Seek(long offset, SeekOrigin origin)
        {
            return _stream.Seek(offset, origin);
        }

        public void Dispose()
        {
            if (_dispose)
            {
                _stream?.Dispose();
            }

            IpcCookie.Remove(_ipcCookie);
        }

        public override Stream GetContentStream()
        {
            return _stream;
        }
    }
}
