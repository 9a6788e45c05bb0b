/*
 * Keeps a local drive and its server copy in step: local changes become upstream requests that are
 * picked in batches, grouped and run through the sync task strategy, while server changes are
 * fetched per updated folder or by a full listing and appended as node update responses.
 * StartAsync loads the saved queue, then runs timers for saving, upstream passes and downstream
 * passes until the session token is cancelled. UpstreamRequests, its key index, the rejected
 * folder set and a dirty flag are shared by selection, retry and export. A session generation
 * counter stops runs from an older session from clearing a newer session's flags.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.Diagnostics;
using MemoryPack;
using System.Net;
using System.Net.Http;
using System.Text;
using MessagePipe;
using ObservableCollections;
using R3;
using DriveV4;

namespace DriveV4.Core;

public class NodeSynchronizer : INodeSynchronizer, IAsyncDisposable
{
    private readonly ISyncNodeTaskStrategy _syncNodeTaskStrategy;
    private readonly IApiClient _apiClient;
    private readonly IFileContentsProvider _fileContentsProvider;
    private readonly IAsyncPublisher<ApiUnauthorizedEvent> _apiUnauthorizedPublisher;
    private readonly IAsyncPublisher<SyncAllNodesEvent> _syncAllNodesPublisher;
    private readonly TimeProvider _timeProvider;
    private readonly DriveEnvironments _driveEnvironments;
    private readonly ILogContextFactory _logContextFactory;
    private readonly IPublisher<FileSystemEvent> _fileSystemEventPublisher;
    /// <summary>
    /// Upper bound on requests taken into one upstream pass; selection stops scanning the queue
    /// once this many are picked.
    /// </summary>
    private const int MaxTaskCount = 30;
    /// <summary>
    /// Seconds between downstream passes, fed to Observable.Interval in StartAsync.
    /// </summary>
    private const int DownstreamInterval = 15;
    private static readonly TimeSpan QueueSaveInterval = TimeSpan.FromMilliseconds(3000);
    /// <summary>
    /// Back-off steps for ordinary failures, indexed by RetryCount minus one in TryScheduleRetry;
    /// its length also sets when automatic retries give up.
    /// </summary>
    internal static readonly TimeSpan[] RetryIntervals =
    [
        TimeSpan.FromSeconds(10),
        TimeSpan.FromSeconds(30),
        TimeSpan.FromSeconds(60)
    ];
    /// <summary>
    /// Fixed wait used for HTTP failures that look temporary; these retries do not count against
    /// RetryIntervals and never run out.
    /// </summary>
    internal static readonly TimeSpan UnavailableRetryInterval = TimeSpan.FromSeconds(60);
    /// <summary>
    /// While new requests are still arriving, a Waiting request touched more recently than this is
    /// held back for a later pass.
    /// </summary>
    internal static readonly TimeSpan SettleAge = TimeSpan.FromSeconds(10);
    internal ReactiveProperty<bool> Debouncing => _debouncing;
    /// <summary>
    /// Start point handed to the updated-folder query; MinValue means no delta or full sync has
    /// finished yet. It is saved and restored with the queue.
    /// </summary>
    private DateTime _lastSyncTime = DateTime.MinValue;
    /// <summary>
    /// Serialises appends to the daily export log.
    /// </summary>
    private readonly System.Threading.Lock _lockObj = new System.Threading.Lock();
    /// <summary>
    /// Makes the compare-and-set of Suspension atomic, so concurrent Suspend or Resume calls
    /// publish their event only once per real change.
    /// </summary>
    private readonly System.Threading.Lock _suspensionLock = new System.Threading.Lock();
    /// <summary>
    /// Session source created by StartAsync; cancelling it disposes every timer subscription of the
    /// session through the callback registered in StartAsync.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    /// <summary>
    /// Bumped on each StartAsync; long-running syncs capture it and only reset their running flag
    /// if it is unchanged when they finish.
    /// </summary>
    private int _sessionGeneration;
    private readonly ReactiveProperty<bool> _debouncing = new ReactiveProperty<bool>(false);
    public ObservableList<UpstreamRequest> UpstreamRequests { get; } = new();
    /// <summary>
    /// Counts requests in UpstreamRequests per node id and drive timestamp, whatever their status,
    /// so Modify can refuse a duplicate without scanning the list. Kept in step by the list
    /// observers set up in the constructor.
    /// </summary>
    private readonly ConcurrentDictionary<(Guid NodeId, long DriveTimestamp), int> _requestIndex = new();
    /// <summary>
    /// Used as a set of folder paths (the byte value is ignored): new folders whose creation hit
    /// LimitOver, under which new-node modifies are skipped.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _rejectedFolders = new();

    private void AddToRequestIndex(UpstreamRequest request)
    {
        // Starts the count at 1 for a new key, otherwise adds one, so two requests with the same
        // key leave a count of 2.
        _requestIndex.AddOrUpdate(
            (request.SourceNode.NodeId, request.SourceNode.DriveTimestamp),
            1, (_, count) => count + 1);
    }

    private void RemoveFromRequestIndex(UpstreamRequest request)
    {
        var key = (request.SourceNode.NodeId, request.SourceNode.DriveTimestamp);

        // Compare-and-swap loop: the remove and the decrement only succeed if the count is still
        // the one just read, so a concurrent add or remove makes the loop read again. It ends once
        // the key is gone.
        while (_requestIndex.TryGetValue(key, out var count))
        {
            if (count <= 1)
            {
                // The key-and-value overload removes the entry only while its count still equals
                // the value read, so an increment made in between is not lost.
                if (_requestIndex.TryRemove(new KeyValuePair<(Guid, long), int>(key, count)))
                {
                    return;
                }
            }
            else if (_requestIndex.TryUpdate(key, count - 1, count))
            {
                return;
            }
        }
    }
    public ObservableList<NodeUpdateResponse> NodeUpdateResponses { get; } = new();
    public SynchronizedReactiveProperty<bool> IsRunning { get; } = new();
    public SynchronizedReactiveProperty<bool> IsUpstreamRunning { get; } = new();
    public SynchronizedReactiveProperty<bool> IsDownstreamRunning { get; } = new();
    public SynchronizedReactiveProperty<bool> IsSyncAllNodesRunning { get; } = new();
    public SynchronizedReactiveProperty<bool> HasActiveUpstreamRequests { get; } = new();
    public SynchronizedReactiveProperty<SyncSuspension?> Suspension { get; } = new();
    public SynchronizedReactiveProperty<bool> IsDeltaSyncHalted { get; } = new();

    /// <summary>
    /// Holds every subscription of the current session; replaced in StartAsync and disposed on
    /// cancellation or in StopAsync.
    /// </summary>
    private DisposableBag _disposable;
    /// <summary>
    /// Set by any list change and by code that alters request statuses in place, since a status
    /// assignment is not an add, remove or reset of the list; cleared just before a save.
    /// </summary>
    private bool _queueDirty;

    public NodeSynchronizer(
        ISyncNodeTaskStrategy syncNodeTaskStrategy,
        IApiClient apiClient,
        IFileContentsProvider fileContentsProvider,
        IAsyncPublisher<ApiUnauthorizedEvent> apiUnauthorizedPublisher,
        IAsyncPublisher<SyncAllNodesEvent> syncAllNodesPublisher,
        IPublisher<FileSystemEvent> fileSystemEventPublisher,
        DriveEnvironments driveEnvironments,
        ILogContextFactory logContextFactory,
        TimeProvider timeProvider
    )
    {
        _syncNodeTaskStrategy = syncNodeTaskStrategy;
        _apiClient = apiClient;
        _fileContentsProvider = fileContentsProvider;
        _apiUnauthorizedPublisher = apiUnauthorizedPublisher;
        _syncAllNodesPublisher = syncAllNodesPublisher;
        _fileSystemEventPublisher = fileSystemEventPublisher;
        _driveEnvironments = driveEnvironments;
        _logContextFactory = logContextFactory;
        _timeProvider = timeProvider;

        // These observers keep _requestIndex equal to the list contents: each add counts up, each
        // remove counts down, and a reset such as Clear empties the whole index.
        UpstreamRequests.ObserveAdd()
            .Subscribe(e => AddToRequestIndex(e.Value));
        UpstreamRequests.ObserveRemove()
            .Subscribe(e => RemoveFromRequestIndex(e.Value));
        UpstreamRequests.ObserveReset()
            .Subscribe(_ => _requestIndex.Clear());
        // Any structural change of either list schedules a save on the next QueueSaveInterval
        // tick.
        UpstreamRequests.ObserveChanged()
            .Subscribe(_ => Volatile.Write(ref _queueDirty, true));
        NodeUpdateResponses.ObserveChanged()
            .Subscribe(_ => Volatile.Write(ref _queueDirty, true));

        // The writer asks for the target path and the serialized bytes on each save, so every save
        // reflects the lists at that moment.
        _dataFileWriter = new DataFileWriter(
            _ => ValueTask.FromResult(_driveEnvironments.SyncManagerDataFile),
            () =>
            {
                // Only requests still to be sent or in progress are written; finished, failed and
                // skipped ones are not restored after a restart.
                var updatedRequests = UpstreamRequests
                    .Where(x => x.Status is UpstreamStatus.Waiting or UpstreamStatus.Queued or UpstreamStatus.FileUploading or UpstreamStatus.Committed)
                    .ToArray();

                var data = new NodeSynchronizerData
                {
                    UpstreamRequests = updatedRequests,
                    NodeUpdateResponses = NodeUpdateResponses.ToSnapshot(),
                    LastSyncTime = _lastSyncTime
                };

                var buffer = new ArrayBufferWriter<byte>();
                MemoryPackSerializer.Serialize(ref buffer, data);
                return ValueTask.FromResult(buffer.WrittenMemory);
            });
    }

    private readonly DataFileWriter _dataFileWriter;

    public async ValueTask DisposeAsync()
    {
        await StopAsync();
    }

    /// <summary>
    /// Sets a device-restricted suspension and announces it once; RunUpstreamPassAsync and
    /// SyncUpstreamAsync check Suspension and stop sending while it is set.
    /// </summary>
    internal void Suspend(LoginStatus deviceStatus)
    {
        var suspension = new SyncSuspension(SyncSuspendReason.DeviceRestricted, deviceStatus);
        using (_suspensionLock.EnterScope())
        {
            // Compared with == against the value just built, so a repeated report of the same
            // device status returns before logging or publishing again.
            if (Suspension.Value == suspension) return;
            Suspension.Value = suspension;
        }

        using var logContext = _logContextFactory.Create("NodeSynchronizer:Suspend");
        logContext.Builder.LogMessage($"Sync suspended: {deviceStatus}");
        _fileSystemEventPublisher.Publish(
            new FileSystemEvent(FileSystemEventType.SyncSuspendedByDevice, deviceStatus.ToString()));
    }

    /// <summary>
    /// Clears the suspension and announces it only if one was set; called after the server answers
    /// an updated-folder query, which is how a suspended session comes back.
    /// </summary>
    internal void Resume()
    {
        using (_suspensionLock.EnterScope())
        {
            if (Suspension.Value == null) return;
            Suspension.Value = null;
        }

        using var logContext = _logContextFactory.Create("NodeSynchronizer:Resume");
        logContext.Builder.LogMessage("Sync resumed");
        _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.SyncResumed));
    }

    /// <summary>
    /// Writes finished requests to a daily log and drops them from the queue. A request qualifies
    /// when its end status is one of the listed ones and its SyncEndTime is more than 5 seconds
    /// old: ended at 10:00:00, it stays at 10:00:04 and goes at 10:00:06. Failed requests are not
    /// in the list and stay for Retry.
    /// </summary>
    internal void ExportCompleted()
    {
        var sb = new StringBuilder();
        var utcNow = _timeProvider.GetUtcNow().UtcDateTime;

        var items = UpstreamRequests.Where(x =>
                (x.Status is UpstreamStatus.Skipped
                    or UpstreamStatus.Aborted
                    or UpstreamStatus.FileNotFound
                    or UpstreamStatus.Completed
                    or UpstreamStatus.Conflict
                    or UpstreamStatus.PermissionDenied
                    or UpstreamStatus.LimitOver)
                && x.SyncEndTime != null
                && x.SyncEndTime.Value.AddSeconds(5) < utcNow)
            .Where(x => !(x.UpdatedType == UpdatedType.Modified
                          && x.Status is UpstreamStatus.Aborted or UpstreamStatus.FileNotFound
                          && x.SourceNode is { NodeType: NodeType.File }
                          && HasActiveMoved(x.SourceNode.NodeId)))
            .ToArray();

        if (!items.Any()) return;

        foreach (var item in items)
        {
            sb.AppendLine(
                $"{item.SyncEndTime:yyyy-MM-dd HH:mm:ss} {item.UpdatedType},{item.SourceNode.FullPath},{item.SourceNode.NodeId},{item.ContentLength},{item.SyncDuration.TotalMilliseconds},{item.Status}");
            // Marked first and removed in a second pass below, so the list is not changed while
            // the query is being enumerated.
            item.Status = UpstreamStatus.Cleanup;
        }

        // The file name uses the local date, so one file collects a local day of entries.
        var path = Path.Combine(_driveEnvironments.DevLogFolder,
            $"UpdatedNodes_{_timeProvider.GetUtcNow().DateTime.ToLocalTime():yyyyMMdd}.log");

        // ReSharper disable once InconsistentlySynchronizedField
        using (_lockObj.EnterScope())
        {
            File.AppendAllText(path, sb.ToString());
        }

        // Each removal fires the remove observer, which lowers the index count and lets Modify
        // accept the same node and timestamp again.
        foreach (var item in UpstreamRequests.Where(x => x.Status == UpstreamStatus.Cleanup).ToArray())
        {
            UpstreamRequests.Remove(item);
        }
    }

    /// <summary>
    /// True when a move of the node is still to be sent or in progress; ended or skipped moves do
    /// not count.
    /// </summary>
    private bool HasActiveMoved(Guid nodeId)
    {
        return UpstreamRequests.Any(x =>
            x.UpdatedType == UpdatedType.Moved &&
            x.SourceNode.NodeId == nodeId &&
            x.Status is UpstreamStatus.Queued or UpstreamStatus.FileUploading or UpstreamStatus.Waiting or UpstreamStatus.Committed);
    }

    /// <summary>
    /// Recomputes the flag from the list; the add observer in StartAsync only ever sets it to true,
    /// so this is what brings it back to false.
    /// </summary>
    internal void RefreshActiveUpstreamState()
    {
        HasActiveUpstreamRequests.Value = UpstreamRequests.Any(x =>
            x.Status is UpstreamStatus.Waiting or UpstreamStatus.Queued or UpstreamStatus.FileUploading or UpstreamStatus.Committed);
    }

    /// <summary>
    /// Cancels without failing if StopAsync has already disposed the source.
    /// </summary>
    private static void TryCancel(CancellationTokenSource cancellationTokenSource)
    {
        try
        {
            cancellationTokenSource.Cancel();
        }
        catch (ObjectDisposedException)
        {
            // スケジューラのフロー中に呼ばれると競合するので無視する
        }
    }

    /// <summary>
    /// Saves unless either token is already cancelled. A cancelled save is only logged; any other
    /// failure sets the dirty flag again so the next interval tick tries once more.
    /// </summary>
    private async Task TrySaveAsync(LogContext logContext, CancellationToken sessionToken, CancellationToken cancellationToken)
    {
        if (sessionToken.IsCancellationRequested || cancellationToken.IsCancellationRequested)
        {
            logContext.Builder.LogMessage("Save skipped: stopped");
            return;
        }

        try
        {
            await _dataFileWriter.SaveAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            logContext.Builder.LogMessage("Save skipped: canceled");
        }
        catch (Exception e)
        {
            logContext.Builder.LogException(e);
            // A failed save must not drop the dirty flag — retry on the next interval.
            Volatile.Write(ref _queueDirty, true);
        }
    }

    internal async Task SaveQueueIfDirtyAsync(CancellationToken sessionToken, CancellationToken cancellationToken)
    {
        // The flag is cleared before saving, so changes made while the save runs set it again and
        // are written on the next tick instead of being lost.
        if (!Volatile.Read(in _queueDirty)) return;
        Volatile.Write(ref _queueDirty, false);

        using var logContext = _logContextFactory.Create("NodeSynchronizer:SaveQueue");
        await TrySaveAsync(logContext, sessionToken, cancellationToken);
    }

    /// <summary>
    /// One upstream timer tick: it does nothing while suspended or when the queue is empty,
    /// otherwise sends a batch and exports finished requests. The finally block refreshes the
    /// active flag and marks the queue dirty after a real pass, since a pass mostly changes
    /// statuses in place.
    /// </summary>
    internal async Task RunUpstreamPassAsync(CancellationToken cancellationToken)
    {
        using var logContext = _logContextFactory.Create("NodeSynchronizer:UpstreamLoop");
        IsUpstreamRunning.Value = true;
        var executed = false;
        try
        {
            logContext.Builder.LogMessage("Checking");

            if (Suspension.Value != null)
            {
                logContext.Builder.LogMessage($"Suspended: {Suspension.Value.Reason}");
                return;
            }

            if (UpstreamRequests.Any())
            {
                logContext.Builder.LogMessage("Execute SyncUpstreamAsync");
                executed = true;
                await SyncUpstreamAsync(cancellationToken);
                ExportCompleted();
            }
            else
            {
                logContext.Builder.LogMessage("Skip");
            }
        }
        finally
        {
            RefreshActiveUpstreamState();
            if (executed) Volatile.Write(ref _queueDirty, true);
            IsUpstreamRunning.Value = false;
        }
    }

    internal async Task RunDownstreamPassAsync(CancellationToken cancellationToken)
    {
        using var logContext = _logContextFactory.Create("NodeSynchronizer:DownstreamLoop");
        logContext.Builder.LogMessage("Checking Upstream.");
        // Server changes are not fetched while local uploads are still pending, except when
        // suspended: then the fetch still runs, because a successful answer in
        // SyncUpdatedFolderAsync calls Resume.
        if (Suspension.Value == null &&
            UpstreamRequests.Any(x => x.Status is UpstreamStatus.Waiting or UpstreamStatus.Queued or UpstreamStatus.FileUploading or UpstreamStatus.Committed))
        {
            logContext.Builder.LogMessage("Skip");
            return;
        }

        // After a TooManyUpdated answer the delta fetch stays off until a full sync completes or a
        // start without skipSync resets it; a suspended session still runs it so it can resume.
        if (Suspension.Value == null && IsDeltaSyncHalted.Value)
        {
            logContext.Builder.LogMessage("Skip (delta sync halted)");
            return;
        }

        logContext.Builder.LogMessage("Execute SyncUpdatedFolderAsync");
        await SyncUpdatedFolderAsync(cancellationToken);
    }

    public async Task StartAsync(bool skipSync = false)
    {
        // Restarting stops the old session first, so its timers and token are gone before new ones
        // are made.
        if (IsRunning.Value)
        {
            await StopAsync();
        }

        // Any run still alive from the previous session now sees a different generation and leaves
        // the flags reset below untouched.
        Interlocked.Increment(ref _sessionGeneration);
        IsDownstreamRunning.Value = false;
        IsSyncAllNodesRunning.Value = false;
        _debouncing.Value = false;

        // Loads the saved queue and, unless skipSync is set, runs one delta fetch before the
        // timers start.
        await LoadAsync(skipSync);
        RefreshActiveUpstreamState();
        _disposable = new DisposableBag();

        var cancellationTokenSource = new CancellationTokenSource();
        _cancellationTokenSource = cancellationTokenSource;
        var sessionToken = cancellationTokenSource.Token;
        // Cancelling the session token, from StopAsync or from an Unauthorized error in a timer,
        // disposes the bag and so stops every timer of this session.
        cancellationTokenSource.Token.Register(() =>
        {
            _disposable.Dispose();
        }).AddTo(ref _disposable);

        // With AwaitOperation.Drop a tick that comes while a save is still running is skipped, so
        // saves never overlap.
        Observable.Interval(QueueSaveInterval, _timeProvider)
            .SubscribeAwait(async (_, ct) => await SaveQueueIfDirtyAsync(sessionToken, ct), AwaitOperation.Drop,
                configureAwait: false)
            .AddTo(ref _disposable);

        // Each new request sets the debouncing flag, and it goes back to false only after 3
        // seconds with no further adds. While it is true SelectUpstreamTargets holds back Waiting
        // requests updated in the last SettleAge.
        UpstreamRequests.ObserveAdd()
            .Do(_ =>
            {
                _debouncing.Value = true;
                HasActiveUpstreamRequests.Value = true;
            })
            .Debounce(TimeSpan.FromMilliseconds(3000), _timeProvider)
            .Subscribe(_ => _debouncing.Value = false)
            .AddTo(ref _disposable);

        // Exceptions from an upstream pass arrive in the handler below; only
        // UnauthorizedAccessException publishes the event and cancels the session, other
        // exceptions only reset the running flag.
        Observable.Interval(TimeSpan.FromMilliseconds(3000), _timeProvider)
            .SubscribeAwait(async (_, ct) => await RunUpstreamPassAsync(ct),
                (ex) =>
                {
                    IsUpstreamRunning.Value = false;
                    using var logContext = _logContextFactory.Create("NodeSynchronizer:UpstreamLoop");
                    if (ex is UnauthorizedAccessException)
                    {
                        logContext.Builder.LogMessage("Unauthorized");
                        _apiUnauthorizedPublisher.Publish(new ApiUnauthorizedEvent());
                        TryCancel(cancellationTokenSource);
                    }
                }, (_) =>
                {
                    IsUpstreamRunning.Value = false;

                    using var logContext = _logContextFactory.Create("NodeSynchronizer:UpstreamLoop");
                    logContext.Builder.LogMessage("Completed");
                })
            .AddTo(ref _disposable);

        // Downstream ticks use AwaitOperation.Drop, so a tick during a long fetch is skipped
        // rather than queued; Unauthorized handling matches the upstream loop.
        Observable.Interval(TimeSpan.FromSeconds(DownstreamInterval), _timeProvider)
            .SubscribeAwait(async (_, ct) => await RunDownstreamPassAsync(ct),
                (ex) =>
                {
                    using var logContext = _logContextFactory.Create("NodeSynchronizer:DownstreamLoop");
                    if (ex is UnauthorizedAccessException)
                    {
                        logContext.Builder.LogMessage("Unauthorized");
                        _apiUnauthorizedPublisher.Publish(new ApiUnauthorizedEvent());
                        TryCancel(cancellationTokenSource);
                    }

                }, (_) =>
                {

                    using var logContext = _logContextFactory.Create("NodeSynchronizer:DownstreamLoop");
                    logContext.Builder.LogMessage("Completed");
                }, AwaitOperation.Drop)
            .AddTo(ref _disposable);

        IsRunning.Value = true;
    }

    /// <summary>
    /// Does nothing if no session is running. Cancelling first stops the timers through the
    /// registered callback, then the final save writes the queue. The finally block always clears
    /// the session fields, even if cancellation or saving throws ObjectDisposedException.
    /// </summary>
    public async Task StopAsync()
    {
        if (_cancellationTokenSource == null) return;
        try
        {
            await _cancellationTokenSource.CancelAsync();
            await _dataFileWriter.SaveFinalAsync();
        }
        catch (ObjectDisposedException)
        {
            // NOP
        }
        finally
        {
            IsRunning.Value = false;
            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = null;
            _disposable.Dispose();
        }
    }

    /// <summary>
    /// Picks the requests for one upstream pass, in queue order and at most MaxTaskCount, then
    /// removes ones that would clash: duplicate file modifies, modifies behind another in-flight
    /// modify of the same node, and moves whose source modify is unfinished or failed.
    /// </summary>
    internal List<UpstreamRequest> SelectUpstreamTargets(LogContext logContext)
    {
        if (!_rejectedFolders.IsEmpty)
        {
            // 除去したフォルダ配下の待ちはディスクから直接入ることがあり除去時に掃除できない
            foreach (var item in UpstreamRequests.ToSnapshot().Where(
                         x => x.Status == UpstreamStatus.Waiting && IsUnderRejectedFolder(x)))
            {
                logContext.Builder.LogMessage($"Skip under rejected folder. {item.SourceNode.NodeId}");
                MarkSkipped(item);
            }
        }

        // QueuedTime, NextRetryTime and UpdatedTime are compared against this same now value, so
        // all rules in one pass share one clock reading.
        var now = _timeProvider.GetUtcNow().DateTime;
        var updatedNodes = new List<UpstreamRequest>();
        var settleCutoff = _debouncing.Value ? now - SettleAge : (DateTime?)null;
        // Node ids that must wait this pass. Every request touching an id in the set is held and
        // adds its own ids, so holds spread forward through the queue: a held modify of X holds a
        // later move of X to Y, which in turn holds a later delete of Y, keeping their order.
        HashSet<Guid>? httpDeferredNodeIds = null;
        var pendingNewFolders = CollectPendingNewFolders();
        // Maps each node id taken this pass to whether the first request that took it was a file
        // modify; TrySelectNode uses it to let only file modifies share a node.
        var selectionLock = new Dictionary<Guid, bool>(); // true: modify-only
        foreach (var x in UpstreamRequests)
        {
            // A request waiting on an automatic retry time is not yet due; its ids are held so
            // later requests on the same nodes do not overtake it.
            if (x.Status == UpstreamStatus.Waiting
                && x.NextRetryTime is { } nextRetryTime
                && nextRetryTime > now)
            {
                httpDeferredNodeIds ??= [];
                httpDeferredNodeIds.Add(x.SourceNode.NodeId);
                if (x.NewNode != null)
                {
                    httpDeferredNodeIds.Add(x.NewNode.NodeId);
                }

                continue;
            }

            // Eligible: every Waiting request, a Queued one left for over a minute, and a
            // FileUploading one with no chunk for a minute or none yet. Example: queued at
            // 10:00:00, it is not picked again at 10:00:59 but is at 10:01:01.
            if (x.Status is UpstreamStatus.Waiting ||
                (x.Status == UpstreamStatus.Queued &&
                 x.QueuedTime.AddMinutes(1) < now) ||
                (x.Status == UpstreamStatus.FileUploading
                 && ((x.LastChunkUpdatedTime != null && x.LastChunkUpdatedTime.Value.AddMinutes(1) < now)
                     || x.LastChunkUpdatedTime == null)))
            {
                // 更新中の項目にまだ追加のchunkが書き込まれている状態であれば手放して後回し
                // 10秒内に操作されたものは後回し
                if (settleCutoff != null && x.Status == UpstreamStatus.Waiting &&
                    x.UpdatedTime > settleCutoff.Value)
                {
                    httpDeferredNodeIds ??= [];
                    httpDeferredNodeIds.Add(x.SourceNode.NodeId);
                    if (x.NewNode != null)
                    {
                        httpDeferredNodeIds.Add(x.NewNode.NodeId);
                    }

                    continue;
                }

                if (httpDeferredNodeIds != null &&
                    (httpDeferredNodeIds.Contains(x.SourceNode.NodeId) ||
                     (x.NewNode != null && httpDeferredNodeIds.Contains(x.NewNode.NodeId))))
                {
                    httpDeferredNodeIds.Add(x.SourceNode.NodeId);
                    if (x.NewNode != null)
                    {
                        httpDeferredNodeIds.Add(x.NewNode.NodeId);
                    }

                    continue;
                }

                // blocked by unsynced ancestor folder
                if (pendingNewFolders is not null && IsNewNodeModify(x) && HasPendingNewAncestor(x.SourceNode, pendingNewFolders))
                {
                    continue;
                }

                if (TrySelectNode(selectionLock, x))
                {
                    updatedNodes.Add(x);
                    // Stops the scan once the batch is full; remaining requests stay Waiting for
                    // the next pass.
                    if (updatedNodes.Count >= MaxTaskCount) break;
                }
            }

        }

        if (updatedNodes.Count == 0) return updatedNodes;

        // 待機中に追加されたmodifyを監視
        foreach (var grouping in updatedNodes
                     .Where(x => x.SourceNode is { NodeType: NodeType.File } &&
                                 x.UpdatedType == UpdatedType.Modified)
                     .GroupBy(x => x.SourceNode.NodeId).Where(g => g.Count() > 1))
        {
            logContext.Builder.LogMessage($"Skip duplicate request. {grouping.Key}({grouping.Count()})");

            foreach (var item in grouping.Take(grouping.Count() - 1))
            {
                item.Status = UpstreamStatus.Skipped;
                item.SyncStartTime = _timeProvider.GetUtcNow().DateTime;
                item.SyncEndTime = _timeProvider.GetUtcNow().DateTime;
                updatedNodes.Remove(item);
            }
        }

        // A selected file modify is removed from the batch when another modify of the same node,
        // not in this batch, is still Queued, FileUploading or Committed; it stays Waiting and is
        // tried next pass.
        foreach (var modified in updatedNodes.Where(x =>
                     x.UpdatedType == UpdatedType.Modified &&
                     x.SourceNode.NodeType == NodeType.File).ToArray())
        {
            if (UpstreamRequests.Any(x => !ReferenceEquals(x, modified)
                                          && x.UpdatedType == UpdatedType.Modified
                                          && x.SourceNode.NodeId == modified.SourceNode.NodeId
                                          && !updatedNodes.Contains(x)
                                          && x.Status is UpstreamStatus.Queued or UpstreamStatus.FileUploading or UpstreamStatus.Committed))
            {
                logContext.Builder.LogMessage($"Defer modify until in-flight modify completes. {modified.SourceNode.NodeId}");
                updatedNodes.Remove(modified);
            }
        }

        if (updatedNodes.Any(x => x.UpdatedType == UpdatedType.Moved))
        {
            // For each file node the last modify in the queue, in any status; a move of that node
            // is judged by this entry below.
            var modifiedByNodeId = UpstreamRequests
                .Where(x => x.UpdatedType == UpdatedType.Modified && x.SourceNode.NodeType == NodeType.File)
                .GroupBy(x => x.SourceNode.NodeId)
                .ToDictionary(g => g.Key, g => g.Last());
            foreach (var moved in updatedNodes.Where(x => x.UpdatedType == UpdatedType.Moved).ToArray())
            {
                if (modifiedByNodeId.TryGetValue(moved.SourceNode.NodeId, out var modified))
                {
                    switch (modified.Status)
                    {
                        // The source's latest modify ended without uploading, so the move is
                        // withdrawn instead of sent; when its destination is a different file,
                        // that content is queued again as a modify.
                        case UpstreamStatus.Skipped or UpstreamStatus.Aborted or UpstreamStatus.FileNotFound:
                            logContext.Builder.LogMessage(
                                $"Withdraw move because modify terminally failed({modified.Status}). {moved.SourceNode.NodeId}");
                            var overwrittenNode = moved.NewNode;
                            if (overwrittenNode is { NodeType: NodeType.File } &&
                                overwrittenNode.NodeId != moved.SourceNode.NodeId)
                            {
                                logContext.Builder.LogMessage(
                                    $"Requeue overwrite-move content as modify. {overwrittenNode.FullPath}({overwrittenNode.NodeId})");
                                // modifyが走る前にcleanupでデータ破棄された（modifiedConflict等）場合にfile notfoundになる
                                // 前提が揃っていない場合にdelete系もさせない
                                var sourceEquivalent = SupersedeModify(moved.SourceNode.NodeId)
                                                       || moved.SourceNode.ServerTimestamp is not null;
                                // Modify ignores this call if a request with the same node id and
                                // drive timestamp is already in the queue.
                                Modify(overwrittenNode, RequestSource.MoveRecovery);
                                // Reserve a source-side cleanup only for source files still
                                // expected to exist in Web Drive. A local-only source would
                                // add a purpose-specific cleanup request for a non-existent
                                // server file and can itself fail with PermissionDenied.
                                // Deletion remains blocked until the overwrite copy succeeds.
                                if (sourceEquivalent)
                                {
                                    logContext.Builder.LogMessage(
                                        $"Reserve source cleanup. {moved.SourceNode.FullPath}({moved.SourceNode.NodeId})");
                                    Delete(moved.SourceNode, RequestSource.MoveRecovery);
                                }

                                moved.Status = UpstreamStatus.Skipped;
                                // The failed modify is re-marked only if no other active move
                                // still needs it, which also gives it a fresh end time before
                                // ExportCompleted removes it.
                                if (!HasActiveMoved(moved.SourceNode.NodeId))
                                {
                                    modified.Status = UpstreamStatus.Skipped;
                                    modified.SyncStartTime = _timeProvider.GetUtcNow().DateTime;
                                    modified.SyncEndTime = _timeProvider.GetUtcNow().DateTime;
                                }
                            }
                            else
                            {
                                // With no separate file destination there is nothing to recover,
                                // so the move fails and waits for a manual Retry.
                                moved.Status = UpstreamStatus.Failed;
                            }
                            moved.SyncStartTime = _timeProvider.GetUtcNow().DateTime;
                            moved.SyncEndTime = _timeProvider.GetUtcNow().DateTime;
                            updatedNodes.Remove(moved);
                            break;
                        // The modify is not finished yet, so the move stays Waiting and is checked
                        // again next pass.
                        case UpstreamStatus.Waiting or UpstreamStatus.Queued or UpstreamStatus.FileUploading or UpstreamStatus.Committed:
                            logContext.Builder.LogMessage($"Defer move until modify completes. {moved.SourceNode.NodeId}");
                            updatedNodes.Remove(moved);
                            break;
                    }
                }
            }
        }

        return updatedNodes;
    }

    /// <summary>
    /// Sends one selected batch. Requests are marked Queued, then cut into chunks that run in
    /// order; the requests inside a chunk run in parallel. Each request ends with a node update
    /// response, a retry schedule, a skip or a failure status.
    /// </summary>
    internal async Task SyncUpstreamAsync(CancellationToken cancellationToken)
    {
        using var logContext = _logContextFactory.Create("NodeSynchronizer:SyncUpstreamAsync");
        var updatedNodes = SelectUpstreamTargets(logContext);
        if (updatedNodes.Count == 0) return;
        var chunks = new List<List<UpstreamRequest>>();
        var buffers = new List<UpstreamRequest>();
        UpdatedType? updatedType = null;

        foreach (var updatedNode in updatedNodes)
        {
            updatedNode.Status = UpstreamStatus.Queued;
            // QueuedTime feeds the one-minute rule in SelectUpstreamTargets that picks a Queued
            // request again if it stays stuck.
            updatedNode.QueuedTime = _timeProvider.GetUtcNow().DateTime;
            // Taskが実際に動くタイミングで値がセットされている
            updatedNode.NextRetryTime = null;

            // ファイルは同時実行可能にした
            if (updatedNode.SourceNode.NodeType == NodeType.File &&
                updatedNode.UpdatedType is UpdatedType.Modified or UpdatedType.Moved &&
                buffers.All(x => x.SourceNode.FullPath != updatedNode.SourceNode.FullPath))
            {
                if (buffers.Count == 0)
                {
                    updatedType = updatedNode.UpdatedType;
                    buffers.Add(updatedNode);
                }
                else
                {
                    if (updatedType == updatedNode.UpdatedType)
                        buffers.Add(updatedNode);
                    else
                    {
                        chunks.Add(buffers.ToList());
                        buffers.Clear();
                        updatedType = updatedNode.UpdatedType;
                        buffers.Add(updatedNode);
                    }
                }
            }
            else
            {
                if (buffers.Any())
                {
                    chunks.Add(buffers.ToList());
                    buffers.Clear();
                    updatedType = null;
                }

                chunks.Add([updatedNode]);
            }
        }

        if (buffers.Any()) chunks.Add(buffers);

        // Uploads use the session token, so StopAsync cancels them; a new source is created if
        // none exists yet.
        _cancellationTokenSource ??= new CancellationTokenSource();
        var token = _cancellationTokenSource.Token;

        var stopwatch = new Stopwatch();
        foreach (var chunk in chunks)
        {
            // Once suspended, this and every later chunk go back from Queued to Waiting instead of
            // being sent, so nothing is lost while the device is restricted.
            if (Suspension.Value != null)
            {
                logContext.Builder.LogMessage($"Suspended. Remaining {chunk.Count} nodes are kept waiting");
                foreach (var item in chunk.Where(x => x.Status is UpstreamStatus.Queued))
                {
                    item.Status = UpstreamStatus.Waiting;
                }

                continue;
            }

            // The set can gain folders during this pass, so new-node modifies are checked again
            // before each chunk is sent.
            if (!_rejectedFolders.IsEmpty)
            {
                // 除去直後のフォルダー配下はスキップ
                foreach (var item in chunk.Where(IsUnderRejectedFolder).ToArray())
                {
                    logContext.Builder.LogMessage($"Skip under rejected folder. {item.SourceNode.NodeId}");
                    MarkSkipped(item);
                    chunk.Remove(item);
                }

                if (chunk.Count == 0) continue;
            }

            logContext.Builder.LogMessage($"{chunk.Count} nodes");

            // A chunk made only of deletes goes through the array overload; each result is handled
            // on its own, so one failed delete does not fail the rest.
            if (chunk.All(x => x.UpdatedType == UpdatedType.Deleted))
            {
                var subContext = logContext.CreateSubContext("Deleted chunk:");
                var names = string.Join(Environment.NewLine + "    ", chunk.Select(x => x.SourceNode.NodeId));
                subContext.LogMessage($"Target count: {chunk.Count}");
                subContext.LogMessage(names ?? "");

                stopwatch.Restart();
                try
                {
                    var results = await _syncNodeTaskStrategy.DeletedTask(chunk.ToArray(), _apiClient, token);
                    foreach (var nodeResult in results)
                    {
                        if (nodeResult.Status is SyncStatus.Failed or SyncStatus.SystemError)
                        {
                            subContext.LogMessage($"{nodeResult.Status}: {nodeResult.TargetNode.ToNode().FullPath}");
                            var target = chunk.FirstOrDefault(x => x.SourceNode.NodeId == nodeResult.TargetNode.NodeId);
                            if (target != null) HandleUpstreamFailure(target, null, subContext);
                        }
                        else
                        {
                            var df = new NodeUpdateResponse
                            {
                                ResponseType = nodeResult.Status switch
                                {
                                    SyncStatus.Success => NodeUpdateResponseType.DeletedCallback,
                                    SyncStatus.Conflict => NodeUpdateResponseType.DeletedConflict,
                                    SyncStatus.PermissionDenied => NodeUpdateResponseType.PermissionDenied,
                                    SyncStatus.LimitOver => LimitOverReason.ToResponseType(nodeResult.Reason),
                                    _ => throw new ArgumentOutOfRangeException()
                                },
                                TargetNode = nodeResult.TargetNode.ToNode(),
                                ConflictNode = nodeResult.ConflictNode?.ToNode()
                            };
                            NodeUpdateResponses.Add(df);
                        }
                    }
                }
                catch (DeviceRestrictedException e)
                {
                    subContext.LogMessage($"DeviceRestricted: {e.DeviceStatus}");
                    Suspend(e.DeviceStatus);
                    // Continue leaves the catch, the finally still stamps end times, and the next
                    // chunk sees Suspension set and returns to Waiting.
                    continue;
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    subContext.LogMessage("Canceled");
                    foreach (var item in chunk)
                    {
                        item.Status = UpstreamStatus.Waiting;
                    }
                }
                catch (Exception e)
                {
                    subContext.LogException(e);

                    // Only requests the strategy had already marked Failed go through failure
                    // handling; the others keep their current status.
                    foreach (var item in chunk.Where(x => x.Status == UpstreamStatus.Failed))
                        HandleUpstreamFailure(item, e, subContext);
                }
                finally
                {
                    foreach (var item in chunk)
                    {
                        item.SyncEndTime = _timeProvider.GetUtcNow().DateTime;
                    }

                    stopwatch.Stop();
                    subContext.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");
                }

                continue;
            }

            // Parallel.ForEachAsync runs the chunk's requests concurrently; the index only labels
            // each request's log sub-context.
            await Parallel.ForEachAsync(chunk.Select((n, i) => (n, i)), token, async (pair, _) =>
            {
                var (upstreamRequest, requestIndex) = pair;

                var subContext = logContext.CreateSubContext($"Upstream:{requestIndex}");
                subContext.LogMessage($"{upstreamRequest.UpdatedType} {upstreamRequest.SourceNode.NodeId}");

                stopwatch.Restart();
                upstreamRequest.SyncStartTime = _timeProvider.GetUtcNow().DateTime;

                try
                {
                    var response = upstreamRequest.UpdatedType switch
                    {
                        UpdatedType.Modified => await _syncNodeTaskStrategy.ModifiedTask(upstreamRequest,
                            _apiClient, _fileContentsProvider, token),
                        UpdatedType.Deleted => await _syncNodeTaskStrategy.DeletedTask(upstreamRequest, _apiClient,
                            token),
                        UpdatedType.Moved => await _syncNodeTaskStrategy.MovedTask(upstreamRequest, _apiClient,
                            _fileContentsProvider, token),
                        _ => throw new NotSupportedException()
                    };

                    // Either a Failed status set by the strategy or a failed result goes to retry
                    // or give-up handling, and no response is added.
                    if (upstreamRequest.Status == UpstreamStatus.Failed ||
                        response.Status == SyncStatus.Failed || response.Status == SyncStatus.SystemError)
                    {
                        upstreamRequest.Status = UpstreamStatus.Failed;
                        HandleUpstreamFailure(upstreamRequest, null, subContext);
                        return;
                    }

                    // The response type follows the status the strategy left on the request; a
                    // status with no case of its own counts as a plain success callback.
                    var nodeUpdateResponse = upstreamRequest.UpdatedType switch
                    {
                        UpdatedType.Modified => new NodeUpdateResponse
                        {
                            ResponseType = upstreamRequest.Status switch
                            {
                                UpstreamStatus.Aborted => NodeUpdateResponseType.Aborted,
                                UpstreamStatus.FileNotFound => NodeUpdateResponseType.FileContentsNotFound,
                                UpstreamStatus.Failed => NodeUpdateResponseType.Failed,
                                UpstreamStatus.Conflict => NodeUpdateResponseType.ModifiedConflict,
                                UpstreamStatus.PermissionDenied => NodeUpdateResponseType.PermissionDenied,
                                UpstreamStatus.LimitOver => LimitOverReason.ToResponseType(response.Reason),
                                _ => NodeUpdateResponseType.ModifiedCallback
                            },
                            TargetNode = response.TargetNode.ToNode(),
                            ConflictNode = response.ConflictNode?.ToNode()
                        },
                        UpdatedType.Deleted => new NodeUpdateResponse
                        {
                            ResponseType = upstreamRequest.Status switch
                            {
                                UpstreamStatus.Conflict => NodeUpdateResponseType.DeletedConflict,
                                UpstreamStatus.PermissionDenied => NodeUpdateResponseType.PermissionDenied,
                                UpstreamStatus.LimitOver => LimitOverReason.ToResponseType(response.Reason),
                                _ => NodeUpdateResponseType.DeletedCallback
                            },
                            TargetNode = response.TargetNode.ToNode(),
                            ConflictNode = response.ConflictNode?.ToNode()
                        },
                        UpdatedType.Moved => new NodeUpdateResponse
                        {
                            ResponseType = upstreamRequest.Status switch
                            {
                                UpstreamStatus.Conflict => NodeUpdateResponseType.MovedConflict,
                                UpstreamStatus.PermissionDenied => NodeUpdateResponseType.PermissionDenied,
                                UpstreamStatus.LimitOver => LimitOverReason.ToResponseType(response.Reason),
                                _ => NodeUpdateResponseType.MovedCallback
                            },
                            TargetNode = response.TargetNode.ToNode(),
                            ConflictNode = upstreamRequest.Status == UpstreamStatus.LimitOver
                                ? upstreamRequest.SourceNode
                                : response.ConflictNode?.ToNode()
                        },
                        _ => throw new NotSupportedException()
                    };

                    // 新規フォルダーがLIMIT_OVERになった場合は配下の新規作成を止める
                    if (upstreamRequest is
                        {
                            UpdatedType: UpdatedType.Modified,
                            Status: UpstreamStatus.LimitOver,
                            SourceNode.NodeType: NodeType.Folder
                        } && upstreamRequest.SourceNode.ServerTimestamp == null)
                    {
                        // Records the path so new-node modifies below it are skipped until
                        // ReleaseRejectedFolder or ForgetRejectedFolder removes it.
                        _rejectedFolders[upstreamRequest.SourceNode.FullPath] = 0;
                    }
                    NodeUpdateResponses.Add(nodeUpdateResponse);
                }
                catch (CommitPassedThroughException)
                {
                    // This exception turns the request into Skipped without a response.
                    upstreamRequest.Status = UpstreamStatus.Skipped;
                }
                catch (UploadRetryScheduledException)
                {
                    // Only logged; the request keeps whatever status was set before the exception.
                    subContext.LogMessage($"Upload retry scheduled. {upstreamRequest.SourceNode.NodeId}");
                }
                catch (DeviceRestrictedException e)
                {
                    subContext.LogMessage($"DeviceRestricted: {e.DeviceStatus} {upstreamRequest.SourceNode.NodeId}");
                    Suspend(e.DeviceStatus);
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    subContext.LogMessage($"Canceled {upstreamRequest.SourceNode.NodeId}");
                    // A cancelled request goes back to Waiting and is sent again in a later
                    // session.
                    upstreamRequest.Status = UpstreamStatus.Waiting;
                }
                catch (Exception e)
                {
                    subContext.LogException(e);
                    HandleUpstreamFailure(upstreamRequest, e, subContext);
                }
                finally
                {
                    upstreamRequest.SyncEndTime = _timeProvider.GetUtcNow().DateTime;
                    stopwatch.Stop();
                    subContext.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");
                }
            });
        }

    }

    /// <summary>
    /// Fetches the whole server tree and appends each listing as a SyncAllNodes response, reporting
    /// progress through SyncAllNodesEvent. Only one runs at a time, and on success it clears the
    /// delta halt and moves the delta start point to the time the listing began.
    /// </summary>
    public async Task SyncAllNodesAsync(CancellationToken cancellationToken)
    {
        using var logContext = _logContextFactory.Create("NodeSynchronizer:SyncAllNodesAsync");

        if (IsSyncAllNodesRunning.Value) return;
        // Stopと競合して_cancellationTokenSourceが残った場合もStop後はCanceledにする
        var sessionToken = CancellationToken.None;
        var token = CancellationToken.None;
        CancellationTokenSource? linkedCancellationTokenSource = null;
        // Captured before any await, so the finally block can tell whether StartAsync began a new
        // session while this ran.
        var generation = Volatile.Read(in _sessionGeneration);
        try
        {
            IsSyncAllNodesRunning.Value = true;

            // A missing or already cancelled session source is replaced, so a full sync asked for
            // after StopAsync still gets a live token.
            if (_cancellationTokenSource == null || _cancellationTokenSource.IsCancellationRequested)
            {
                _cancellationTokenSource = new CancellationTokenSource();
            }

            sessionToken = _cancellationTokenSource!.Token;
            // The operation stops if either the session or the caller's token is cancelled.
            linkedCancellationTokenSource =
                CancellationTokenSource.CreateLinkedTokenSource(sessionToken, cancellationToken);
            token = linkedCancellationTokenSource.Token;

            await _syncAllNodesPublisher.PublishAsync(
                new SyncAllNodesEvent(SyncAllNodesEventType.Start, 0), token);

            var totalCount = await _apiClient.GetNodeCountAsync(token);
            await _syncAllNodesPublisher.PublishAsync(
                new SyncAllNodesEvent(SyncAllNodesEventType.TotalCountFixEvent, totalCount), token);

            // Taken before listing, so changes made while the tree is read are after this time and
            // are fetched by the next delta pass.
            var syncStartTime = _timeProvider.GetUtcNow().DateTime;
            var (baseNodes, _) =
                await _syncNodeTaskStrategy.GetNodesTask(1, _apiClient, token);

            // Baseの取得が完了
            token.ThrowIfCancellationRequested();
            NodeUpdateResponses.Add(new NodeUpdateResponse
            {
                ResponseType = NodeUpdateResponseType.SyncAllNodes,
                UpdatedFolderNodeId = null,
                TargetNodes = baseNodes
            });

            await _syncAllNodesPublisher.PublishAsync(
                new SyncAllNodesEvent(SyncAllNodesEventType.CurrentCountEvent, baseNodes.Length), token);

            // Each top-level node's subtree is listed concurrently; the first failure ends the
            // wait and reaches the catches below.
            await Task.WhenAll(baseNodes.Select(x => GetNodesRecursiveAsync(x.NodeId, token)));

            _lastSyncTime = syncStartTime;
            // フル同期が完走したら差分同期の停止を解除する
            IsDeltaSyncHalted.Value = false;

            await _syncAllNodesPublisher.PublishAsync(
                new SyncAllNodesEvent(SyncAllNodesEventType.CurrentCountFull, 0), token);
        }
        catch (UnauthorizedAccessException)
        {
            // Cancelling the session token also disposes every timer subscription of the session.
            if (_cancellationTokenSource != null)
            {
                await _cancellationTokenSource.CancelAsync();
            }

            logContext.Builder.LogMessage("Unauthorized");
            await _apiUnauthorizedPublisher.PublishAsync(new ApiUnauthorizedEvent(), cancellationToken);
        }
        catch (DeviceRestrictedException e)
        {
            logContext.Builder.LogMessage($"DeviceRestricted: {e.DeviceStatus}");
            Suspend(e.DeviceStatus);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            logContext.Builder.LogMessage("Canceled");
        }
        finally
        {
            linkedCancellationTokenSource?.Dispose();
            try
            {
                // Saving and the Complete event run on every exit path; Complete uses no token so
                // it is sent even after a cancellation.
                await TrySaveAsync(logContext, sessionToken, cancellationToken);
                await _syncAllNodesPublisher.PublishAsync(
                    new SyncAllNodesEvent(SyncAllNodesEventType.Complete, 0), CancellationToken.None);
            }
            catch (Exception e)
            {
                logContext.Builder.LogException(e);
            }
            finally
            {
                // Example: this run read generation 1, then StartAsync raised it to 2 and reset
                // the flag; the old run then leaves the flag alone so a full sync of the new
                // session is not shown as finished.
                if (generation == Volatile.Read(in _sessionGeneration))
                {
                    IsSyncAllNodesRunning.Value = false;
                }
            }
        }
    }

    /// <summary>
    /// Lists one target, or the top level when target is null, and adds a response for a non-empty
    /// result. Only when the strategy reports exceedsLimit does it list each folder or base child
    /// in turn; otherwise no further listing is made under this target.
    /// </summary>
    private async Task GetNodesRecursiveAsync(Guid? target, CancellationToken cancellationToken)
    {
        var (nodes, exceedsLimit) = target.HasValue
            ? await _syncNodeTaskStrategy.GetNodesTask(target.Value, null, _apiClient, cancellationToken)
            : await _syncNodeTaskStrategy.GetNodesTask(null, _apiClient, cancellationToken);

        if (nodes.Length == 0) return;

        await _syncAllNodesPublisher.PublishAsync(
            new SyncAllNodesEvent(SyncAllNodesEventType.CurrentCountEvent, nodes.Length), cancellationToken);
        cancellationToken.ThrowIfCancellationRequested();

        NodeUpdateResponses.Add(new NodeUpdateResponse
        {
            ResponseType = NodeUpdateResponseType.SyncAllNodes,
            UpdatedFolderNodeId = null,
            TargetNodes = nodes
        });

        if (exceedsLimit)
        {
            var folderNodeIds = nodes
                .Where(x => x.NodeType is NodeType.Folder or NodeType.Base)
                .Select(x => x.NodeId)
                .ToArray();
            foreach (var folderNodeId in folderNodeIds)
            {
                await GetNodesRecursiveAsync(folderNodeId, cancellationToken);
            }
        }
    }

    /// <summary>
    /// Delta pull: asks which folders changed since _lastSyncTime, lists each folder's children and
    /// appends one ServerFolderUpdated response per folder. It returns at once if a delta pull is
    /// already running.
    /// </summary>
    public async Task SyncUpdatedFolderAsync(
        CancellationToken cancellationToken = default)
    {
        if (IsDownstreamRunning.Value) return;

        using var logContext = _logContextFactory.Create("NodeSynchronizer:SyncUpdatedFolderAsync");

        _cancellationTokenSource ??= new CancellationTokenSource();
        var sessionToken = _cancellationTokenSource.Token;
        var generation = Volatile.Read(in _sessionGeneration);
        using var linkedCancellationTokenSource =
            CancellationTokenSource.CreateLinkedTokenSource(sessionToken, cancellationToken);
        var token = linkedCancellationTokenSource.Token;

        try
        {
            IsDownstreamRunning.Value = true;

            var nodeIds = await _syncNodeTaskStrategy.GetUpdatedFoldersTask(_lastSyncTime, _apiClient, token);
            // レスポンスが返ってきた時点で制限値は超えていないので停止解除
            Resume();

            logContext.Builder.LogMessage($"Updated folders count: {nodeIds.Length}");
            logContext.Builder.LogJson(nodeIds);

            if (nodeIds.Any())
            {
                // The start point moves only when some folder was reported, and before the
                // children are fetched; an empty answer leaves it as it was.
                _lastSyncTime = _timeProvider.GetUtcNow().DateTime;
            }
            else
            {
                return;
            }

            var chunks = new List<(Guid NodeId, Node[] Nodes, int MinDepth, int Order)>(nodeIds.Length);
            for (var i = 0; i < nodeIds.Length; i++)
            {
                var nodeId = nodeIds[i];
                var (nodes, _) = await _syncNodeTaskStrategy.GetNodesTask(nodeId, 1, _apiClient, token);
                logContext.Builder.LogMessage($"Updated folder: {nodeId} - {nodes.Length} children");
                logContext.Builder.LogJson(nodes);

                // NodeShallowModels以外はDepthの設定無し
                var minDepth = nodes.Length != 0 ? nodes[0].Depth : int.MaxValue;
                chunks.Add((nodeId, nodes, minDepth, i));
            }

            token.ThrowIfCancellationRequested();
            // Shallower listings are appended first, and ties keep the server's order. Example: A
            // with children at depth 3, B at depth 1 and C with no children are appended as B, A,
            // C.
            foreach (var (nodeId, nodes, _, _) in chunks.OrderBy(x => x.MinDepth).ThenBy(x => x.Order))
            {
                NodeUpdateResponses.Add(new NodeUpdateResponse
                {
                    ResponseType = NodeUpdateResponseType.ServerFolderUpdated,
                    UpdatedFolderNodeId = nodeId,
                    TargetNodes = nodes
                });
            }
        }
        catch (TooManyUpdatedException)
        {
            logContext.Builder.LogMessage("Too many updated nodes.");
            Resume();
            // The halt is set only if this run belongs to the current session, so an old run
            // cannot halt a restarted one.
            if (generation == Volatile.Read(in _sessionGeneration))
            {
                // リモートに変更が大量にあるので差分取得は停止
                IsDeltaSyncHalted.Value = true;
            }
            _fileSystemEventPublisher.Publish(
                new FileSystemEvent(FileSystemEventType.TooManyUpdatedNodes));
        }
        catch (UnauthorizedAccessException)
        {
            logContext.Builder.LogMessage("Unauthorized");
            await _apiUnauthorizedPublisher.PublishAsync(new ApiUnauthorizedEvent(), cancellationToken);
        }
        catch (DeviceRestrictedException e)
        {
            logContext.Builder.LogMessage($"DeviceRestricted: {e.DeviceStatus}");
            Suspend(e.DeviceStatus);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
            logContext.Builder.LogMessage("Canceled");
        }
        finally
        {
            // The running flag and the save follow the same rules as in SyncAllNodesAsync: only
            // the current session resets the flag, and the save is skipped once a token is
            // cancelled.
            if (generation == Volatile.Read(in _sessionGeneration))
            {
                IsDownstreamRunning.Value = false;
            }

            try
            {
                await TrySaveAsync(logContext, sessionToken, cancellationToken);
            }
            catch (Exception e)
            {
                logContext.Builder.LogException(e);
            }
        }
    }

    /// <summary>
    /// Queues an upload of the node's content, unless any request with the same node id and drive
    /// timestamp is still in the queue. The index counts requests in every status, so an ended
    /// request blocks a repeat until ExportCompleted removes it.
    /// </summary>
    public void Modify(Node node, RequestSource source)
    {
        using var logContext = _logContextFactory.Create($"NodeSynchronizer:Modify:{source}");
        logContext.Builder.LogJson(node);

        if (_requestIndex.ContainsKey((node.NodeId, node.DriveTimestamp)))
        {
            logContext.Builder.LogMessage($"Already queued");
            return;
        }

        if (node is { NodeType: NodeType.File, Size: 0 })
        {
            logContext.Builder.LogMessage($"Empty file");
        }

        var modifyRequest = new UpstreamRequest
        {
            UpdatedType = UpdatedType.Modified,
            SourceNode = node with { },
            UpdatedTime = _timeProvider.GetUtcNow().DateTime
        };

        // 保存状態のコピーを渡せば、利用元のプロパティ変更による影響を無くせる
        UpstreamRequests.Add(modifyRequest);
    }

    /// <summary>
    /// Deletes are queued without a duplicate check; several deletes of one node go out as separate
    /// requests.
    /// </summary>
    public void Delete(Node node, RequestSource source)
    {
        using var logContext = _logContextFactory.Create($"NodeSynchronizer:Delete:{source}");
        logContext.Builder.LogJson(node);

        UpstreamRequests.Add(new UpstreamRequest
        {
            UpdatedType = UpdatedType.Deleted,
            SourceNode = node, // 削除対象を保持する場合があるので保存状態のコピーでなく実体を渡す
            UpdatedTime = _timeProvider.GetUtcNow().DateTime
        });
    }

    /// <summary>
    /// overwrittenNode may be null; the request keeps copies of all three nodes so later changes by
    /// the caller do not affect it.
    /// </summary>
    public void Move(Node node, Node newNode, Node overwrittenNode, RequestSource source)
    {
        using var logContext = _logContextFactory.Create($"NodeSynchronizer:Move:{source}");
        logContext.Builder.LogJson(node);
        logContext.Builder.LogJson(newNode);
        logContext.Builder.LogJson(overwrittenNode);

        var moveRequest = new UpstreamRequest
        {
            UpdatedType = UpdatedType.Moved,
            SourceNode = node with { },
            UpdatedTime = _timeProvider.GetUtcNow().DateTime,
            NewNode = newNode with { },
            OverWrittenNode = overwrittenNode == null ? null : overwrittenNode with { }
        };

        UpstreamRequests.Add(moveRequest);
    }

    /// <summary>
    /// Skips Failed and Waiting new-node modifies under the folder, then drops the folder from the
    /// set; its children are not sent and will not be picked up again as rejected later.
    /// </summary>
    public void ReleaseRejectedFolder(string folderPath)
    {
        foreach (var item in UpstreamRequests.ToSnapshot().Where(x =>
                 (x.Status == UpstreamStatus.Failed || x.Status == UpstreamStatus.Waiting) &&
                 IsNewNodeModify(x) &&
                 FileSystem.IsUnderFolder(x.SourceNode.FullPath, folderPath)))
        {
            MarkSkipped(item);
        }

        _rejectedFolders.TryRemove(folderPath, out _);
    }

    /// <summary>
    /// Drops the folder from the set without touching queued requests, so Waiting children can be
    /// sent on later passes.
    /// </summary>
    public void ForgetRejectedFolder(string folderPath)
    {
        _rejectedFolders.TryRemove(folderPath, out _);
    }

    /// <summary>
    /// Collect the full paths of new folders that still have pending or failed creation.
    /// Returns null when the queue holds no new folder, so callers can skip ancestor checks entirely.
    /// </summary>
    private HashSet<string>? CollectPendingNewFolders()
    {
        HashSet<string>? pendingNewFolders = null;
        foreach (var request in UpstreamRequests)
        {
            // Failed creations count too, so children of a folder that gave up stay blocked until
            // a Retry or a release.
            if (IsNewNodeModify(request) &&
                request.SourceNode.NodeType == NodeType.Folder &&
                request.Status is UpstreamStatus.Failed or UpstreamStatus.Waiting or UpstreamStatus.Queued or UpstreamStatus.FileUploading or UpstreamStatus.Committed)
            {
                pendingNewFolders ??= new HashSet<string>(StringComparer.Ordinal);
                pendingNewFolders.Add(request.SourceNode.FullPath);
            }
        }

        return pendingNewFolders;
    }

    /// <summary>
    /// Walks up the backslash-separated parent path, checking each level against the set with
    /// ordinal comparison. Example: \A\B\C checks \A\B\C, \A\B and \A, then stops because the last
    /// separator is at index 0. Empty or root paths are not checked.
    /// </summary>
    private static bool HasPendingNewAncestor(Node node, HashSet<string> pendingNewFolders)
    {
        string directory = node.ParentDirectory;
        while (!string.IsNullOrEmpty(directory) && directory != @"\")
        {
            if (pendingNewFolders.Contains(directory))
            {
                return true;
            }

            var separator = directory.LastIndexOf('\\');
            if (separator <= 0)
            {
                break;
            }

            directory = directory[..separator];
        }

        return false;
    }
    /// <summary>
    /// Try to select the request into the current upstream pass.
    /// Only true modifications may join a node that is already scheduled in this pass,
    /// which lets a second write overlap a running create. A move or delete
    /// sharing a node with an already selected target waits for the next pass, so no async local mutation is in flight.
    /// </summary>
    private static bool TrySelectNode(
        Dictionary<Guid, bool> selectedNodes,
        UpstreamRequest request)
    {
        // Only a modify of a file counts as shareable; a folder modify, a delete or a move claims
        // its nodes exclusively.
        var modified = request is { UpdatedType: UpdatedType.Modified, SourceNode: { NodeType: NodeType.File } };

        // A node conflicts when it is already taken, unless both the first taker and this request
        // are file modifies. Example: modify F then modify F passes; modify F then move F to G
        // fails; move H to G then delete G fails.
        bool Conflicts(Guid nodeId) =>
            selectedNodes.TryGetValue(nodeId, out var initialModify) && !(initialModify && modified);

        // The destination is claimed only when it is a different node from the source.
        Guid? destinationNodeId = request.NewNode != null && request.NewNode.NodeId != request.SourceNode.NodeId
            ? request.NewNode.NodeId
            : null;
        if (Conflicts(request.SourceNode.NodeId) || destinationNodeId.HasValue && Conflicts(destinationNodeId.Value))
        {
            return false;
        }

        // TryAdd keeps the first taker's flag, so a later file modify sharing the node cannot turn
        // an exclusive claim into a shareable one.
        selectedNodes.TryAdd(request.SourceNode.NodeId, modified);
        if (destinationNodeId.HasValue)
        {
            selectedNodes.TryAdd(destinationNodeId.Value, modified);
        }

        return true;
    }

    private static bool IsNewNodeModify(UpstreamRequest request)
    {
        // Matches a modify whose source has no server timestamp; the rejected-folder and ancestor
        // rules apply only to these.
        return request is { UpdatedType: UpdatedType.Modified, SourceNode.ServerTimestamp: null };
    }

    private bool IsUnderRejectedFolder(UpstreamRequest request)
    {
        return IsNewNodeModify(request) &&
               _rejectedFolders.Keys.Any(folder =>
                   FileSystem.IsUnderFolder(request.SourceNode.FullPath, folder));
    }

    private void MarkSkipped(UpstreamRequest request)
    {
        request.Status = UpstreamStatus.Skipped;
        request.SyncStartTime = _timeProvider.GetUtcNow().DateTime;
        request.SyncEndTime = _timeProvider.GetUtcNow().DateTime;
        // A status change does not fire the list observers, so the queue is flagged for saving
        // here.
        Volatile.Write(ref _queueDirty, true);
    }

    public bool HasPendingModify(Guid nodeId)
    {
        return UpstreamRequests.Any(x =>
            x.UpdatedType == UpdatedType.Modified &&
            x.SourceNode.NodeId == nodeId &&
            x.Status is UpstreamStatus.Waiting or UpstreamStatus.Queued or UpstreamStatus.FileUploading or UpstreamStatus.Committed);
    }

    /// <summary>
    /// True for any modify of the node that is neither Waiting nor Skipped, which covers
    /// in-progress statuses and end statuses such as Completed, Failed or Aborted.
    /// </summary>
    public bool HasDispatchedModify(Guid nodeId)
    {
        return UpstreamRequests.Any(x =>
            x.UpdatedType == UpdatedType.Modified &&
            x.SourceNode.NodeId == nodeId &&
            x.Status != UpstreamStatus.Skipped &&
            x.Status != UpstreamStatus.Waiting);
    }

    /// <summary>
    /// Remove in-memory modifies targeting the node except those already dispatched.
    /// Returns true when a dispatched modify remains and may still commit the superseded content.
    /// </summary>
    public bool SupersedeModify(Guid nodeId)
    {
        var inFlight = false;
        foreach (var pending in UpstreamRequests.Where(x =>
                     x.UpdatedType == UpdatedType.Modified && x.SourceNode.NodeId == nodeId).ToArray())
        {
            // Waiting modifies are ended here with start and end times, so ExportCompleted removes
            // them after its 5 second delay.
            if (pending.Status == UpstreamStatus.Waiting)
            {
                // 最終同期時間（downstream）の実行時、同期待ちキューにあるものは
                // 対象を超えてしまうので取り除きたいが、取り出し済みCommitは取り除けない
                pending.Status = UpstreamStatus.Skipped;
                pending.SyncStartTime = _timeProvider.GetUtcNow().DateTime;
                pending.SyncEndTime = _timeProvider.GetUtcNow().DateTime;
            }
            else if (pending.Status != UpstreamStatus.Skipped)
            {
                inFlight = true;
            }
        }

        return inFlight;
    }

    /// <summary>
    /// Manual retry: each Failed request is replaced by a reset copy at the end of the queue, and
    /// each automatic retry still waiting is made due at once.
    /// </summary>
    public void Retry()
    {
        foreach (var item in UpstreamRequests.ToSnapshot())
        {
            if (item.Status == UpstreamStatus.Failed)
            {
                var newInstance = item.Reset();
                // With RetryCount at 1 the next failure waits RetryIntervals[0] and only the later
                // steps remain, so a manual retry gets three automatic retries before giving up.
                newInstance.RetryCount = 1;

                // Removing before adding keeps the index count right: the remove lowers it and the
                // add raises it again for the new instance.
                UpstreamRequests.Remove(item);
                UpstreamRequests.Add(newInstance);
            }
            else if (item is { Status: UpstreamStatus.Waiting, NextRetryTime: not null })
            {
                // HTTP系の自動再試行待ちを手動で即時再試行に切り替える
                item.NextRetryTime = null;
            }
        }
    }

    /// <summary>
    /// Schedules another try if allowed; otherwise a file modify is stashed and aborted when the
    /// stash works, and any other request is marked Failed. Each give-up adds a response for the
    /// apply side.
    /// </summary>
    private void HandleUpstreamFailure(
        UpstreamRequest request,
        Exception? exception,
        LogBuilder logBuilder)
    {
        if (TryScheduleRetry(request, exception, logBuilder))
        {
            return;
        }

        logBuilder.LogMessage($"Give up after {RetryIntervals.Length} retries: {request.UpdatedType} {request.SourceNode.NodeId}");

        if (request is { UpdatedType: UpdatedType.Modified, SourceNode: { NodeType: NodeType.File } } &&
            TryStash(request, logBuilder))
        {
            request.Status = UpstreamStatus.Aborted;
            // stashしたnodeIdの旧modifyが消えないとCleanupのTSオーバーライド判定で素通りして残骸扱いになる
            SupersedeModify(request.SourceNode.NodeId);
            NodeUpdateResponses.Add(new NodeUpdateResponse
            {
                ResponseType = NodeUpdateResponseType.Aborted,
                TargetNode = request.SourceNode
            });
        }
        else
        {
            request.Status = UpstreamStatus.Failed;
            NodeUpdateResponses.Add(new NodeUpdateResponse
            {
                ResponseType = NodeUpdateResponseType.Failed,
                TargetNode = request.SourceNode
            });
        }
    }

    private bool TryStash(UpstreamRequest request, LogBuilder logBuilder)
    {
        try
        {
            _fileContentsProvider.StashConflictFile(request.SourceNode.NodeId, request.SourceNode.Name);
            logBuilder.LogMessage("Stashed: " + request.SourceNode.FullPath);
            return true;
        }
        catch (Exception stashException)
        {
            logBuilder.LogMessage("Stash failed, keep in drive: " + request.SourceNode.FullPath);
            logBuilder.LogException(stashException);
            return false;
        }
    }

    /// <summary>
    /// Temporary HTTP failures always retry after UnavailableRetryInterval without using a step.
    /// Others use RetryIntervals: starting at RetryCount 0 they wait 10, 10, 30 and 60 seconds, and
    /// with RetryCount 4 the next failure gives up.
    /// </summary>
    private bool TryScheduleRetry(UpstreamRequest request, Exception? exception, LogBuilder logBuilder)
    {
        var unavailable = exception != null && IsTemporarilyUnavailable(exception);
        if (!unavailable && request.RetryCount > RetryIntervals.Length)
        {
            return false;
        }

        TimeSpan interval;
        if (unavailable)
        {
            interval = UnavailableRetryInterval;
        }
        else
        {
            // Math.Max maps a RetryCount of 0 to the first step, so counts 0 and 1 both wait 10
            // seconds.
            interval = RetryIntervals[Math.Max(request.RetryCount, 1) - 1];
            request.RetryCount++;
        }

        request.AutoRetryCount++;
        request.Status = UpstreamStatus.Waiting;
        // 再送時にファイル全体の再アップロードへ入らせる（BusyWait中に書き足された分を拾う）
        request.BytesTransferred = 0;
        request.LastChunkUpdatedTime = null;
        // SelectUpstreamTargets skips the request and holds its nodes until this time passes, or
        // until Retry clears it.
        request.NextRetryTime = _timeProvider.GetUtcNow().DateTime + interval;
        logBuilder.LogMessage(
            $"Schedule auto retry({request.AutoRetryCount}) after {interval.TotalSeconds}s (unavailable={unavailable}): {request.UpdatedType} {request.SourceNode.NodeId}");
        return true;
    }

    // 502-504= APIゲートウェイまたはロードバランサーが5秒以内にLocal Serviceの応答を受け取れない結果、タイムアウトしました。
    // その他= OSの再起動
    internal static bool IsTemporarilyUnavailable(Exception exception)
    {
        // Walks the whole InnerException chain; a null StatusCode counts too, since
        // HttpRequestException has no status code when no response arrived.
        for (Exception? current = exception; current != null; current = current.InnerException)
        {
            if (current is HttpRequestException { StatusCode: null or HttpStatusCode.BadGateway or HttpStatusCode.ServiceUnavailable or HttpStatusCode.GatewayTimeout })
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Every failure becomes a Failed response; Unauthorized also publishes the event and a device
    /// restriction suspends uploads.
    /// </summary>
    public async Task<ProtectNodeResponse> ProtectNodeAsync(Node node, CancellationToken cancellationToken = default)
    {
        using var logContext = _logContextFactory.Create("NodeSynchronizer:ProtectNodeAsync");

        try
        {
            return await _apiClient.ProtectNodeAsync(node, cancellationToken);
        }
        catch (UnauthorizedAccessException)
        {
            logContext.Builder.LogMessage("Unauthorized");
            await _apiUnauthorizedPublisher.PublishAsync(new ApiUnauthorizedEvent(), cancellationToken);
            return new ProtectNodeResponse() { Status = ProtectStatus.Failed };
        }
        catch (DeviceRestrictedException e)
        {
            logContext.Builder.LogMessage($"DeviceRestricted: {e.DeviceStatus}");
            Suspend(e.DeviceStatus);
            return new ProtectNodeResponse() { Status = ProtectStatus.Failed };
        }
        catch (Exception e)
        {
            logContext.Builder.LogException(e);
            return new ProtectNodeResponse() { Status = ProtectStatus.Failed };
        }
    }

    /// <summary>
    /// Same failure handling as ProtectNodeAsync, calling the unprotect endpoint instead.
    /// </summary>
    public async Task<ProtectNodeResponse> UnprotectNodeAsync(Node node, CancellationToken cancellationToken = default)
    {
        using var logContext = _logContextFactory.Create("NodeSynchronizer:UnprotectNodeAsync");

        try
        {
            return await _apiClient.UnprotectNodeAsync(node, cancellationToken);
        }
        catch (UnauthorizedAccessException)
        {
            logContext.Builder.LogMessage("Unauthorized");
            await _apiUnauthorizedPublisher.PublishAsync(new ApiUnauthorizedEvent(), cancellationToken);
            return new ProtectNodeResponse() { Status = ProtectStatus.Failed };
        }
        catch (DeviceRestrictedException e)
        {
            logContext.Builder.LogMessage($"DeviceRestricted: {e.DeviceStatus}");
            Suspend(e.DeviceStatus);
            return new ProtectNodeResponse() { Status = ProtectStatus.Failed };
        }
        catch (Exception e)
        {
            logContext.Builder.LogException(e);
            return new ProtectNodeResponse() { Status = ProtectStatus.Failed };
        }
    }

    /// <summary>
    /// Returns null on any failure, with the same Unauthorized and device handling as the protect
    /// calls; the Unauthorized event is published without being awaited.
    /// </summary>
    public async Task<FileProtectedStatus?> GetFileProtectedStatusAsync(Node node,
        CancellationToken cancellationToken)
    {
        using var logContext = _logContextFactory.Create("NodeSynchronizer:GetFileProtectedStatusAsync");

        try
        {
            return await _apiClient.GetFileProtectedStatusAsync(node.NodeId, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (UnauthorizedAccessException)
        {
            logContext.Builder.LogMessage("Unauthorized");
            _apiUnauthorizedPublisher.PublishAsync(new ApiUnauthorizedEvent());
            return null;
        }
        catch (DeviceRestrictedException e)
        {
            logContext.Builder.LogMessage($"DeviceRestricted: {e.DeviceStatus}");
            Suspend(e.DeviceStatus);
            return null;
        }
        catch (Exception e)
        {
            logContext.Builder.LogException(e);
            return null;
        }
    }

    /// <summary>
    /// Resets all in-memory state, then restores the queue, responses and start point from the data
    /// file if it exists. A missing path or file gives a fresh start; a file that deserializes to
    /// null throws.
    /// </summary>
    private async Task LoadAsync(bool skipSync = false)
    {
        using var logContext = _logContextFactory.Create("NodeSynchronizer.LoadAsync");

        // Clear fires the reset observer, which empties _requestIndex; AddRange below adds the
        // restored requests to it again.
        UpstreamRequests.Clear();
        NodeUpdateResponses.Clear();
        _rejectedFolders.Clear();
        _lastSyncTime = DateTime.MinValue;
        Suspension.Value = null;
        // With skipSync a delta halt from before survives the restart, since no fetch runs here to
        // recheck it.
        if (!skipSync)
        {
            IsDeltaSyncHalted.Value = false;
        }

        if (String.IsNullOrEmpty(_driveEnvironments.SyncManagerDataFile))
        {
            return;
        }

        if (!File.Exists(_driveEnvironments.SyncManagerDataFile))
        {
            return;
        }

        var bytes = await File.ReadAllBytesAsync(_driveEnvironments.SyncManagerDataFile);
        var syncManagerData = MemoryPackSerializer.Deserialize<NodeSynchronizerData>(bytes);
        if (syncManagerData == null)
        {
            throw new InvalidOperationException("Failed to load nodes.");
        }

        logContext.Builder.LogMessage($"UpstreamRequests: {syncManagerData.UpstreamRequests.Length}");
        // Requests cut off mid-send are reset to Waiting with no transfer progress, so the next
        // pass sends them again from the start.
        foreach (var item in syncManagerData.UpstreamRequests.Where(x =>
                     x.Status is UpstreamStatus.Queued or UpstreamStatus.FileUploading or UpstreamStatus.Committed))
        {
            // Committed状態の操作は最初からやり直してもらう。
            logContext.Builder.LogMessage($"Requeue interrupted request: {item.UpdatedType} {item.Status} {item.SourceNode.NodeId}");
            item.Status = UpstreamStatus.Waiting;
            // blobの転送途中で切断されていたら先頭ブロックから送り直す（アップロードセッションはプロセスごと失われて残骸化する）
            item.BytesTransferred = 0;
            item.LastChunkUpdatedTime = null;
        }

        UpstreamRequests.AddRange(syncManagerData.UpstreamRequests);

        logContext.Builder.LogMessage($"NodeUpdateResponses: {syncManagerData.NodeUpdateResponses.Length}");
        NodeUpdateResponses.AddRange(syncManagerData.NodeUpdateResponses);
        if (syncManagerData.LastSyncTime != null)
        {
            _lastSyncTime = syncManagerData.LastSyncTime.Value;
        }

        logContext.Builder.LogMessage($"LastSyncTime: {_lastSyncTime}");

        if (!skipSync)
        {
            logContext.Builder.LogMessage($"SyncUpdatedFolderAsync");
            await SyncUpdatedFolderAsync();
        }
        else
        {
            logContext.Builder.LogMessage($"Skip SyncUpdatedFolderAsync");
        }
    }
}
