/*
 * Settable holder describing one open of a file: path, open type, process name, two timestamps and
 * optional file and handle contexts.
 */
namespace DriveV4.Core;

public class FileOpenProcess(
  string path,
  FileOpenType openType,
  long driveTimestamp,
  long? fileContext,
  long? handleContext,
  long timeStamp,
  string processName)
{
    public string Path { get; set; } = path;

    public FileOpenType OpenType { get; set; } = openType;

    public long DriveTimestamp { get; set; } = driveTimestamp;

    /// <summary>
    /// Null when no file context applies.
    /// </summary>
    public long? FileContext { get; set; } = fileContext;

    public long? HandleContext { get; set; } = handleContext;

    public long TimeStamp { get; set; } = timeStamp;

    public string ProcessName { get; set; } = processName;
}
