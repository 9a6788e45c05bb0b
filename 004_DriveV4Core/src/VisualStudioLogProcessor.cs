/*
 * ZLogger processor that formats each entry on the posting thread and writes it with
 * Trace.WriteLine, so output reaches trace listeners such as a debugger's output window; nothing
 * is queued, so DisposeAsync has nothing to flush.
 */
#pragma warning disable IDE0055
using System.Buffers;
using System.Diagnostics;
using System.Text;
using ZLogger;

namespace DriveV4.Core;

public class VisualStudioLogProcessor(ZLoggerOptions options) : IAsyncLogProcessor
{
    readonly IZLoggerFormatter _formatter = options.CreateFormatter();
    /// <summary>
    /// Thread-static and reused across calls and instances on the same thread, so entries posted
    /// concurrently each use their own buffer.
    /// </summary>
    [ThreadStatic]
    static ArrayBufferWriter<byte>? _bufferWriter;

    public ValueTask DisposeAsync()
    {
        return ValueTask.CompletedTask;
    }

    public void Post(IZLoggerEntry log)
    {
        Trace.WriteLine(FormatToString(log, _formatter));
        // Return hands the pooled entry back to ZLogger, so it must come after formatting; a
        // formatting failure still reaches this line because FormatToString catches it.
        log.Return();
    }

    static string FormatToString(IZLoggerEntry entry, IZLoggerFormatter formatter)
    {
        try
        {
            _bufferWriter ??= new ArrayBufferWriter<byte>();
            // Clear drops bytes left from the previous entry on this thread.
            _bufferWriter.Clear();
            formatter.FormatLogEntry(_bufferWriter, entry);

            return Encoding.UTF8.GetString(_bufferWriter.WrittenMemory.Span);
        }
        catch (Exception ex)
        {
            return "Error formatting log entry: " + ex.Message;
        }
    }
}
