namespace DriveV4.Core;

/// <summary>
/// Processes dictionary updates with debouncing behavior.
/// Keeps adding items until <paramref name="debounce"/> elapses without new adds;
/// then invokes <paramref name="handler"/> with a snapshot of the dictionary.
/// </summary>
/// <typeparam name="TKey">The dictionary key type.</typeparam>
/// <typeparam name="TValue">The dictionary value type.</typeparam>
public sealed class DebouncedDictionaryProcessor<TKey, TValue> : IAsyncDisposable
{
    #region Fields

    private readonly TimeSpan _debounce;
    private readonly Func<Dictionary<TKey, TValue>, CancellationToken, Task> _handler;
    private readonly Action<Exception>? _onError;
    private readonly Lock _gate = new();
    private Dictionary<TKey, TValue> _current = [];
    /// <summary>
    /// Milliseconds from Environment.TickCount64, which is monotonic and safe to subtract.
    /// </summary>
    private long _lastAddAtTicks; // Environment.TickCount64 value at last change

    /// <summary>
    /// Maximum count 1 means many Adds collapse into a single pending wake-up.
    /// </summary>
    private readonly SemaphoreSlim _signal = new(0, 1); // "there is work"-signal
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// The loop starts during construction and runs until DisposeAsync.
    /// </summary>
    private readonly Task _loopTask;

    #endregion

    public DebouncedDictionaryProcessor(
        TimeSpan debounce,
        Func<Dictionary<TKey, TValue>, CancellationToken, Task> handler,
        Action<Exception>? onError = null)
    {
        _debounce = debounce;
        _handler = handler;
        _onError = onError;
        _loopTask = Task.Run(() => ProcessLoopAsync());
    }

    #region Public Methods

    /// <summary>
    /// Adds or replaces a value to the current dictionary. Resets the debounce timer.
    /// </summary>
    public void Add(TKey key, TValue value)
    {
        using (_gate.EnterScope())
        {
            _current[key] = value;
            _lastAddAtTicks = Environment.TickCount64;

            // Signal that there is work; ignore if already set (no leak). Checked under the
            // gate, so two Adds can't both release.
            if (_signal.CurrentCount == 0)
                _signal.Release();
        }
    }

    /// <summary>
    /// Removes a key from the current dictionary.
    /// </summary>
    public bool Remove(TKey key)
    {
        using (_gate.EnterScope())
        {
            bool removed = _current.Remove(key);
            // A successful remove also restarts the quiet period, but it never signals the loop.
            if (removed) _lastAddAtTicks = Environment.TickCount64;
            return removed;
        }
    }

    /// <summary>
    /// Clears all items from the current dictionary.
    /// </summary>
    public void Clear()
    {
        using (_gate.EnterScope())
        {
            // Clear also adds no signal, so an empty dictionary makes the loop go back to waiting.
            _current = [];
            _lastAddAtTicks = Environment.TickCount64;
        }
    }

    #endregion

    #region Private Methods

    private async Task ProcessLoopAsync()
    {
        CancellationToken ct = _cts.Token;

        try
        {
            while (!ct.IsCancellationRequested)
            {
                // Wait for first add or cancellation
                await _signal.WaitAsync(ct);

                // Debounce: repeat while new elements have arrived within the last 'Debounce'
                while (!ct.IsCancellationRequested)
                {
                    TimeSpan wait;
                    lock (_gate)
                    {
                        // The signal can outlive work already taken in a snapshot, so an empty
                        // dictionary returns to the wait.
                        if (_current.Count == 0) break; // already processed

                        long sinceMs = Environment.TickCount64 - _lastAddAtTicks;
                        // For example, with a 500 ms debounce and a last change 200 ms ago, the
                        // delay is 300 ms. A negative result means the quiet period is over.
                        wait = _debounce - TimeSpan.FromMilliseconds(sinceMs);
                    }

                    if (wait > TimeSpan.Zero)
                    {
                        await Task.Delay(wait, ct);
                        continue; // check again if new add arrived in the meantime
                    }

                    // Take snapshot and reset so next Add starts an empty dictionary
                    Dictionary<TKey, TValue> snapshot;
                    lock (_gate)
                    {
                        if (_current.Count == 0) break;
                        // The dictionary is handed over, not copied; Add writes into the fresh
                        // one, so the handler owns the snapshot alone.
                        snapshot = _current;
                        _current = [];
                    }

                    try
                    {
                        await _handler(snapshot, ct);
                    }
                    catch (OperationCanceledException) when (ct.IsCancellationRequested)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        _onError?.Invoke(ex);
                    }
                }
            }
        }
        catch (OperationCanceledException)
        {
            // ignore – shutting down
        }
    }

    #endregion

    #region IAsyncDisposable

    public async ValueTask DisposeAsync()
    {
        // Any items still pending are dropped without a final call to the handler.
        await _cts.CancelAsync();

        try { await _loopTask; } catch (OperationCanceledException) { /* expected */ }

        _signal.Dispose();
        _cts.Dispose();
    }

    #endregion
}
