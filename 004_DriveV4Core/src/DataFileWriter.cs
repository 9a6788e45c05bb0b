namespace DriveV4.Core;

/// <summary>
/// Coalesces and serializes writes of a single target data file with atomic replace semantics.
/// </summary>
public sealed class DataFileWriter
{
    #region Fields

    private readonly Func<CancellationToken, ValueTask<string>> _pathProvider;
    private readonly Func<ValueTask<ReadOnlyMemory<byte>>> _buildBytes;
    private readonly SemaphoreSlim _mutex;
    /// <summary>
    /// Written only through Interlocked.Exchange so requests from other threads are never lost
    /// between the reset and the recheck.
    /// </summary>
    private int _pending; // 0/1 – "save requested since last write"

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="DataFileWriter"/> class.
    /// </summary>
    /// <param name="pathProvider">Provides the final data file path.</param>
    /// <param name="buildBytes">Builds the canonical byte representation from the current data state.</param>
    public DataFileWriter(
        Func<CancellationToken, ValueTask<string>> pathProvider,
        Func<ValueTask<ReadOnlyMemory<byte>>> buildBytes)
    {
        _pathProvider = pathProvider ?? throw new ArgumentNullException(nameof(pathProvider));
        _buildBytes = buildBytes ?? throw new ArgumentNullException(nameof(buildBytes));
        _mutex = new SemaphoreSlim(1, 1);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Requests a save. Only one save runs, redundant calls are coalesced.
    /// </summary>
    /// <remarks>
    /// Guarantees:
    /// - no concurrent saves for the same data instance
    /// - write to temp file + atomic replace
    /// - exactly one write for bursts of save requests
    /// - one extra write if a save arrives while mutex is locked
    /// </remarks>
    public async Task SaveAsync(CancellationToken cancellationToken = default)
    {
        // Set before trying the mutex so a save that is already running sees the request in its
        // loop condition and writes again.
        Interlocked.Exchange(ref _pending, 1);

        // Try once to acquire the mutex without waiting for the current save to finish.
        if (!await _mutex.WaitAsync(0, cancellationToken).ConfigureAwait(false))
            return;

        try
        {
            do
            {
                // Reset before writing so new saves coming in during the write are detected.
                Interlocked.Exchange(ref _pending, 0);
                // Each pass rebuilds the bytes, so later passes write the newest state rather than
                // repeating the same one.
                await SaveCoreAsync(cancellationToken).ConfigureAwait(false);
            }
            while (Interlocked.Exchange(ref _pending, 0) == 1);
        }
        finally
        {
            _mutex.Release();
        }

        // A request may arrive after the last check but before the release; run it now.
        if (Volatile.Read(ref _pending) == 1)
            await SaveAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Performs the final save with cancellation disabled.
    /// Used in Dispose to ensure last state is written.
    /// </summary>
    public async Task SaveFinalAsync()
    {
        await _mutex.WaitAsync().ConfigureAwait(false);
        try
        {
            // Clears the flag because this write already covers any earlier request.
            Interlocked.Exchange(ref _pending, 0);
            await SaveCoreAsync(CancellationToken.None).ConfigureAwait(false);
        }
        finally
        {
            _mutex.Release();
        }
    }

    /// <summary>
    /// Performs the actual write with atomic replace.
    /// </summary>
    private async Task SaveCoreAsync(CancellationToken cancellationToken)
    {
        string path = await _pathProvider.Invoke(cancellationToken).ConfigureAwait(false);

        var dir = Path.GetDirectoryName(path) ?? throw new ArgumentException("Invalid directory", nameof(path));
        // Creates missing parent folders; this is a no-op when the folder exists.
        Directory.CreateDirectory(dir);

        ReadOnlyMemory<byte> bytes = await _buildBytes.Invoke().ConfigureAwait(false);

        // The temp file sits next to the target so the rename stays on one volume.
        string tmp = path + ".tmp";
        try
        {
            var options = new FileStreamOptions
            {
                Mode = FileMode.Create,
                Access = FileAccess.Write,
                Share = FileShare.None,
                Options = FileOptions.SequentialScan | FileOptions.Asynchronous,
                BufferSize = 131_072
            };

            await using (var fs = new FileStream(tmp, options))
            {
                File.SetAttributes(tmp, FileAttributes.Hidden | FileAttributes.Temporary);

                cancellationToken.ThrowIfCancellationRequested();

                await fs.WriteAsync(bytes, cancellationToken).ConfigureAwait(false);
                // Flushing to disk before the rename keeps the target from pointing at data that
                // never reached storage.
                fs.Flush(flushToDisk: true);
            }

            // After this check the swap is not cancelled, so the target is always either fully old
            // or fully new.
            cancellationToken.ThrowIfCancellationRequested();

            // File.Replace needs an existing destination, so the first save falls back to a move.
            if (File.Exists(path))
                File.Replace(tmp, path, destinationBackupFileName: null);
            else
            {
                File.Move(tmp, path);
                File.SetAttributes(path, File.GetAttributes(path) & ~(FileAttributes.Hidden | FileAttributes.Temporary));
            }
        }
        catch
        {
            // Deleting the partial temp file may fail too; that error is dropped so the original
            // exception is rethrown.
            try { if (File.Exists(tmp)) File.Delete(tmp); } catch { /* ignore */ }
            throw;
        }
    }

    #endregion
}
