using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Microsoft.Win32.SafeHandles;

// ReSharper disable InconsistentNaming

namespace DriveV4.Core;

public record ProcessInfo
{
    public const string UnknownProcessName = "Unknown";

    public long HandleInfo { get; init; }

    public int ProcessId { get; init; } //呼び出し元のプロセスIDを取得する。

    public string? ProcessFullName { get; init; }

    /// <summary>
    /// Takes the text after the last backslash or slash, so "C:\\a\\b.exe" gives "b.exe"; with no
    /// separator, LastIndexOfAny returns -1 and the whole string is kept.
    /// </summary>
    public string ProcessName =>
        !string.IsNullOrEmpty(ProcessFullName) ? ProcessFullName[(ProcessFullName.LastIndexOfAny(['\\', '/']) + 1)..] : string.Empty;

    public int ThreadId { get; init; }
    public long? FileContext { get; init; }
    public long? HandleContext { get; init; }
    public long TimeStamp { get; init; }

    public static ProcessInfo Empty => new();
}

/// <summary>
/// Resolves a process ID to a human-readable process name with caching.
/// </summary>
public class ProcessNameResolver : IProcessNameResolver
{
    private readonly ILogContextFactory _logContextFactory;
    private readonly TimeProvider _timeProvider;

    private const int CacheCapacity = 512;

    private static readonly TimeSpan CacheTtl = TimeSpan.FromSeconds(60);

    /// <summary>
    /// Thread-safe cache mapping processId → (resolved name, cached-at ticks).
    /// </summary>
    private readonly ConcurrentDictionary<int, (string Name, long CachedAtTicks)> _cache;

    /// <summary>
    /// Injectable OS process name query function.
    /// Defaults to <see cref="QueryOsProcessName"/>.
    /// </summary>
    private readonly Func<int, string?> _osQuery;

    public ProcessNameResolver(ILogContextFactory logContextFactory, TimeProvider timeProvider, Func<int, string?>? osQuery = null)
    {
        _logContextFactory = logContextFactory;
        _timeProvider = timeProvider;
        _cache = new ConcurrentDictionary<int, (string, long)>();
        _osQuery = osQuery ?? QueryOsProcessName;
    }

    /// <summary>
    /// Resolve <paramref name="processId"/> to a human-readable executable name.
    /// Returns "Unknown" when the OS lookup fails.
    /// </summary>
    public string Resolve(int processId, Exception primaryFailure)
    {
        // Zero and negative ids are answered without a lookup and are not cached.
        if (processId <= 0)
        {
            return ProcessInfo.UnknownProcessName;
        }

        // Ticks from the injected TimeProvider, so TTL checks follow whatever clock is supplied.
        var now = _timeProvider.GetUtcNow().Ticks;

        // Cache hit: return cached name if within TTL
        if (_cache.TryGetValue(processId, out (string Name, long CachedAtTicks) cached) &&
            (now - cached.CachedAtTicks) < CacheTtl.Ticks)
        {
            return cached.Name;
        }

        using LogContext logContext = _logContextFactory.Create(nameof(ProcessNameResolver) + ":" + nameof(Resolve));

        // OS fallback — query the process metadata directly
        string? osName;
        try
        {
            osName = _osQuery(processId);
        }
        catch
        {
            osName = null;
        }

        // Null from a thrown query and an empty name both collapse to "Unknown", which is cached
        // like any other result.
        string result = string.IsNullOrEmpty(osName) ? ProcessInfo.UnknownProcessName : osName;
        // Only a real name counts as recovered; "Unknown" results are still cached for the full
        // TTL.
        bool recovered = result != ProcessInfo.UnknownProcessName;

        logContext.Builder.LogMessage(
            $"GetHandleCreatorProcessName failed (pid={processId}, error={primaryFailure.GetType().Name}:{primaryFailure.Message}, recovered={recovered}, name={result})");

        // Clear the whole cache when it is at capacity
        if (_cache.Count >= CacheCapacity)
        {
            _cache.Clear();
        }

        // Overwrites any expired entry for the same pid, restarting its 60 second window.
        _cache[processId] = (result, now);
        return result;
    }

    /// <summary>
    /// Query the OS for the process name given a process ID.
    /// Returns the full executable path when <c>Process.MainModule.FileName</c> is accessible;
    /// otherwise returns <c>$"{ProcessName}.exe"</c>.
    /// </summary>
    private static string? QueryOsProcessName(int processId)
    {
        using Process process = Process.GetProcessById(processId);
        // Falls back to the short process name when the module path cannot be read.
        try
        {
            string? mainModuleFilename = process.MainModule?.FileName;
            if (!string.IsNullOrEmpty(mainModuleFilename))
            {
                return mainModuleFilename;
            }
        }
        catch
        {
            // MainModule requires elevated access for cross-process reads
        }

        string processName = process.ProcessName;
        // Adds ".exe" so the fallback looks like a file name, e.g. "notepad" becomes
        // "notepad.exe".
        return string.IsNullOrEmpty(processName) ? null : processName + ".exe";
    }
}

public static class ProgressRatio
{
    public static double Of(int currentCount, int totalCount)
    {
        // A zero or negative total gives 0 instead of dividing by zero; 3 of 2 clamps to 1 and -1
        // of 4 clamps to 0.
        return totalCount <= 0 ? 0 : Math.Clamp(currentCount / (double)totalCount, 0, 1);
    }
}
