namespace DriveV4.Core;

/// <summary>
/// Polls a probe for drive-letter availability with a global timeout.
/// </summary>
public static class DriveLetterWaiter
{
    /// <summary>
    /// With the default values the probe runs about 21 times, at 0, 0.5, 1 and up to 10 seconds,
    /// before giving up.
    /// </summary>
    public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(10);
    public static readonly TimeSpan DefaultInterval = TimeSpan.FromMilliseconds(500);

    /// <summary>
    /// Awaits release of a drive letter. Returns <c>true</c> as soon as
    /// <paramref name="isInUse"/> reports <c>false</c>, and <c>false</c> once the
    /// timeout has elapsed; otherwise the probe is called again every <paramref name="interval"/>.
    /// </summary>
    public static async Task<bool> WaitForReleaseAsync(
        Func<bool> isInUse,
        TimeProvider timeProvider,
        TimeSpan? timeout = null,
        TimeSpan? interval = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(isInUse);
        ArgumentNullException.ThrowIfNull(timeProvider);
        
        TimeSpan limit = timeout ?? DefaultTimeout;
        TimeSpan delay = interval ?? DefaultInterval;
        
        // Elapsed time comes from the supplied TimeProvider, so tests can advance a fake clock
        // instead of waiting in real time.
        long startedAt = timeProvider.GetTimestamp();
        while (true)
        {
            // The probe runs before the timeout check, so a letter already free returns true even
            // with a zero timeout.
            if (!isInUse()) return true;
            if (timeProvider.GetElapsedTime(startedAt) >= limit) return false;
            // Cancelling the token throws OperationCanceledException out of this method rather
            // than returning false.
            await Task.Delay(delay, timeProvider, cancellationToken);
        }
    }
}
