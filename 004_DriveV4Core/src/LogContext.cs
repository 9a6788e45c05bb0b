namespace DriveV4.Core;

using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using ZLogger;

/// <summary>
/// Factory interface for creating <see cref="LogContext"/> instances bound to an <see cref="ILoggerFactory"/>.
/// </summary>
public interface ILogContextFactory
{
    #region Members

    /// <summary>
    /// Creates a new <see cref="LogContext"/> for the specified operation name.
    /// </summary>
    /// <param name="operationName">Name of the operation initiating the log context.</param>
    /// <returns>A new <see cref="LogContext"/> instance.</returns>
    LogContext Create([CallerMemberName] string operationName = "");

    #endregion
}

/// <summary>
/// Default implementation of <see cref="ILogContextFactory"/> that creates <see cref="LogContext"/> instances using an <see cref="ILoggerFactory"/>.
/// </summary>
/// <param name="loggerFactory">The logger factory used to create underlying <see cref="ILogger"/> instances.</param>
public class LogContextFactory(ILoggerFactory loggerFactory) : ILogContextFactory
{
    #region Dependencies

    /// <summary>
    /// Every context shares this single category, no matter which operation it logs.
    /// </summary>
    private readonly ILogger _logger = loggerFactory.CreateLogger("DriveV4");

    #endregion

    #region ILogContextFactory members

    /// <inheritdoc/>
    public LogContext Create([CallerMemberName] string operationName = "") => new(_logger, operationName);

    #endregion
}

/// <summary>
/// Represents an operation-scoped log context providing structured builder(s) and optional sub-contexts.
/// Emits a single consolidated log line (or error) upon disposal depending on failure state.
/// </summary>
/// <remarks>
/// Usage pattern: create a context via <see cref="LogContextFactory.Create(string)"/> and use as a using block:
/// <code>
/// using var ctx = factory.Create("RenameFile");
/// ctx.Builder.LogMessage("Start");
/// // child work
/// var sub = ctx.CreateSubContext("Validation");
/// sub.LogDetail("Checked extension");
/// // dispose at the end to emit one line.
/// </code>
/// </remarks>
/// <example>
/// using var ctx = factory.Create("Export");
/// ctx.Builder.LogMessage("Begin export");
/// var sub = ctx.CreateSubContext("Write");
/// try { /* work */ } catch (Exception ex) { sub.LogException(ex); }
/// // final consolidated line emitted on dispose
/// </example>
public class LogContext(ILogger logger, string operationName) : IDisposable
{
    #region State

    private ILogger _logger = logger;

    /// <summary>
    /// Primary builder representing the root operation. Created lazily on first access.
    /// Ensures no empty output is produced when no messages are logged at all.
    /// Use <see cref="Builder"/> to access.
    /// </summary>
    private readonly Lazy<LogBuilder> _builder = new(() => new LogBuilder(logger, operationName));

    /// <summary>
    /// Collection of sub-context builders keyed by their sub-context operation name.
    /// Lazy to avoid allocation if no sub-contexts are used.
    /// </summary>
    private readonly Lazy<ConcurrentDictionary<string, LogBuilder>> _subContexts = new();

    /// <summary>
    /// Indicates that at least one sub-context recorded an error or high-level failure.
    /// Forces higher severity output on dispose.
    /// </summary>
    private bool _isError;

    /// <summary>
    /// Exposes the primary builder instance (lazily initialized).
    /// </summary>
    public LogBuilder Builder => _builder.Value;

    #endregion

    #region Disposal / Emission

    /// <summary>
    /// Completes construction of consolidated log output.
    /// Choice of log level:
    ///  - Error: any sub-context flagged error/exception or root builder had exception/error.
    ///  - Debug: successful path.
    /// Sub-contexts whose Build() returns null are skipped.
    /// </summary>
    public void Dispose()
    {
        // Skip if no builders were ever created (no messages at all)
        if (!_builder.IsValueCreated && !_subContexts.IsValueCreated) return;

        // Sub-contexts are merged into the root builder, which forces the root builder to exist
        // even when only sub-contexts logged anything.
        if (_subContexts.IsValueCreated)
        {
            // Harvest sub-context outputs
            foreach (var kvp in _subContexts.Value)
            {
                try
                {
                    var subLog = kvp.Value.Build();
                    // A sub-context that never logged anything adds nothing and does not affect
                    // severity.
                    if (subLog is null) continue;

                    // Propagate error flags
                    if (kvp.Value.IsError || kvp.Value.Exception != null)
                        _isError = true;

                    // Merging happens on every Dispose call, so a second Dispose appends the
                    // sub-logs again.
                    _builder.Value.LogMessage(subLog ?? "");
                }
                catch (Exception ex)
                {
                    // Avoid throwing during Dispose; log only
                    _logger.ZLogError(ex, $"{ex.Message}");
                }
            }
        }

        // Choose final severity
        bool effectiveError = _isError || _builder.Value.Exception != null || _builder.Value.IsError;

        if (effectiveError)
        {
            // If builder has exception, prefer LogError(Exception, message) for structured severity.
            if (_builder.Value.Exception != null)
            {
                // Build trims the trailing newline, so calling it more than once also trims real
                // text.
                _logger.ZLogError(_builder.Value.Exception, $"{_builder.Value.Build()}");
            }
            else
            {
                _logger.ZLogError($"{_builder.Value.Build()}");
            }
        }
        else
        {
            var log = _builder.Value.Build();

            // Only emit if something was built
            if (!string.IsNullOrEmpty(log))
            {
                // Successful operations log only at Debug, so they show up only when verbose
                // logging lets Debug through.
                _logger.ZLogDebug($"{log}");
            }
        }
    }

    #endregion

    #region Public Helpers

    /// <summary>
    /// Clears accumulated lines in the root builder (sub-contexts unaffected).
    /// </summary>
    public void Clear() => _builder.Value.Clear();

    /// <summary>
    /// Creates and registers a sub-context builder (child operation) within this log context.
    /// </summary>
    /// <param name="subContextName">Name of the sub-context operation.</param>
    /// <returns>
    /// The newly created <see cref="LogBuilder"/> registered under the specified name.
    /// </returns>
    /// <remarks>
    /// If the same sub-context name is reused, the previous builder is replaced.
    /// </remarks>
    public LogBuilder CreateSubContext(string subContextName)
    {
        // Sub-contexts share the parent's logger, so LogJson and LogDetail follow the same Debug
        // check.
        var subBuilder = new LogBuilder(_logger, subContextName, indent: "    "); // deeper indent for visual nesting
        // Assigning by name replaces an earlier builder, and whatever it recorded is lost.
        _subContexts.Value[subContextName] = subBuilder;
        return subBuilder;
    }

    #endregion
}
