namespace DriveV4.Core;

using Microsoft.Extensions.Logging;
using System.Text.Encodings.Web;
using System.Text.Json;
using ZLogger;

/// <summary>
/// Builds structured log entries for a specific operation using the underlying <see cref="ILogger"/> instance.
/// </summary>
public class LogBuilder
{
    /// <summary>
    /// Relaxed escaping keeps non-ASCII text and characters such as '&lt;' readable in the log,
    /// which is fine because the output is never embedded in HTML.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    private ILogger _logger;

    /// <summary>
    /// Gets the exception associated with the log entry, if any.
    /// </summary>
    public Exception? Exception { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the log entry represents an error.
    /// </summary>
    public bool IsError { get; private set; }

    /// <summary>
    /// Indentation applied per component line (kept short for compact logs).
    /// </summary>
    private string _indent;

    /// <summary>Lazy backing so empty logs (skipped operations) allocate nothing.</summary>
    private readonly Lazy<System.Text.StringBuilder> _builder;

    /// <summary>
    /// Initializes a new instance of the <see cref="LogBuilder"/> class.
    /// </summary>
    /// <param name="logger">Target logger.</param>
    /// <param name="operationName">Name of the logical operation (first header line).</param>
    /// <param name="indent">Indent string used for nested content (default two spaces).</param>
    public LogBuilder(ILogger logger, string operationName, string indent = "  ")
    {
        this._logger = logger;
        this._indent = indent;
        // The header line is added only on the first append, so a builder that was never written
        // to returns null from Build.
        _builder = new Lazy<System.Text.StringBuilder>(() =>
            new System.Text.StringBuilder($"[{operationName}]" + Environment.NewLine));
    }

    /// <summary>
    /// Appends a raw message line to the output.
    /// Use this for descriptive or textual information.
    /// </summary>
    /// <param name="message">Text to include in the log.</param>
    public void LogMessage(string message)
    {
        _builder.Value.AppendLine($"{_indent}{message}");
    }

    /// <summary>
    /// Serializes <paramref name="obj"/> as JSON and appends it (only when Debug logging is enabled).
    /// </summary>
    public void LogJson<T>(T obj, string? prefix = null)
    {
        // Returning early skips serialization cost when the Debug output would be dropped anyway.
        if (!_logger.IsEnabled(LogLevel.Debug)) return;

        string json = (obj is null) ? "null" : JsonSerializer.Serialize(obj, Options);
        // Without a prefix the line uses a fixed two-space indent rather than _indent.
        _builder.Value.AppendLine(prefix is null ? $"  {json}" : $"{_indent}{prefix}:{json}");
    }

    /// <summary>
    /// Appends a free-form detail message (only when Debug logging is enabled).
    /// </summary>
    public void LogDetail(string message, string? prefix = null)
    {
        if (!_logger.IsEnabled(LogLevel.Debug)) return;

        _builder.Value.AppendLine(prefix is null ? $"{_indent}{message}" : $"{_indent}{prefix}:{message}");
    }

    /// <summary>
    /// Records an error message and marks the builder as being in an error state.
    /// </summary>
    /// <param name="errorMessage">Error description to log.</param>
    public void LogError(string errorMessage)
    {
        IsError = true;
        _builder.Value.AppendLine($"{_indent}{errorMessage}");
    }

    /// <summary>
    /// Appends the exception message and stores the exception within the builder.
    /// </summary>
    /// <param name="ex">Exception instance to log.</param>
    public void LogException(Exception ex)
    {
        _builder.Value.AppendLine($"{_indent}{ex.Message}");
        // Only the latest exception is kept; an earlier one is overwritten.
        Exception = ex;
    }

    /// <summary>
    /// Clears all accumulated log entries in the current builder.
    /// </summary>
    public void Clear()
    {
        // This also removes the header line, and it creates the builder if it did not exist yet.
        _builder.Value.Clear();
    }

    /// <summary>
    /// Returns complete log message.
    /// </summary>
    /// <returns>
    /// The full text content of the log builder, or <see langword="null"/> if no log entries exist.
    /// </returns>
    public string? Build()
    {
        if (!_builder.IsValueCreated) return null;

        // Removes the final newline from AppendLine. It assumes the text ends in one, so each call
        // cuts off more.
        if (_builder.Value.Length >= Environment.NewLine.Length)
            _builder.Value.Length -= Environment.NewLine.Length;

        return _builder.Value.ToString();
    }
}
