namespace DriveV4.Core;

using Microsoft.Extensions.Logging;

/// <summary>
/// Provides filtering logic to suppress Debug log messages unless verbose logging is enabled.
/// </summary>
public class LogFilterService(bool logVerbose)
{
    /// <summary>
    /// Gets or sets whether verbose logging is enabled.
    /// </summary>
    public bool LogVerbose { get; set; } = logVerbose;

    /// <summary>
    /// Determines whether a log event at the specified level should be emitted.
    /// </summary>
    /// <param name="level">The <see cref="LogLevel"/> of the event.</param>
    /// <returns><c>true</c> if the event should be logged; otherwise <c>false</c>.</returns>
    public bool Filter(LogLevel level)
    {
        // If verbose logging is enabled, log everything from Debug level up.
        // Otherwise, log everything from Information level up.
        var levelSuppressLogs = LogVerbose ? LogLevel.Debug : LogLevel.Information;
        // LogLevel.None is above every level, so it always passes this check.
        return level >= levelSuppressLogs;
    }
}
