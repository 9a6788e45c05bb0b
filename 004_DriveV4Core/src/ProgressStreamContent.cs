/*
 * Streams an upload body in fixed-size chunks and reports each chunk's byte count through
 * IProgress. SynchronousProgress runs its handler at once on the reporting thread, unlike
 * Progress<T>, which posts to a captured context.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace DriveV4.Core;

public sealed class SynchronousProgress<T> : IProgress<T>
{
    private Action<T> handler;

    public SynchronousProgress(Action<T> handler)
    {
        this.handler = handler;
    }

    public void Report(T value) => handler(value);
}

public class ProgressStreamContent : HttpContent
{
    public ProgressStreamContent(Stream content, int bufferSize, IProgress<int> progress = null)
    {
        _content = content;
        _bufferSize = bufferSize;
        _progress = progress;
        // Length is read once here, so a stream without Length support throws at construction.
        _contentLength = _content.Length;
    }

    private Stream _content;
    private int _bufferSize;
    private IProgress<int> _progress;
    private readonly long _contentLength;

    protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
    {
        var buffer = new byte[_bufferSize];
        int bytesRead;
        while ((bytesRead = await _content.ReadAsync(buffer, 0, buffer.Length)) > 0)
        {
            await stream.WriteAsync(buffer, 0, bytesRead);
            // Reports the chunk size, not a running total: 10,000 bytes with a 4096 buffer reports
            // 4096, 4096, then 1808.
            _progress?.Report(bytesRead);
        }
    }

    protected override bool TryComputeLength(out long length)
    {
        length = _contentLength;
        return true;
    }
}

/// <summary>
/// A plain snapshot of total size, bytes sent and time.
/// </summary>
public struct StreamProgress
{
    public long ContentLength;
    public long BytesTransferred;
    public DateTime Timestamp;

    public StreamProgress(long contentLength, long bytesTransferred, DateTime timestamp)
    {
        ContentLength = contentLength;
        BytesTransferred = bytesTransferred;
        Timestamp = timestamp;
    }
}
