/*
 * Keeps an in-memory tree of nodes keyed by virtual path, which a file-system front end reads and
 * edits through calls such as Create, OpenFile, WriteFile, Move, Delete and CloseFile. Each edit
 * marks a node's status, and the node synchronizer is asked to upload the change; its responses
 * come back through a single-reader channel and are applied one at a time. Timers started by
 * StartAsync do several jobs: push nodes left pending for more than 3 s, debounce deletions, save
 * a snapshot when the tree is dirty, roll back folders the server rejected, and evaluate
 * auto-protect sessions. Auto-protect state lives under _autoProtectLock, and its server calls run
 * one after another on a task chain. Conflict locks show a file as read-only after the server
 * overwrote it while it was open. StartAsync must run before the other calls; StopAsync suspends
 * sessions, drains the response consumer and writes a final save.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using MemoryPack;
using MessagePipe;
using ObservableCollections;
using R3;

namespace DriveV4.Core;

/// <summary>
/// DisposeAsync only forwards to StopAsync, so disposing an instance that was never started or is
/// already stopped does nothing further.
/// </summary>
public class FileSystem : BindableBase, IFileSystem, IAsyncDisposable
{
    /// <summary>
    /// Only paths that begin with this prefix qualify for auto protection. The comparison is
    /// ordinal and includes the trailing backslash, so the folder's own path never matches, only
    /// entries below it.
    /// </summary>
    private const string SharedFolderPrefix = @"\共有フォルダ\";

    /// <summary>
    /// A session whose unprotect call has failed this many times is dropped by
    /// ReleaseAutoProtectAsync, and the server-side protection is left as it is. Attempts are
    /// spaced at least AutoProtectReleaseRetryInterval apart.
    /// </summary>
    internal const int AutoProtectMaxReleaseAttempts = 30;

    /// <summary>
    /// The lookup uses the set's OrdinalIgnoreCase comparer, so a process name in any letter case
    /// matches.
    /// </summary>
    private static bool IsAutoProtectProcess(string processName)
    {
        return AutoProtectProcessNames.Contains(processName);
    }

    /// <summary>
    /// Decides whether a newly opened file should get a protection session. The checks run in order
    /// and the first failing one returns false: the path must be under SharedFolderPrefix, the last
    /// path segment must carry one of AutoProtectExtensions, the node must not be hidden or a
    /// recognised temporary file, and the user must hold edit or admin permission. Any existing
    /// protection blocks it, the user's own included.
    /// </summary>
    private bool IsAutoProtectTarget(string path, Node node, string processName)
    {
        if (!path.StartsWith(SharedFolderPrefix, StringComparison.Ordinal))
        {
            return false;
        }
        if (!AutoProtectExtensions.Contains(Path.GetExtension(GetVirtualName(path))))
        {
            return false;
        }
        if (node.Hidden)
        {
            return false;
        }
        // Both conditions must hold to reject: the node's temporary flag, and a match of the name
        // or attributes against the temporary-file rules for this process.
        if (node.IsTemporaryFile && IsTemporaryFile(processName, path, node.Attributes))
        {
            return false;
        }
        if (!(node.EditPermission || node.AdminPermission))
        {
            return false;
        }
        // 他ユーザの保護状態を奪わない
        return node.FileProtected is null;
    }

    /// <summary>
    /// Opens or joins an auto-protect session for a file handle held by one of the listed
    /// processes. A handle reopening the same path with the same NodeId joins the existing session,
    /// even when it is read-only. A new session needs three things: writeData, the user setting,
    /// and IsAutoProtectTarget. A new session either waits for the upload to settle (PendingUpload)
    /// or asks the server for protection at once (AcquireInFlight).
    /// </summary>
    private void TrackAutoProtectOpen(string path, Node node, bool writeData, ProcessInfo processInfo, LogContext? logContext)
    {
        if (node.NodeType != NodeType.File || processInfo.HandleContext is not { } handle)
        {
            return;
        }
        if (!IsAutoProtectProcess(processInfo.ProcessName))
        {
            return;
        }
        // The time is read before taking the lock and is stored as LastActivityTicks. The
        // quiet-period and upload-wait checks in EvaluateAutoProtectSessions measure from this
        // value.
        var now = _timeProvider.GetUtcNow().Ticks;
        lock (_autoProtectLock)
        {
            // A session found at the path but with a different NodeId falls through to the
            // replacement below, after the new-session gates.
            if (_autoProtectSessions.TryGetValue(path, out var session) && session.NodeId == node.NodeId)
            {
                // Office は保存のたびにハンドルを閉じて開き直すので、既存のセッションに合流する
                session.Handles.Add(handle);
                session.LastActivityTicks = now;
                session.OwnerProcessId = processInfo.ProcessId;
                session.OwnerProcessName = processInfo.ProcessName;
                // This reverse map lets TrackAutoProtectClose and TrackAutoProtectMove find the
                // session from the handle alone, because those calls carry no path.
                _autoProtectHandles[handle] = path;
                // Clearing Suspended takes the session off the suspended release path.
                // EvaluateAutoProtectSessions otherwise treats a suspended, protected session as
                // due for release once its owner process is gone.
                if (session.Suspended)
                {
                    session.Suspended = false;
                    logContext?.Builder.LogMessage($"AutoProtect resumed: {path}"); // ex: AutoProtect resumed: \共有フォルダ\foo.docx
                }
                return;
            }

            // The remaining conditions apply only when creating a session. A read-only open, a
            // disabled setting or a file that is not a target never starts protection.
            if (!writeData || !_userConfigService.UserConfig.AutoProtectOfficeFiles || !IsAutoProtectTarget(path, node, processInfo.ProcessName))
            {
                return;
            }

            // ノードが置き換わったセッションは捨てて張り直す
            if (session is not null)
            {
                logContext?.Builder.LogMessage($"AutoProtect session dropped (node replaced): {path}");
            }
            // アップロード未確定ノード（新規作成 / ローカル編集中）はアップロード完了まで保護を待つ
            var hasUnsyncedChanges = node.ServerTimestamp is null || HasUnsyncedLocalChanges(node);
            // The user id is captured now. EvaluateAutoProtectSessions compares it with the
            // current token and drops the session without unprotecting if the user has changed.
            session = new AutoProtectSession(path, node.NodeId, _tokenService.Token?.UserId)
            {
                AcquireInFlight = !hasUnsyncedChanges,
                PendingUpload = hasUnsyncedChanges,
                LastActivityTicks = now,
                OwnerProcessId = processInfo.ProcessId,
                OwnerProcessName = processInfo.ProcessName,
            };
            session.Handles.Add(handle);
            // Storing by path replaces any stale session. Work already queued for the old session
            // keeps its own reference, and RemoveAutoProtectSession compares identity, so the old
            // session cannot remove the new one.
            _autoProtectSessions[path] = session;
            _autoProtectHandles[handle] = path;
            if (hasUnsyncedChanges)
            {
                logContext?.Builder.LogMessage($"AutoProtect waiting for upload: {path} ({processInfo.ProcessName})"); // ex: AutoProtect waiting for upload: \共有フォルダ\foo.docx (WINWORD.EXE)
            }
            else
            {
                logContext?.Builder.LogMessage($"AutoProtect requested: {path} ({processInfo.ProcessName})"); // ex: AutoProtect requested: \共有フォルダ\foo.docx (WINWORD.EXE)
                // EnqueueAutoProtect takes _autoProtectLock again. This is allowed because the
                // monitor is reentrant for the thread that already holds it.
                EnqueueAutoProtect(() => AcquireAutoProtectAsync(session));
            }
        }
    }

    // 移動したハンドルを移動元のセッションから外し、移動先パスのセッションへ付け替える
    private void TrackAutoProtectMove(string destinationPath, ProcessInfo processInfo, LogContext? logContext)
    {
        // Handle 0 is excluded here as well as null. Processes outside AutoProtectProcessNames are
        // ignored.
        if (processInfo.HandleContext is not { } handle || handle is 0 || !IsAutoProtectProcess(processInfo.ProcessName))
        {
            return;
        }
        lock (_autoProtectLock)
        {
            // The handle leaves the source session, but the session itself stays. With no handles
            // left, EvaluateAutoProtectSessions will later release or drop it after the quiet
            // period.
            if (_autoProtectHandles.Remove(handle, out var sourcePath)
                && _autoProtectSessions.TryGetValue(sourcePath, out var sourceSession))
            {
                sourceSession.Handles.Remove(handle);
                sourceSession.LastActivityTicks = _timeProvider.GetUtcNow().Ticks;
            }
        }
        // This runs after Move has stored the node at its new path, so the lookup sees the moved
        // record. Passing writeData true lets a rename start a new session at the destination.
        if (_nodes.TryGetValue(destinationPath, out var node))
        {
            TrackAutoProtectOpen(destinationPath, node, writeData: true, processInfo, logContext);
        }
    }

    /// <summary>
    /// Drops the handle from whatever session holds it, for any process. The session stays;
    /// resetting LastActivityTicks makes the quiet period count from this close, so a quick reopen
    /// within 5 s rejoins without a release.
    /// </summary>
    private void TrackAutoProtectClose(ProcessInfo processInfo)
    {
        if (processInfo.HandleContext is not { } handle)
        {
            return;
        }
        lock (_autoProtectLock)
        {
            if (!_autoProtectHandles.Remove(handle, out var path) || !_autoProtectSessions.TryGetValue(path, out var session))
            {
                return;
            }
            session.Handles.Remove(handle);
            session.LastActivityTicks = _timeProvider.GetUtcNow().Ticks;
        }
    }

    // 全セッションのハンドルを外し、保護中または処理中のセッションは中断状態にする
    public void SuspendAutoProtection()
    {
        // Called by StopAsync. Every session loses its handles. A session that is protected or
        // waiting on a server call is kept as Suspended, so a later evaluation can still release
        // it; any other session, including one only waiting for upload, is discarded.
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":AutoProtect:Suspend");
        lock (_autoProtectLock)
        {
            // ToArray takes a copy because entries are removed from the dictionary inside the
            // loop.
            foreach (var session in _autoProtectSessions.Values.ToArray())
            {
                session.Handles.Clear();
                if (session.AutoProtected || session.AcquireInFlight || session.ReleaseInFlight)
                {
                    session.Suspended = true;
                    logContext.Builder.LogMessage($"Suspended: {session.Path}"); // ex: AutoProtect Suspended: \共有フォルダ\foo.csv
                }
                else
                {
                    _autoProtectSessions.Remove(session.Path);
                }
            }
            _autoProtectHandles.Clear();
        }
    }

    // 1 秒おきの評価。保護の取得と解除の要求を積む
    internal void EvaluateAutoProtectSessions()
    {
        // Runs every second from a timer set up in StartAsync. Under the lock, it sorts sessions
        // into those waiting for upload and those due for release. Outside the lock, it checks
        // nodes and process liveness, which can be slow. It then takes the lock again and
        // re-checks each session before queuing a server call, because handles may have attached
        // in between.
        var now = _timeProvider.GetUtcNow();
        var nowTicks = now.Ticks;
        var myUserId = _tokenService.Token?.UserId;
        // Owner id and name are copied while locked, so the liveness check uses the values seen at
        // classification time.
        var releaseCandidates = new List<(AutoProtectSession Session, int OwnerProcessId, string OwnerProcessName)>();
        // アップロード完了を待って保護を取るセッション
        var pendingCandidates = new List<AutoProtectSession>();
        lock (_autoProtectLock)
        {
            if (_autoProtectSessions.Count == 0)
            {
                return;
            }
            foreach (var session in _autoProtectSessions.Values.ToArray())
            {
                // Upload-waiting sessions never take the release path. With live handles and not
                // suspended they become candidates; otherwise they are dropped once idle for the
                // quiet period.
                if (session.PendingUpload)
                {
                    if (session.Handles.Count > 0 && !session.Suspended)
                    {
                        pendingCandidates.Add(session);
                        continue;
                    }
                    // ハンドルが残っていないセッションは静穏期間後に捨てる
                    if (nowTicks - session.LastActivityTicks >= AutoProtectQuietPeriod.Ticks)
                    {
                        _autoProtectSessions.Remove(session.Path);
                    }
                    continue;
                }
                // Sessions with open handles, or with a server call in flight, are left alone on
                // this tick.
                if (session.Handles.Count > 0 || session.AcquireInFlight || session.ReleaseInFlight)
                {
                    continue;
                }
                // The quiet period is 5 s, or 50,000,000 ticks. For example, with the last close
                // at t, the session counts as expired from t+5 s.
                var expired = nowTicks - session.LastActivityTicks >= AutoProtectQuietPeriod.Ticks;
                if (!session.AutoProtected)
                {
                    // 保護していないセッションは解除を経ずに静穏期間後に捨てる
                    if (expired)
                    {
                        _autoProtectSessions.Remove(session.Path);
                    }
                    continue;
                }
                // A protected session becomes due for release only when it is suspended or has
                // been idle past the quiet period.
                if (!(session.Suspended || expired))
                {
                    continue;
                }
                // NextReleaseAttemptTicks starts at 0, so the first release is not delayed. After
                // a failure it holds the retry time set by ReleaseAutoProtectAsync.
                if (now.Ticks < session.NextReleaseAttemptTicks)
                {
                    continue;
                }
                releaseCandidates.Add((session, session.OwnerProcessId, session.OwnerProcessName));
            }
        }
        if (releaseCandidates.Count == 0 && pendingCandidates.Count == 0)
        {
            return;
        }

        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":AutoProtect:Evaluate");
        foreach (var session in pendingCandidates)
        {
            // If the node has gone or been replaced by another NodeId, the session no longer
            // describes the file and is dropped.
            if (!_nodes.TryGetValue(session.Path, out var node) || node.NodeId != session.NodeId)
            {
                logContext.Builder.LogMessage($"Dropped (node not found): {session.Path}"); // ex: AutoProtect Dropped (node not found): \共有フォルダ\foo.xlsx
                lock (_autoProtectLock)
                {
                    RemoveAutoProtectSession(session);
                }
                continue;
            }
            // The upload counts as settled only when all three hold: the server knows the node,
            // the node is locally clean, and the synchronizer has no queued modify for it.
            if (node.ServerTimestamp is not null && !HasUnsyncedLocalChanges(node) && !_nodeSynchronizer.HasPendingModify(node.NodeId))
            {
                lock (_autoProtectLock)
                {
                    // Re-checked under the lock, because the last handle may have closed or the
                    // state may have changed while the node was read outside it.
                    if (!session.PendingUpload || session.Handles.Count == 0)
                    {
                        continue;
                    }
                    // Protection by anyone, as seen on this node snapshot, means the session gives
                    // up instead of acquiring.
                    if (node.FileProtected is not null)
                    {
                        // 別ユーザの保護が見えた: 保護しない
                        RemoveAutoProtectSession(session);
                        continue;
                    }
                    session.PendingUpload = false;
                    session.AcquireInFlight = true;
                    logContext.Builder.LogMessage($"Uploaded, protect requested: {session.Path}"); // ex: AutoProtect Uploaded, protect requested: \共有フォルダ\foo.docx
                    EnqueueAutoProtect(() => AcquireAutoProtectAsync(session));
                }
            }
        }
        foreach (var (session, ownerProcessId, ownerProcessName) in releaseCandidates)
        {
            // 取得後に別ユーザへ変わっていたら解除しない
            if (session.UserId != myUserId)
            {
                logContext.Builder.LogMessage($"Dropped (user changed): {session.Path}"); // ex: AutoProtect Dropped (user changed): \共有フォルダ\foo.docx
                lock (_autoProtectLock)
                {
                    RemoveAutoProtectSession(session);
                }
                continue;
            }
            // 中断中で所有プロセスがまだ動いていれば再開を待つ
            if (session.Suspended && IsProcessAlive(ownerProcessId, ownerProcessName))
            {
                continue;
            }
            if (!_nodes.TryGetValue(session.Path, out var node) || node.NodeId != session.NodeId)
            {
                logContext.Builder.LogMessage($"Dropped (node not found): {session.Path}"); // ex: AutoProtect Dropped (node not found): \共有フォルダ\foo.xlsx
                lock (_autoProtectLock)
                {
                    RemoveAutoProtectSession(session);
                }
                continue;
            }
            // 解除がローカル編集を上書きしないよう、アップロードの確定を確認する
            var uploadSettled = !HasUnsyncedLocalChanges(node) && !_nodeSynchronizer.HasPendingModify(node.NodeId);
            lock (_autoProtectLock)
            {
                // ロック外にいる間にまたハンドルが付いたらやめる
                if (session.Handles.Count > 0 || session.AcquireInFlight || session.ReleaseInFlight || !session.AutoProtected)
                {
                    continue;
                }
                // アップロードが確定していなければ上限時間まで解除を待つ
                if (!uploadSettled && nowTicks - session.LastActivityTicks < AutoProtectMaxUploadWait.Ticks)
                {
                    continue;
                }
                // Set before queuing, so later ticks skip the session until
                // ReleaseAutoProtectAsync clears the flag.
                session.ReleaseInFlight = true;
                logContext.Builder.LogMessage($"Release requested: {session.Path} (suspended={session.Suspended}, uploadSettled={uploadSettled})"); // ex: AutoProtect Release requested: \共有フォルダ\foo.csv (suspended=True, uploadSettled=False)
                EnqueueAutoProtect(() => ReleaseAutoProtectAsync(session));
            }
        }
    }

    private void EnqueueAutoProtect(Func<Task> work)
    {
        lock (_autoProtectLock)
        {
            // Each unit of work is chained onto the previous tail. TaskContinuationOptions.None
            // runs the continuation even if the previous link faulted, and Unwrap makes the tail
            // finish only when the async work itself finishes. Acquire and release calls therefore
            // run one at a time, in queue order.
            _autoProtectQueue = _autoProtectQueue.ContinueWith(_ => work(), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default).Unwrap();
        }
    }

    /// <summary>
    /// Asks the server to protect the session's node and records the outcome. The status stays
    /// Failed if the node is missing, replaced or the call throws. On Success or AlreadyProtected,
    /// the server's record is merged into the local node. Only Success marks the session as owning
    /// the protection.
    /// </summary>
    private async Task AcquireAutoProtectAsync(AutoProtectSession session)
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":AutoProtect:Acquire");
        logContext.Builder.LogMessage(session.Path); // ex: \共有フォルダ\foo.docx
        var status = ProtectStatus.Failed;
        Node? serverNode = null;
        try
        {
            if (!_nodes.TryGetValue(session.Path, out var node) || node.NodeId != session.NodeId)
            {
                logContext.Builder.LogMessage("Node not found"); // ex: -
            }
            else
            {
                // DriveId is taken from the current user config rather than the stored node.
                var response = await _nodeSynchronizer.ProtectNodeAsync(node with { DriveId = _userConfigService.UserConfig.DriveId });
                status = response.Status;
                // A null TargetNode leaves serverNode null, so nothing is merged and no notice is
                // raised.
                serverNode = status is ProtectStatus.Success or ProtectStatus.AlreadyProtected ? response.TargetNode?.ToNode() : null;
            }
            if (serverNode is not null)
            {
                ApplyServerProtection(session.Path, serverNode, logContext);
            }
        }
        catch (Exception ex)
        {
            logContext.Builder.LogException(ex);
        }
        logContext.Builder.LogMessage($"Result: {status}"); // ex: Result: Success
        lock (_autoProtectLock)
        {
            // With AcquireInFlight cleared, the evaluator can consider the session again. A failed
            // acquire leaves AutoProtected false, so the session is later discarded after the
            // quiet period instead of being released.
            session.AcquireInFlight = false;
            // AlreadyProtected はすでに保護されていたので解除を担わない
            session.AutoProtected = status == ProtectStatus.Success;
        }
        // The notice is raised only when the server reports protection held by a different user
        // id. It can follow both AlreadyProtected and a Success whose record names someone else.
        if (serverNode?.FileProtected is { } protectedStatus && protectedStatus.UserId != _tokenService.Token?.UserId)
        {
            _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.FileAlreadyProtected, [session.Path, protectedStatus.UserName]));
        }
    }

    /// <summary>
    /// Asks the server to drop the session's protection. AlreadyProtected counts as released as
    /// well as Success, so that status ends the session's retries. A released session is removed,
    /// or protected again if it was reopened meanwhile. A failure schedules a retry, until
    /// AutoProtectMaxReleaseAttempts is reached.
    /// </summary>
    private async Task ReleaseAutoProtectAsync(AutoProtectSession session)
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":AutoProtect:Release");
        logContext.Builder.LogMessage(session.Path); // ex: \共有フォルダ\foo.docx
        var released = false;
        try
        {
            if (_nodes.TryGetValue(session.Path, out var node) && node.NodeId == session.NodeId)
            {
                var response = await _nodeSynchronizer.UnprotectNodeAsync(node with { DriveId = _userConfigService.UserConfig.DriveId });
                logContext.Builder.LogMessage($"Result: {response.Status}"); // ex: Result: Success
                released = response.Status is ProtectStatus.Success or ProtectStatus.AlreadyProtected;
                if (released && response.TargetNode?.ToNode() is { } serverNode)
                {
                    // The server record carries the cleared protection; merging it lets TryGetNode
                    // stop showing the file as read-only.
                    ApplyServerProtection(session.Path, serverNode, logContext);
                }
            }
            else
            {
                logContext.Builder.LogMessage("Node not found"); // ex: -
            }
        }
        catch (Exception ex)
        {
            logContext.Builder.LogException(ex);
        }
        lock (_autoProtectLock)
        {
            session.ReleaseInFlight = false;
            if (released)
            {
                session.AutoProtected = false;
                // 解除中に再度開かれていたら保護をかけ直す
                if (session.Handles.Count > 0 && _autoProtectSessions.TryGetValue(session.Path, out var current) && current == session)
                {
                    logContext.Builder.LogMessage("Reopened while releasing, protect again");
                    session.AcquireInFlight = true;
                    EnqueueAutoProtect(() => AcquireAutoProtectAsync(session));
                    return;
                }
                RemoveAutoProtectSession(session);
            }
            else if (++session.ReleaseAttempts >= AutoProtectMaxReleaseAttempts)
            {
                logContext.Builder.LogMessage($"Give up releasing after {session.ReleaseAttempts} attempts");
                RemoveAutoProtectSession(session);
            }
            else
            {
                // The retry time is absolute; the evaluator's NextReleaseAttemptTicks check holds
                // the session back until then.
                session.NextReleaseAttemptTicks = _timeProvider.GetUtcNow().Ticks + AutoProtectReleaseRetryInterval.Ticks;
            }
        }
    }

    /// <summary>
    /// Removes the entry only if it is still this exact session, so a stale session cannot evict
    /// its replacement. Every caller shown holds _autoProtectLock.
    /// </summary>
    private void RemoveAutoProtectSession(AutoProtectSession session)
    {
        if (_autoProtectSessions.TryGetValue(session.Path, out var current) && current == session)
        {
            _autoProtectSessions.Remove(session.Path);
        }
    }

    // サーバの保護状態をローカルノードへ反映し、他ユーザ保護の有無が変わったときだけ更新通知を出す
    private void ApplyServerProtection(string path, Node serverNode, LogContext? logContext)
    {
        // Merges the server's protection into the stored node under _nodes.SyncRoot, so the read
        // and the replacement cannot interleave with another writer using that lock. The update is
        // skipped if the path now holds a different NodeId.
        bool changed;
        lock (_nodes.SyncRoot)
        {
            if (!_nodes.TryGetValue(path, out var node) || node.NodeId != serverNode.NodeId)
            {
                logContext?.Builder.LogMessage("Apply protection skipped (node not found)"); // ex: AutoProtect Apply protection skipped (node not found)
                return;
            }
            // Only a change in whether another user holds protection counts. The user's own
            // protection coming or going updates the node without publishing MetadataModify.
            changed = IsProtectedByOther(node.FileProtected, _tokenService.Token?.UserId) != IsProtectedByOther(serverNode.FileProtected, _tokenService.Token?.UserId);
            // ローカルとサーバの新しいほうのタイムスタンプを採用する
            var serverTimestamp = node.ServerTimestamp.HasValue && serverNode.ServerTimestamp.HasValue
                ? (node.ServerTimestamp.Value > serverNode.ServerTimestamp.Value ? node.ServerTimestamp.Value : serverNode.ServerTimestamp.Value)
                : node.ServerTimestamp ?? serverNode.ServerTimestamp;
            _nodes[path] = node with { FileProtected = serverNode.FileProtected, ServerTimestamp = serverTimestamp };
        }
        if (changed)
        {
            _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(path, NotifyUpdateMessageType.MetadataModify));
        }
    }

    /// <summary>
    /// When myUserId is null, any non-null protection counts as held by someone else.
    /// </summary>
    private static bool IsProtectedByOther(FileProtectedStatus? fileProtected, long? myUserId)
    {
        return fileProtected is not null && fileProtected.UserId != myUserId;
    }

    // 自分の保護の付け外しだけで、名前・サイズ・ハッシュ・権限が変わっていない変更かどうか
    private bool IsOwnProtectionOnlyChange(Node local, Node remote)
    {
        if (local.NodeType != NodeType.File || remote.NodeType != NodeType.File || _tokenService.Token?.UserId is not { } myUserId)
        {
            return false;
        }
        var localOwned = local.FileProtected is not null && local.FileProtected.UserId == myUserId;
        var remoteOwned = remote.FileProtected is not null && remote.FileProtected.UserId == myUserId;
        return (localOwned && remote.FileProtected is null || remoteOwned && local.FileProtected is null)
            && local.FileHash is not null && local.FileHash == remote.FileHash && local.Size == remote.Size
            && local.Name == remote.Name
            && local.ViewPermission == remote.ViewPermission && local.EditPermission == remote.EditPermission && local.AdminPermission == remote.AdminPermission;
    }

    // 所有プロセスがまだ動いているか
    private static bool DefaultIsProcessAlive(int processId, string processName)
    {
        // A non-positive id, such as the default 0 of an unset owner, counts as not running.
        if (processId <= 0)
        {
            return false;
        }
        try
        {
            // GetProcessById throws when no process has the id, and that lands in the catch below
            // as false.
            using var process = Process.GetProcessById(processId);
            // Process.ProcessName has no extension, so ".exe" is appended before a
            // case-insensitive compare. If the id has been reused by a program with another name,
            // the owner counts as gone; for example, "app" + ".exe" matches "APP.EXE".
            return string.Equals(process.ProcessName + ".exe", processName, StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// The constructor stores the dependencies, wires the used-size tracking and the snapshot
    /// writer, and seeds the root node. These subscriptions are not added to _disposable, so they
    /// outlive StopAsync and later restarts.
    /// </summary>
    public FileSystem(
        INodeSynchronizer nodeSynchronizer,
        IFileContentsProvider fileContentsProvider,
        IPublisher<NotifyUpdateMessage> notifyUpdateMessagePublisher,
        IPublisher<FileSystemEvent> fileSystemEventPublisher,
        ITokenService tokenService,
        IUserConfigService userConfigService,
        DriveEnvironments driveEnvironments,
        ILogContextFactory logContextFactory,
        TimeProvider timeProvider)
    {
        _nodeSynchronizer = nodeSynchronizer;
        _fileContentsProvider = fileContentsProvider;
        _notifyUpdateMessagePublisher = notifyUpdateMessagePublisher;
        _fileSystemEventPublisher = fileSystemEventPublisher;
        _timeProvider = timeProvider;
        _logContextFactory = logContextFactory;
        _driveEnvironments = driveEnvironments;
        _tokenService = tokenService;
        _userConfigService = userConfigService;

        // ディスク使用サイズの増分更新
        _nodes.ObserveAdd().Subscribe(x => Interlocked.Add(ref _usedSize, x.Value.Value.AllocationSize));
        _nodes.ObserveRemove().Subscribe(x => Interlocked.Add(ref _usedSize, -x.Value.Value.AllocationSize));
        // A replace adds the difference; for example, 4096 growing to 8192 adds 4096.
        _nodes.ObserveReplace().Subscribe(x => Interlocked.Add(ref _usedSize, x.NewValue.Value.AllocationSize - x.OldValue.Value.AllocationSize));
        _nodes.ObserveReset().Subscribe(_ => Interlocked.Exchange(ref _usedSize, 0));
        _dataFileWriter = new DataFileWriter(
            _ => ValueTask.FromResult(_driveEnvironments.FileSystemDataFile),
            () =>
            {
                var bufferWriter = new ArrayBufferWriter<byte>();
                Node[] snapshot;
                // The snapshot is copied under SyncRoot so that concurrent writers cannot disturb
                // the enumeration. Serializing happens after the lock is released.
                lock (_nodes.SyncRoot)
                {
                    snapshot = [.. _nodes.Select(x => x.Value)];
                }
                var data = new FileSystemData { Nodes = snapshot };
                MemoryPackSerializer.Serialize(bufferWriter, data);
                return ValueTask.FromResult<ReadOnlyMemory<byte>>(bufferWriter.WrittenMemory);
            });

        // The root path is seeded so lookups of RootName succeed before LoadAsync runs.
        _nodes.TryAdd(RootName, new Node(RootName, NodeType.Folder));
    }

    /// <summary>
    /// Guards _autoProtectSessions, _autoProtectHandles, _autoProtectQueue and every mutable field
    /// of AutoProtectSession.
    /// </summary>
    private readonly object _autoProtectLock = new();
    /// <summary>
    /// Sessions keyed by virtual path, at most one per path.
    /// </summary>
    private readonly Dictionary<string, AutoProtectSession> _autoProtectSessions = new();
    /// <summary>
    /// Maps a handle context to the path of the session that holds it.
    /// </summary>
    private readonly Dictionary<long, string> _autoProtectHandles = new();
    /// <summary>
    /// Tail of the serial chain built by EnqueueAutoProtect.
    /// </summary>
    private Task _autoProtectQueue = Task.CompletedTask;
    /// <summary>
    /// Liveness check used for suspended sessions; internal and settable, it defaults to
    /// DefaultIsProcessAlive.
    /// </summary>
    internal Func<int, string, bool> IsProcessAlive { get; set; } = DefaultIsProcessAlive;

    /// <summary>
    /// Exposes the current tail so internal callers can await queued acquire and release work. It
    /// is read under the lock because EnqueueAutoProtect swaps it.
    /// </summary>
    internal Task AutoProtectQueue
    {
        get
        {
            lock (_autoProtectLock)
            {
                return _autoProtectQueue;
            }
        }
    }

    /// <summary>
    /// Per-path auto-protect state, read and written only under _autoProtectLock. AutoProtected is
    /// set only when this session's acquire returned Success. AcquireInFlight and ReleaseInFlight
    /// mark a queued server call, and PendingUpload marks waiting for the upload to settle.
    /// Suspended marks a session kept after its handles were dropped. The owner fields record the
    /// process that last opened the file.
    /// </summary>
    private sealed class AutoProtectSession(string path, Guid nodeId, long? userId)
    {
        public string Path { get; } = path;
        public Guid NodeId { get; } = nodeId;
        public long? UserId { get; } = userId;
        public HashSet<long> Handles { get; } = [];
        public bool AutoProtected { get; set; }
        public bool AcquireInFlight { get; set; }
        public bool PendingUpload { get; set; }
        public bool ReleaseInFlight { get; set; }
        public bool Suspended { get; set; }
        public long LastActivityTicks { get; set; }
        public int ReleaseAttempts { get; set; }
        public long NextReleaseAttemptTicks { get; set; }
        public int OwnerProcessId { get; set; }
        public string OwnerProcessName { get; set; } = string.Empty;
    }

    /// <summary>
    /// The authoritative node table, keyed by full virtual path. Every change also sets _nodesDirty
    /// once StartAsync has subscribed.
    /// </summary>
    private readonly ObservableDictionary<string, Node> _nodes = new();
    /// <summary>
    /// One entry per open handle. CloseFile finds its entry by path, FileContext and HandleContext
    /// together.
    /// </summary>
    private readonly ObservableList<FileOpenProcess> _fileOpenProcesses = new();
    /// <summary>
    /// Paths whose server version arrived while a user process had the file open. An entry goes
    /// stale once the path holds another NodeId, and IsConflictLocked then removes it.
    /// </summary>
    private readonly ConcurrentDictionary<string, ConflictLock> _conflictLocks = new();
    /// <summary>
    /// True while SaveDataAsync runs; the close-timeout timer skips its pass meanwhile.
    /// </summary>
    private readonly ReactiveProperty<bool> _isSaveDataRunning = new(false);
    /// <summary>
    /// Folders the server refused as over a limit, waiting for the 1 s timer to roll them back.
    /// </summary>
    private readonly ConcurrentDictionary<string, RejectedFolder> _rejectedFolders = new();

    public ReactiveProperty<bool> IsRunning { get; } = new();
    /// <summary>
    /// Size in bytes, set by StartAsync.
    /// </summary>
    public long DiskSize { get; set; }
    public int MaxFolderDepth { get; set; }
    public const string RootName = @"\";
    public const string DllHostFileName = "dllhost.exe";
    public const string ExplorerFileName = "explorer.exe";
    /// <summary>
    /// ReadFile copies in chunks of this size (1 MiB).
    /// </summary>
    private const int DefaultBufferSize = 1024 * 1024;
    /// <summary>
    /// WriteFile copies at most this many bytes (16 MiB) per provider call.
    /// </summary>
    internal const int WriteBlockSize = 16 * 1024 * 1024;

    /// <summary>
    /// Records when a folder was rejected and which NodeId it had. The claim flag is taken with an
    /// atomic exchange, so when the timer and OnLimitOver race, only one runs a rollback at a time.
    /// </summary>
    private sealed class RejectedFolder(DateTimeOffset rejectedAt, Guid nodeId)
    {
        private int _claimed;

        public DateTimeOffset RejectedAt { get; } = rejectedAt;
        public Guid NodeId { get; } = nodeId;

        // 1 つのフォルダ拒否に対しロールバックは 1 回だけ実行する
        public bool TryClaim() => Interlocked.Exchange(ref _claimed, 1) == 0;
        /// <summary>
        /// Releasing lets the next timer tick try again; this happens when the rollback defers or
        /// throws.
        /// </summary>
        public void ReleaseClaim() => Volatile.Write(ref _claimed, 0);
    }

    /// <summary>
    /// HandlesCleared turns true when the last handle open at registration closes. After that, a
    /// data-reading open by a process other than dllhost.exe or explorer.exe lifts the lock.
    /// </summary>
    private sealed class ConflictLock(Guid nodeId)
    {
        public Guid NodeId { get; } = nodeId;
        public bool HandlesCleared { get; set; }
    }

    public async ValueTask DisposeAsync()
    {
        await StopAsync();
    }

    public async Task StartAsync(long diskSize, int maxFolderDepth)
    {
        // A running instance is stopped first, so a call with new limits restarts cleanly.
        if (IsRunning.Value)
        {
            await StopAsync();
        }

        _conflictLocks.Clear();
        _rejectedFolders.Clear();
        // A non-zero diskSize is multiplied by 1024³; for example, 2 becomes 2147483648 bytes.
        // Zero selects the fixed fallback byte count.
        DiskSize = diskSize != 0 ? diskSize * 1024L * 1024L * 1024L : 53687091200;
        // Zero selects a depth of 10.
        MaxFolderDepth = maxFolderDepth != 0 ? maxFolderDepth : 10;
        // _disposable is reset and the token registration disposes it on cancel. Every
        // subscription added below therefore ends when StopAsync cancels.
        _disposable = default;
        _cancellationTokenSource = new CancellationTokenSource();
        var cancellationToken = _cancellationTokenSource.Token;
        cancellationToken.Register(() => _disposable.Dispose()).AddTo(ref _disposable);

        // SingleReader matches the one consumer task, so responses are handled strictly one at a
        // time and in arrival order.
        _responseChannel = Channel.CreateUnbounded<NodeUpdateResponse>(new UnboundedChannelOptions { SingleReader = true });
        _responseConsumerTask = Task.Run(() => ConsumeNodeUpdateResponsesAsync(_responseChannel!.Reader, _cancellationTokenSource!.Token));

        // Each response the synchronizer adds to its collection is forwarded to the channel. The
        // consumer removes it from the collection after handling.
        _nodeSynchronizer.NodeUpdateResponses
            .ObserveAdd()
            .Subscribe(e => _responseChannel!.Writer.TryWrite(e.Value))
            .AddTo(ref _disposable);

        // Deletions gather here and are flushed after 5 s of quiet. For each group, the first
        // check is whether the user may delete every entry; if not, all entries are restored to
        // Normal, recreated in the listing, and DeletionDenied is raised. When the buffered paths
        // exactly equal the visible descendants of the group key, one DeleteTree request covers
        // the group. Otherwise each entry is removed and sent on its own.
        _deleteBuffer = new DebouncedDictionaryProcessor<string, Node>(
            TimeSpan.FromMilliseconds(5000),
            async (dic, _) =>
            {
                using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":DeleteBuffer");
                var groups = dic.GroupByRoot();
                logContext.Builder.LogMessage($"{groups.Count} groups"); // ex: 1 groups
                foreach (var group in groups)
                {
                    var paths1 = GetAllChildren(group.Key).Select(n => n.FullPath).ToHashSet();
                    var paths2 = group.Value.Select(n => n.Key).ToHashSet();
                    // SetEquals compares the visible descendants of the group key against the
                    // buffered paths.
                    var isWhole = paths1.SetEquals(paths2);

                    if (group.Value.Any(item => !NodeExtensions.CanDelete(item.Value, _tokenService.Token!.UserId)))
                    {
                        logContext.Builder.LogMessage("Include can not delete files"); // ex: -
                        foreach (var keyValuePair in group.Value)
                        {
                            // Restoring to Normal and publishing Create puts the entries back in
                            // view without any server call.
                            _nodes[keyValuePair.Key] = keyValuePair.Value with { NodeStatus = NodeStatus.Normal };
                            _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(keyValuePair.Key, NotifyUpdateMessageType.Create));
                        }
                        _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.DeletionDenied, []));
                    }
                    else
                    {
                        logContext.Builder.LogMessage($"isWhole: {isWhole}"); // ex: isWhole: False
                        if (isWhole)
                        {
                            logContext.Builder.LogMessage("SyncDelete: " + group.Value.First().Key); // ex: SyncDelete: \foo
                            // One DeleteTree request is sent for the group's first entry, and
                            // every buffered path is then removed locally.
                            _nodeSynchronizer.Delete(group.Value.First().Value, RequestSource.DeleteTree);
                            foreach (var keyValuePair in group.Value)
                            {
                                logContext.Builder.LogMessage("DeleteLocal: " + keyValuePair.Key); // ex: DeleteLocal: \foo
                                _nodes.Remove(keyValuePair.Key);
                            }
                        }
                        else
                        {
                            // Descending ordinal order puts "\a\b\c" before "\a\b" before "\a".
                            // Children are therefore removed and sent before their parents.
                            foreach (var keyValuePair in group.Value.OrderByDescending(n => n.Key))
                            {
                                logContext.Builder.LogMessage("Remove: " + keyValuePair.Key); // ex: Remove: \foo
                                _nodes.Remove(keyValuePair.Key);

                                logContext.Builder.LogMessage("SyncDelete: " + keyValuePair.Key); // ex: SyncDelete: \foo
                                _nodeSynchronizer.Delete(keyValuePair.Value, RequestSource.DeleteSingle);
                            }
                        }
                    }
                }
            },
            ex =>
            {
                using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":DeleteBuffer");
                logContext.Builder.LogException(ex);
            }
        );

        // Any change to _nodes marks the tree dirty for the periodic save.
        _nodes
            .ObserveChanged()
            .Subscribe(_ => Volatile.Write(ref _nodesDirty, true))
            .AddTo(ref _disposable);

        // Every 3 s, a save runs only if the tree is dirty. The flag is cleared before saving, so
        // changes made during the save set it again. AwaitOperation.Drop skips ticks that arrive
        // while a save is still running, and a failed save sets the flag back so the next tick
        // retries.
        Observable.Interval(SaveInterval, _timeProvider)
            .SubscribeAwait(async (_, ct) =>
                {
                    if (!Volatile.Read(ref _nodesDirty)) return;
                    Volatile.Write(ref _nodesDirty, false);
                    try
                    {
                        await SaveDataAsync(ct);
                    }
                    catch (OperationCanceledException)
                    {
                        // Shutdown で await が取り消される経路は正常終了
                    }
                    catch (Exception e)
                    {
                        Volatile.Write(ref _nodesDirty, true); // 次回の保存で再試行する
                        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":SaveData");
                        logContext.Builder.LogException(e);
                    }
                },
                AwaitOperation.Drop,
                configureAwait: false,
                cancelOnCompleted: false)
            .AddTo(ref _disposable);

        // サーバに拒否されたフォルダのロールバック
        Observable.Interval(TimeSpan.FromMilliseconds(1000), _timeProvider)
            .Subscribe(_ =>
            {
                foreach (var folderPath in _rejectedFolders.Keys)
                {
                    try
                    {
                        TryRollbackRejectedFolder(folderPath);
                    }
                    catch (Exception ex)
                    {
                        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":RejectedFolder");
                        logContext.Builder.LogException(ex);
                    }
                }
            })
            .AddTo(ref _disposable);

        // 自動保護セッションの評価
        Observable.Interval(TimeSpan.FromMilliseconds(1000), _timeProvider)
            .Subscribe(_ =>
            {
                try
                {
                    EvaluateAutoProtectSessions();
                }
                catch (Exception ex)
                {
                    using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":AutoProtect:Evaluate");
                    logContext.Builder.LogException(ex);
                }
            })
            .AddTo(ref _disposable);

        // Every second, nodes that were written but never pushed by CloseFile are sent. A node
        // qualifies if it is PendingModification, not already synchronizing, not hidden or system,
        // and its last write is more than 3 s old. For example, a write at T is sent on the first
        // tick after T+3 s. The whole pass is skipped while a save, a downstream sync or a full
        // sync is running.
        Observable.Interval(TimeSpan.FromMilliseconds(1000), _timeProvider)
            .Subscribe(_ =>
            {
                using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":CloseTimeout");
                if (_isSaveDataRunning.Value || _nodeSynchronizer.IsDownstreamRunning.Value || _nodeSynchronizer.IsSyncAllNodesRunning.Value)
                {
                    return;
                }

                // Pending状態のもので3000ms以上経過したものを同期する
                foreach (var node in _nodes
                             .ToSnapshot()
                             .Where(n => n.Value is { NodeStatus: NodeStatus.PendingModification, NodeSyncStatus: NodeSyncStatus.Normal, Hidden: false } && !n.Value.Attributes.HasFlag(FileAttributes.System))
                             .Where(node => node.Value.DriveTimestamp + TimeSpan.FromMilliseconds(3000).Ticks < _timeProvider.GetUtcNow().Ticks)
                         )
                {
                    var (key, value) = node;
                    // The node becomes Modified and Synchronizing and loses its temporary flag,
                    // and the stored record is then sent.
                    _nodes[key] = value with
                    {
                        NodeStatus = NodeStatus.Modified,
                        NodeSyncStatus = NodeSyncStatus.Synchronizing,
                        IsTemporaryFile = false
                    };
                    logContext.Builder.LogMessage(
                        $"Close timeout: SyncModify {_nodes[key].FullPath}({_nodes[key].NodeId})"); // ex: Close timeout: SyncModify \foo(123e4567-e89b-12d3-a456-426614174000)
                    _nodeSynchronizer.Modify(_nodes[key], RequestSource.CloseTimeout);
                }
            })
            .AddTo(ref _disposable);

        // Every second, nodes left in PendingCreation for more than 3 s become Created and are
        // sent. These are nodes whose names start with a default new-folder name. Unlike the
        // close-timeout pass, this one does not pause for saves or syncs.
        Observable.Interval(TimeSpan.FromMilliseconds(1000), _timeProvider)
            .Subscribe(_ =>
            {
                using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":CreateTimeout");
                // PendingCreation状態のもので3000ms以上経過したものを同期する
                foreach (var node in _nodes
                             .Where(n =>
                                 n.Value is { NodeStatus: NodeStatus.PendingCreation }
                             )
                             .ToArray()
                             .Where(n => n.Value.DriveTimestamp + TimeSpan.FromMilliseconds(3000).Ticks < _timeProvider.GetUtcNow().Ticks)
                         )
                {
                    var (key, value) = node;
                    _nodes[key] = value with { NodeStatus = NodeStatus.Created, NodeSyncStatus = NodeSyncStatus.Synchronizing };
                    logContext.Builder.LogMessage($"Create timeout: SyncModify {value.FullPath}({value.NodeId})"); // ex: Create timeout: SyncModify \foo(123e4567-e89b-12d3-a456-426614174000)
                    _nodeSynchronizer.Modify(_nodes[key], RequestSource.CreateTimeout);
                }
            })
            .AddTo(ref _disposable);

        // Loading completes before IsRunning is set.
        await LoadAsync();
        IsRunning.Value = true;
    }

    public async Task StopAsync()
    {
        // A null token source means the instance was never started or is already stopped.
        if (_cancellationTokenSource is null)
        {
            return;
        }
        // 自動保護セッションを中断する
        SuspendAutoProtection();
        try
        {
            // Cancelling ends the timers and subscriptions through the registration made in
            // StartAsync. Completing the channel then lets the consumer finish what remains before
            // the final save.
            await _cancellationTokenSource.CancelAsync();
            _responseChannel?.Writer.TryComplete();
            await WaitForResponseConsumerAsync();
            await _dataFileWriter.SaveFinalAsync();
        }
        catch (ObjectDisposedException)
        {
            // ignore
        }
        finally
        {
            // The cleanup runs even if the shutdown steps fail, so a later StartAsync always
            // starts from a stopped state.
            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = null;
            _disposable.Dispose();
            IsRunning.Value = false;
        }
    }

    private DebouncedDictionaryProcessor<string, Node>? _deleteBuffer;
    private Channel<NodeUpdateResponse>? _responseChannel;
    private Task? _responseConsumerTask;
    private CancellationTokenSource? _cancellationTokenSource;
    private DisposableBag _disposable;

    /// <summary>
    /// Single consumer of the response channel. A failure in one response is logged with its type
    /// and path and does not stop the loop. The response is removed from the synchronizer's
    /// collection in every case, so it is never handled twice.
    /// </summary>
    private async Task ConsumeNodeUpdateResponsesAsync(ChannelReader<NodeUpdateResponse> reader, CancellationToken cancellationToken)
    {
        try
        {
            await foreach (var response in reader.ReadAllAsync(cancellationToken))
            {
                try
                {
                    HandleNodeUpdateResponse(response);
                }
                catch (Exception ex)
                {
                    using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":NodeUpdateResponse");
                    logContext.Builder.LogError($"{response.ResponseType} {response.TargetNode?.FullPath}");
                    logContext.Builder.LogException(ex);
                }
                finally
                {
                    _nodeSynchronizer.NodeUpdateResponses.Remove(response);
                }
            }
        }
        catch (OperationCanceledException)
        {
            // ignore
        }
    }

    /// <summary>
    /// Waits for the consumer to finish, then clears both fields so the next StartAsync creates a
    /// new channel and task.
    /// </summary>
    private async Task WaitForResponseConsumerAsync()
    {
        if (_responseConsumerTask is null)
        {
            return;
        }
        try
        {
            await _responseConsumerTask;
        }
        catch (OperationCanceledException)
        {
            // ignore
        }
        finally
        {
            _responseConsumerTask = null;
            _responseChannel = null;
        }
    }

    /// <summary>
    /// Routes each response type to its handler. TargetNode is asserted non-null for the
    /// single-node types. The two list types do nothing when their payload is missing, and types
    /// not listed are ignored. LimitOver and FolderDepthLimitOver share a handler and differ only
    /// in the event they raise.
    /// </summary>
    private void HandleNodeUpdateResponse(NodeUpdateResponse response)
    {
        switch (response.ResponseType)
        {
            case NodeUpdateResponseType.ModifiedCallback:
                OnModifiedCallback(response.TargetNode!);
                break;

            case NodeUpdateResponseType.ModifiedConflict:
                OnModifiedConflict(response.TargetNode!, response.ConflictNode);
                break;

            case NodeUpdateResponseType.DeletedCallback:
                OnDeletedCallback(response.TargetNode!);
                break;

            case NodeUpdateResponseType.DeletedConflict:
                OnDeletedConflict(response.TargetNode!, response.ConflictNode);
                break;

            case NodeUpdateResponseType.MovedCallback:
                OnMovedCallback(response.TargetNode!);
                break;

            case NodeUpdateResponseType.MovedConflict:
                OnMovedConflict(response.TargetNode!, response.ConflictNode);
                break;

            case NodeUpdateResponseType.SyncAllNodes:
                if (response.TargetNodes != null)
                {
                    OnSyncAllNodes(response.TargetNodes);
                }
                break;

            case NodeUpdateResponseType.ServerFolderUpdated:
                if (response.UpdatedFolderNodeId != null && response.TargetNodes != null)
                {
                    OnServerFolderUpdated(response.UpdatedFolderNodeId.Value, response.TargetNodes);
                }
                break;

            case NodeUpdateResponseType.FileContentsNotFound:
                OnFileContentsNotFound(response.TargetNode!);
                break;

            case NodeUpdateResponseType.PermissionDenied:
                OnPermissionDenied(response.TargetNode!);
                break;

            case NodeUpdateResponseType.LimitOver:
                OnLimitOver(response.TargetNode!, response.ConflictNode, FileSystemEventType.LimitOver);
                break;

            case NodeUpdateResponseType.FolderDepthLimitOver:
                OnLimitOver(response.TargetNode!, response.ConflictNode, FileSystemEventType.FolderDepthLimitOver);
                break;

            case NodeUpdateResponseType.Aborted:
                OnAborted(response.TargetNode!);
                break;

            case NodeUpdateResponseType.Failed:
                OnFailed(response.TargetNode!);
                break;
        }
    }

    private readonly INodeSynchronizer _nodeSynchronizer;
    private readonly IFileContentsProvider _fileContentsProvider;
    private readonly TimeProvider _timeProvider;
    private readonly IPublisher<NotifyUpdateMessage> _notifyUpdateMessagePublisher;
    private readonly IPublisher<FileSystemEvent> _fileSystemEventPublisher;
    private readonly DriveEnvironments _driveEnvironments;
    private readonly IUserConfigService _userConfigService;
    private readonly ILogContextFactory _logContextFactory;
    private readonly ITokenService _tokenService;
    private readonly DataFileWriter _dataFileWriter;
    private long _usedSize;
    private bool _nodesDirty;
    /// <summary>
    /// Atomic read of the running sum kept by the constructor's observers.
    /// </summary>
    public long UsedSize => Interlocked.Read(ref _usedSize);
    /// <summary>
    /// Period of the dirty-check save timer.
    /// </summary>
    private static readonly TimeSpan SaveInterval = TimeSpan.FromMilliseconds(3000);
    /// <summary>
    /// Idle time after the last handle activity before a session is released or discarded.
    /// </summary>
    internal static readonly TimeSpan AutoProtectQuietPeriod = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Both sets compare case-insensitively.
    /// </summary>
    private static readonly HashSet<string> AutoProtectExtensions = new(StringComparer.OrdinalIgnoreCase) { ".docx", ".xlsx", ".pptx" };
    private static readonly HashSet<string> AutoProtectProcessNames = new(StringComparer.OrdinalIgnoreCase) { "winword.exe", "excel.exe", "powerpnt.exe" };
    /// <summary>
    /// Longest a protected session waits for its upload to settle before being released anyway.
    /// </summary>
    internal static readonly TimeSpan AutoProtectMaxUploadWait = TimeSpan.FromMinutes(10);
    /// <summary>
    /// Delay between failed release attempts.
    /// </summary>
    internal static readonly TimeSpan AutoProtectReleaseRetryInterval = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Longest a rejected folder's rollback waits for open files beneath it.
    /// </summary>
    private static readonly TimeSpan RejectedFolderRollbackTimeout = TimeSpan.FromMinutes(10);
    /// <summary>
    /// When the mask cache reaches this many entries, it is cleared entirely before the next
    /// insert.
    /// </summary>
    private const int MaskRegexCacheLimit = 256;
    private static readonly ConcurrentDictionary<string, Regex> MaskRegexCache = new();
    /// <summary>
    /// Time limit for the server check in NotifyIfProtectedByServerAsync.
    /// </summary>
    private static readonly TimeSpan ProtectedStatusCheckTimeout = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Repeated depth-limit notices for the same path within this interval are suppressed.
    /// </summary>
    private static readonly TimeSpan FolderDepthLimitNoticeInterval = TimeSpan.FromSeconds(2);
    private (string Path, DateTimeOffset OccurredAt)? _lastFolderDepthLimitNotice;

    /// <summary>
    /// The pattern matches 7 or 8 uppercase hex digits with an optional ".tmp", checked against the
    /// last path segment and with case mattering. For example, "1A2B3C4D" and "1A2B3C4.tmp" match;
    /// "1a2b3c4d" does not.
    /// </summary>
    private static readonly Regex UnknownProcessTemporaryNamePattern = new(@"^[0-9A-F]{7,8}(\.tmp)?$", RegexOptions.Compiled);

    /// <summary>
    /// Maps a lowercase process name to extensions, compared after lowercasing the result of
    /// Path.GetExtension, that mark a temporary file. An empty string matches names that have no
    /// extension.
    /// </summary>
    private static readonly Dictionary<string, HashSet<string>> TemporaryFileExtensions = new()
    {
        { "excel.exe", new() { "", ".tmp" } },
        { "winword.exe", new() { "", ".tmp" } },
        { "powerpnt.exe", new() { "", ".tmp" } },
        { "onenote.exe", new() { "", ".tmp", "mh_" } },
        { "chrome.exe", new() { ".crdownload", ".tmp" } },
        { "msedge.exe", new() { ".crdownload", ".tmp" } },
        { "firefox.exe", new() { ".part" } },
        { "illustrator.exe", new() { ".tmp" } },
        { "airobin.exe", new() { ".tmp" } },
        { "soffice.bin", new() { ".tmp" } },
        { "winrar.exe", new() { ".rartemp" } },
        { "coreldrw.exe", new() { ".wm_" } },
        { "rhino.exe", new() { ".tmp" } },
        { "adobe premiere pro.exe", new() { "._00_", "._01_" } },
        { "adobe audition.exe", new() { "._00_", "._01_" } },
        { "explorer.exe", new() { "", ".~tmp", ".tmp" } },
        { "msedgewebview2.exe", new() { ".crswap" } },
        { "7zg.exe", new() { ".tmp" } },
        { "7zfm.exe", new() { ".tmp" } },
    };

    /// <summary>
    /// Per-process patterns run unanchored, through Regex.IsMatch, against the lowercased full
    /// path.
    /// </summary>
    private static readonly Dictionary<string, string> TemporaryFilePatterns = new()
    {
        { "illustrator.exe", @".*\.bak.*" },
        { "camtasiastudio.exe", @"(tmp\d+\.mp4+|TempMP4WithXMPInjection\.mp4)" },
        { "explorer.exe", @"~.*.\.zip" },
    };

    /// <summary>
    /// Processes listed here get their new files marked as local temporary in Create.
    /// </summary>
    private static readonly HashSet<string> TemporaryFileOnEmptyFile = new()
    {
        "excel.exe", "winword.exe", "powerpnt.exe", "chrome.exe", "msedge.exe", "firefox.exe", "msedgewebview2.exe", "clipchamp.exe", "spoolsv.exe", "splwow64.exe"
    };

    /// <summary>
    /// Lowercase names checked by IsOfficeProcess.
    /// </summary>
    private static readonly HashSet<string> OfficeProcesses = new() { "excel.exe", "winword.exe", "powerpnt.exe" };

    /// <summary>
    /// Names that start with one of these prefixes make Create store the new node as
    /// PendingCreation.
    /// </summary>
    private static readonly HashSet<string> NewFolderName = new()
    {
        "新しいフォルダー", "New folder", "Nouveau dossier", "Neuer Ordner", "Nueva carpeta", "Nuova cartella", "Nova pasta", "新建文件夹", "新資料夾", "새 폴더", "Новая папка"
    };

    private Task SaveDataAsync(CancellationToken cancellationToken)
    {
        // The save runs on the thread pool; the flag is set only for its duration so the
        // close-timeout timer can pause.
        return Task.Run(async () =>
        {
            _isSaveDataRunning.Value = true;
            try
            {
                await _dataFileWriter.SaveAsync(cancellationToken);
            }
            finally
            {
                _isSaveDataRunning.Value = false;
            }
        }, cancellationToken);
    }

    /// <summary>
    /// Registers an open handle and prepares the file's cache for it. The path must already be in
    /// _nodes. Auto-protect tracking comes first, then the conflict-lock check and the handle
    /// record. For files, it then materializes or fetches contents and warns when another user
    /// holds protection.
    /// </summary>
    public void OpenFile(string path, FileOpenType openType, bool readData, ProcessInfo processInfo, LogContext? logContext = null, bool writeData = false)
    {
        var value = _nodes[path];
        // && binds before ||, so Base nodes always return here, while folders return only for an
        // OpenFile-type open.
        if (openType == FileOpenType.OpenFile && value.NodeType == NodeType.Folder || value.NodeType == NodeType.Base)
        {
            return;
        }

        TrackAutoProtectOpen(path, value, writeData, processInfo, logContext);

        if (_conflictLocks.TryGetValue(path, out var conflictLock))
        {
            // Only a data-reading open by a process other than dllhost.exe or explorer.exe lifts
            // the lock, and only after every handle from before the server update has closed.
            if (readData && processInfo.ProcessName is not DllHostFileName and not ExplorerFileName && conflictLock.HandlesCleared)
            {
                // The key-value overload removes the entry only if it is still this lock instance.
                _conflictLocks.TryRemove(new KeyValuePair<string, ConflictLock>(path, conflictLock));
                logContext?.Builder.LogMessage($"ConflictLock released: {path} (by {processInfo.ProcessName})"); // ex: ConflictLock released: \共有フォルダ\記事.docx (by WINWORD.EXE)
                // MetadataModify is raised so the read-only attribute that TryGetNode added is
                // refreshed.
                _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(path, NotifyUpdateMessageType.MetadataModify));
            }
            else
            {
                logContext?.Builder.LogMessage($"ConflictLock not released: {path} (readData={readData}, handlesCleared={conflictLock.HandlesCleared}, process={processInfo.ProcessName})"); // ex: ConflictLock not released: \共有フォルダ\記事.docx (readData=False, handlesCleared=True, process=dllhost.exe)
            }
        }

        // The DriveTimestamp at open time is recorded; CloseFile compares it to detect whether
        // this handle's file changed.
        _fileOpenProcesses.Add(new FileOpenProcess(path, openType, value.DriveTimestamp, processInfo.FileContext, processInfo.HandleContext, _timeProvider.GetUtcNow().Ticks, processInfo.ProcessName));

        if (value.NodeType == NodeType.File && (readData || value.Size == 0))
        {
            // エクスプローラーのプレビュー等で大きいファイルをダウンロードしない
            if (processInfo.ProcessName is DllHostFileName or ExplorerFileName && value.Size > 10 * 1024 * 1024 && readData)
            {
                return;
            }

            if (value.Size == 0)
            {
                try
                {
                    // An empty file gets empty contents written at offset 0, so its cache exists
                    // without a fetch.
                    _fileContentsProvider.WriteFileContents(value.NodeId, Memory<byte>.Empty, 0);
                }
                catch (IOException e)
                {
                    logContext?.Builder.LogException(e);
                }
            }
            else
            {
                // 一時ファイルは編集中に再取得させない
                if (value.IsTemporaryFile)
                {
                    logContext?.Builder.LogMessage("Temporary file, skip prefetch");
                }
                else if (_fileContentsProvider.TryGetFileHash(value.NodeId, out var hash) && value.FileHash == hash)
                {
                    logContext?.Builder.LogMessage("Hash matched");
                }
                else
                {
                    _fileContentsProvider.FetchContents(value.NodeId);
                }
            }

            // エクスプローラー等のアクセスでは保護の通知を出さない
            if (processInfo.ProcessName is ExplorerFileName or DllHostFileName)
            {
                return;
            }

            // If the local node already shows protection by another user, the notice goes out at
            // once. Otherwise, for a node the server knows, the server is asked in the background
            // without awaiting.
            if (value.FileProtected is not null && value.FileProtected.UserId != _tokenService.Token!.UserId)
            {
                logContext?.Builder.LogMessage("OpenFile:FileProtected:NodeProperty");
                _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.FileAlreadyProtected, [value.FullPath, value.FileProtected.UserName]));
            }
            else if (value.ServerTimestamp.HasValue)
            {
                _ = NotifyIfProtectedByServerAsync(value);
            }
        }
    }

    /// <summary>
    /// Asks the server for the file's protection, under a 10 s timeout. It publishes
    /// FileAlreadyProtected only if a status comes back and the path still holds the same, visible
    /// NodeId when the answer arrives. Timeouts and errors are logged.
    /// </summary>
    private async Task NotifyIfProtectedByServerAsync(Node node)
    {
        try
        {
            using var timeoutTokenSource = new CancellationTokenSource(ProtectedStatusCheckTimeout, _timeProvider);
            var status = await _nodeSynchronizer.GetFileProtectedStatusAsync(node, timeoutTokenSource.Token).ConfigureAwait(false);
            if (status is null)
            {
                return;
            }
            if (!_nodes.TryGetValue(node.FullPath, out var currentNode) || currentNode.NodeId != node.NodeId || !currentNode.NodeStatus.IsVisible())
            {
                return;
            }
            using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":OpenFile:FileProtected");
            logContext.Builder.LogMessage("APICall " + node.FullPath); // ex: -
            _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.FileAlreadyProtected, [node.FullPath, status.UserName]));
        }
        catch (Exception e)
        {
            using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":OpenFile:FileProtected");
            logContext.Builder.LogException(e);
        }
    }

    /// <summary>
    /// Ends one handle and, when appropriate, sends the file for upload. Auto-protect and
    /// conflict-lock handle counts are updated first. A series of checks then return early: another
    /// handle in the same file context still open, the root path, an invisible node, a status other
    /// than Created or PendingModification, an unchanged file, a Base node, a hidden or system
    /// file, or a temporary file. A node that passes becomes Synchronizing and is sent.
    /// </summary>
    public void CloseFile(string path, ProcessInfo processInfo, LogContext? logContext = null)
    {
        TrackAutoProtectClose(processInfo);

        var fileOpenProcess = _fileOpenProcesses.FirstOrDefault(x => x.Path == path && x.FileContext == processInfo.FileContext && x.HandleContext == processInfo.HandleContext);
        // A close that matches no recorded handle does nothing beyond the auto-protect update
        // above.
        if (fileOpenProcess is null)
        {
            return;
        }
        _fileOpenProcesses.Remove(fileOpenProcess);

        if (_conflictLocks.TryGetValue(path, out var conflictLock) && !conflictLock.HandlesCleared)
        {
            var remaining = _fileOpenProcesses.Where(x => x.Path == path).ToList();
            if (remaining.Count == 0)
            {
                // HandlesCleared becomes true once the last handle on the path has closed; this
                // alone does not lift the lock.
                conflictLock.HandlesCleared = true;
                logContext?.Builder.LogMessage("ConflictLock handles cleared: " + path); // ex: ConflictLock handles cleared: \共有フォルダ\記事.docx
            }
            else
            {
                logContext?.Builder.LogMessage($"ConflictLock handles remaining: {path} ({remaining.Count}: {string.Join(",", remaining.Select(x => x.ProcessName).Distinct())})"); // ex: ConflictLock handles remaining: \共有フォルダ\記事.docx (1: WINWORD.EXE)
            }
        }

        // This applies only when the closing handle was not an OpenFile open, such as one made by
        // Create. If another handle with the same FileContext is still open on this path, the
        // upload waits for that handle.
        if (fileOpenProcess.OpenType != FileOpenType.OpenFile && _fileOpenProcesses.Any(x => x.Path == path && x.FileContext == processInfo.FileContext))
        {
            logContext?.Builder.LogMessage("Filesystem: " + path + " is still open."); // ex: Filesystem: \foo is still open.
            return;
        }

        if (path == RootName)
        {
            return;
        }

        if (!TryGetNode(path, out var node, false))
        {
            return;
        }

        if (node.NodeStatus is not (NodeStatus.Created or NodeStatus.PendingModification))
        {
            logContext?.Builder.LogMessage($"Filesystem: {path}({node.NodeId}) is not pending modification."); // ex: Filesystem: \foo(123e4567-e89b-12d3-a456-426614174000) is not pending modification.
            return;
        }

        // For example, opened at DriveTimestamp 100 and closed with the node still at 100: nothing
        // was written, so nothing is sent. Any write moves DriveTimestamp on.
        if (fileOpenProcess is { OpenType: FileOpenType.OpenFile } && fileOpenProcess.DriveTimestamp == node.DriveTimestamp)
        {
            logContext?.Builder.LogMessage($"Filesystem: {path}({node.NodeId}) is unchanged."); // ex: Filesystem: \foo(123e4567-e89b-12d3-a456-426614174000) is unchanged.
            return;
        }

        if (node.NodeType == NodeType.Base)
        {
            logContext?.Builder.LogMessage("Filesystem: " + path + " is a base noded."); // ex: Filesystem: \foo is a base noded.
            return;
        }

        if (node.Hidden || node.Attributes.HasFlag(FileAttributes.System))
        {
            logContext?.Builder.LogMessage("Filesystem: " + path + " is hidden or system file"); // ex: Filesystem: \foo is hidden or system file
            return;
        }

        // A node flagged temporary is skipped only if its name matches this process's temporary
        // rules or it is empty. A flagged node with content and an ordinary name is sent.
        if (node.IsTemporaryFile && (IsTemporaryFile(processInfo.ProcessName, node.FullPath) || node.Size == 0))
        {
            logContext?.Builder.LogMessage("Filesystem: " + path + " is a temporary file"); // ex: Filesystem: \foo is a temporary file
            return;
        }

        logContext?.Builder.LogMessage($"Filesystem: Synchronizing {node.FullPath}({node.NodeId})"); // ex: Filesystem: Synchronizing \foo(123e4567-e89b-12d3-a456-426614174000)
        // Created stays Created; PendingModification becomes Modified.
        var newNode = node with { IsTemporaryFile = false, NodeStatus = node.NodeStatus == NodeStatus.Created ? NodeStatus.Created : NodeStatus.Modified, NodeSyncStatus = NodeSyncStatus.Synchronizing };
        _nodes[path] = newNode;
        logContext?.Builder.LogJson(newNode);

        _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(path, NotifyUpdateMessageType.ModifiedNotInvalidate));

        _nodeSynchronizer.Modify(newNode, RequestSource.CloseFile);
    }

    /// <summary>
    /// For example: "\" gives null, "\a" gives "\", "\a\b" gives "\a", and a path with no backslash
    /// gives an empty string.
    /// </summary>
    private static string? GetVirtualParent(string path)
    {
        if (path == @"\")
        {
            return null;
        }
        var index = path.LastIndexOf('\\');
        return index < 0 ? string.Empty : index is 0 ? @"\" : path[..index];
    }

    /// <summary>
    /// For example, two refusals for "\a\b" within 2 s raise one notice. A different path, or the
    /// same path after 2 s, raises another. Only the last path segment is sent.
    /// </summary>
    private void PublishFolderDepthLimitOver(string path)
    {
        var now = _timeProvider.GetUtcNow();
        if (_lastFolderDepthLimitNotice is { } lastNotice
            && string.Equals(lastNotice.Path, path, StringComparison.OrdinalIgnoreCase)
            && now - lastNotice.OccurredAt < FolderDepthLimitNoticeInterval)
        {
            return;
        }
        _lastFolderDepthLimitNotice = (path, now);
        _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.FolderDepthLimitOver, [GetVirtualName(path)]));
    }

    /// <summary>
    /// Returns the text after the last backslash; "\a\b.txt" gives "b.txt". A path without a
    /// backslash comes back whole.
    /// </summary>
    private static string GetVirtualName(string path)
    {
        return path[(path.LastIndexOf('\\') + 1)..];
    }

    /// <summary>
    /// Adds a file or folder node under an existing parent, reusing the existing node when a
    /// replace applies. Checks, in order: a valid parent, not directly under the root, a known
    /// parent, no rejected ancestor, no conflict lock for files, then permission. Local temporary
    /// files skip the permission check. The new handle is registered through OpenFile.
    /// </summary>
    public FileSystemResult Create(string path, FileAttributes attributes, ProcessInfo processInfo, LogContext? logContext = null)
    {
        var parent = GetVirtualParent(path);
        logContext?.Builder.LogMessage(parent ?? "(null)");
        if (parent == null)
        {
            // Only the root path has a null parent.
            throw new InvalidOperationException("Parent directory is invalid.");
        }

        // Nothing may be created directly under the root.
        if (parent == RootName)
        {
            logContext?.Builder.LogMessage("Root folder cannot create nodes.");
            return FileSystemResult.Denied;
        }

        if (!_nodes.TryGetValue(parent, out var parentDir))
        {
            logContext?.Builder.LogMessage("Parent folder not found.");
            return FileSystemResult.NotFound;
        }

        // Anything beneath a folder the server refused is turned away with LimitOver until the
        // rollback removes that folder.
        if (IsUnderRejectedFolder(path))
        {
            logContext?.Builder.LogMessage("Parent folder was rejected by the server.");
            return FileSystemResult.LimitOver;
        }

        var nodeType = attributes.HasFlag(FileAttributes.Directory) ? NodeType.Folder : NodeType.File;

        if (nodeType == NodeType.File && IsConflictLocked(path))
        {
            logContext?.Builder.LogMessage($"Create:ConflictLocked ({processInfo.ProcessName})");
            return FileSystemResult.Denied;
        }

        var isLocalTemporaryFile = IsTemporaryFile(processInfo.ProcessName, path, attributes);
        var isLocalTemporaryFileModification = false;

        // 保存処理で空ファイルを作成するプロセスのファイルはローカル一時ファイルとして扱う
        if (nodeType is NodeType.File && isLocalTemporaryFile is false && IsSaveProcessFile(processInfo.ProcessName))
        {
            isLocalTemporaryFile = true;
            isLocalTemporaryFileModification = true;
        }

        // ローカル一時ファイルは権限に関わらず作成を許可する
        if (!isLocalTemporaryFile && parentDir is { EditPermission: false, AdminPermission: false })
        {
            logContext?.Builder.LogMessage("No AdminPermission.");
            return FileSystemResult.Denied;
        }

        // A file marked this way skipped the permission check above, so this check covers it.
        // Under a read-only parent, a listed process may only replace a file the server already
        // has; anything else raises PermissionDenied.
        if (isLocalTemporaryFileModification && IsOfficeProcess(processInfo.ProcessName) && parentDir is { EditPermission: false, AdminPermission: false })
        {
            if (!_nodes.TryGetValue(path, out var existingNode) || existingNode.ServerTimestamp is null)
            {
                logContext?.Builder.LogMessage("Denied direct save by office process.");
                _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.PermissionDenied, [path]));
                return FileSystemResult.Denied;
            }
        }

        // For example, with MaxFolderDepth 10 a new folder under a parent of Depth 11 is refused,
        // while Depth 10 is allowed. Files are not limited by depth.
        if (parentDir.Depth >= MaxFolderDepth + 1 && nodeType == NodeType.Folder)
        {
            logContext?.Builder.LogMessage("Limit over.");
            PublishFolderDepthLimitOver(path);
            return FileSystemResult.LimitOver;
        }

        if (_nodes.TryGetValue(parent, out var newParent) && newParent.NodeStatus == NodeStatus.PendingCreation)
        {
            // Creating something inside a folder still in PendingCreation commits that folder as
            // Created and sends it first.
            _nodes[newParent.FullPath] = newParent with { NodeStatus = NodeStatus.Created };
            _nodeSynchronizer.Modify(_nodes[newParent.FullPath], RequestSource.CommitPendingFolder);
        }

        // The existing node is reused when it is PendingMove or PendingDeletion, or when it is a
        // server-backed file being recreated as a file. Any other node already at the path is
        // overwritten by a new node with a fresh NodeId.
        var replaceExistingFile = _nodes.TryGetValue(path, out var existNode) && (existNode.NodeStatus is NodeStatus.PendingMove or NodeStatus.PendingDeletion || (existNode is { NodeType: NodeType.File, ServerTimestamp: not null } && nodeType == NodeType.File));
        Node newNode;
        if (replaceExistingFile)
        {
            // Create要求を受けたファイルがすでに存在していた場合、ファイルは置き換えで作成される
            if (existNode.NodeStatus == NodeStatus.PendingMove)
            {
                // A PendingMove node keeps its NodeId, is reset to empty with fresh times and
                // becomes Modified, so a save that moved the original aside updates the same
                // server node.
                newNode = existNode with
                {
                    CreationTime = _timeProvider.GetUtcNow().DateTime,
                    LastAccessTime = _timeProvider.GetUtcNow().DateTime,
                    LastWriteTime = _timeProvider.GetUtcNow().DateTime,
                    ChangeTime = _timeProvider.GetUtcNow().DateTime,
                    DriveTimestamp = _timeProvider.GetUtcNow().Ticks,
                    Size = 0,
                    AllocationSize = 0,
                    NodeStatus = NodeStatus.Modified,
                    DriveId = _userConfigService.UserConfig.DriveId,
                };
            }
            else if (existNode.NodeStatus == NodeStatus.PendingDeletion)
            {
                // A PendingDeletion node keeps its content and times, and its buffered delete is
                // cancelled below.
                newNode = existNode with
                {
                    IsTemporaryFile = false,
                    NodeStatus = NodeStatus.Modified,
                    DriveId = _userConfigService.UserConfig.DriveId,
                };
                _deleteBuffer!.Remove(newNode.FullPath);
            }
            else
            {
                // A server-backed file recreated in place is truncated to zero, keeps its NodeId,
                // and carries the temporary flag computed above.
                newNode = existNode with
                {
                    CreationTime = _timeProvider.GetUtcNow().DateTime,
                    LastAccessTime = _timeProvider.GetUtcNow().DateTime,
                    LastWriteTime = _timeProvider.GetUtcNow().DateTime,
                    ChangeTime = _timeProvider.GetUtcNow().DateTime,
                    DriveTimestamp = _timeProvider.GetUtcNow().Ticks,
                    Size = 0,
                    AllocationSize = 0,
                    IsTemporaryFile = isLocalTemporaryFile,
                    NodeStatus = NodeStatus.Modified,
                    DriveId = _userConfigService.UserConfig.DriveId,
                };
            }
        }
        else
        {
            var name = GetVirtualName(path);
            // Guid.CreateVersion7 gives a time-ordered id. A name that starts with a default
            // new-folder name yields PendingCreation, which the create-timeout timer or a first
            // child later commits; this applies to files as well as folders.
            newNode = new Node(name, nodeType, parent, parentDir.NodeId)
            {
                NodeId = Guid.CreateVersion7(),
                Attributes = attributes,
                CreationTime = _timeProvider.GetUtcNow().DateTime,
                LastAccessTime = _timeProvider.GetUtcNow().DateTime,
                LastWriteTime = _timeProvider.GetUtcNow().DateTime,
                ChangeTime = _timeProvider.GetUtcNow().DateTime,
                DriveTimestamp = _timeProvider.GetUtcNow().Ticks,
                IsTemporaryFile = isLocalTemporaryFile,
                NodeStatus = IsNewFolder(name) ? NodeStatus.PendingCreation : NodeStatus.Created,
                DriveId = _userConfigService.UserConfig.DriveId,
            };
        }
        _nodes[path] = newNode;
        logContext?.Builder.LogJson(newNode);

        if (nodeType == NodeType.File)
        {
            try
            {
                // Writing empty contents creates the cache entry. An IOException is logged and
                // creation still succeeds.
                _fileContentsProvider.WriteFileContents(newNode.NodeId, Memory<byte>.Empty, 0, attributes);
            }
            catch (IOException e)
            {
                logContext?.Builder.LogException(e);
            }
        }

        // 作成したハンドルは書き込み可能で開いたものとして登録する
        OpenFile(newNode.FullPath, FileOpenType.CreateFile, false, processInfo, logContext, writeData: true);
        return FileSystemResult.Success;
    }

    /// <summary>
    /// Records a new allocation size after permission, protection and conflict-lock checks. An
    /// equal size returns Success and leaves the node unchanged. A change marks
    /// PendingModification; the replace observer updates _usedSize by the difference.
    /// </summary>
    public FileSystemResult ModifyAllocationSize(string path, long allocationSize, ProcessInfo processInfo, LogContext? logContext = null)
    {
        if (!_nodes.TryGetValue(path, out var node))
        {
            return FileSystemResult.NotFound;
        }

        if (node is { EditPermission: false, AdminPermission: false })
        {
            return FileSystemResult.Denied;
        }

        if (node.FileProtected is not null && node.FileProtected.UserId != _tokenService.Token!.UserId)
        {
            logContext?.Builder.LogMessage("ModifyAllocationSize:FileProtected");
            logContext?.Builder.LogJson(node);
            _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.FileAlreadyProtected, [node.FullPath, node.FileProtected.UserName]));
            return FileSystemResult.Protected;
        }

        if (IsConflictLocked(path))
        {
            logContext?.Builder.LogMessage($"ModifyAllocationSize:ConflictLocked ({processInfo.ProcessName})");
            return FileSystemResult.Denied;
        }

        if (node.AllocationSize != allocationSize)
        {
            _nodes[path] = node with
            {
                NodeStatus = NodeStatus.PendingModification,
                AllocationSize = allocationSize,
                DriveTimestamp = _timeProvider.GetUtcNow().Ticks,
                DriveId = _userConfigService.UserConfig.DriveId,
            };
        }

        return FileSystemResult.Success;
    }

    /// <summary>
    /// Resizes the cached contents, then updates the node, after the same checks as
    /// ModifyAllocationSize. Shrinking from above 0 to 0 marks Truncated; any other change marks
    /// PendingModification. For example, 500 to 0 gives Truncated, 500 to 200 gives
    /// PendingModification, and 0 to 0 changes nothing. CloseFile and the close-timeout timer act
    /// only on PendingModification or Created, and a later WriteFile sets PendingModification
    /// again.
    /// </summary>
    public FileSystemResult ModifySize(string path, long size, ProcessInfo processInfo, LogContext? logContext = null)
    {
        if (!_nodes.TryGetValue(path, out var node))
        {
            return FileSystemResult.NotFound;
        }

        if (node is { EditPermission: false, AdminPermission: false })
        {
            return FileSystemResult.Denied;
        }

        if (node.FileProtected is not null && node.FileProtected.UserId != _tokenService.Token!.UserId)
        {
            logContext?.Builder.LogMessage("ModifySize:FileProtected");
            logContext?.Builder.LogJson(node);
            _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.FileAlreadyProtected, [node.FullPath, node.FileProtected.UserName]));
            return FileSystemResult.Protected;
        }

        if (IsConflictLocked(path))
        {
            logContext?.Builder.LogMessage($"ModifySize:ConflictLocked ({processInfo.ProcessName})");
            return FileSystemResult.Denied;
        }

        logContext?.Builder.LogMessage($"NodeSize: {node.Size}");
        if (node.Size != size)
        {
            // The provider is resized before the node record changes.
            _fileContentsProvider.SetFileSize(node.NodeId, size);
            var isTruncate = node.Size > 0 && size == 0;
            _nodes[path] = node with
            {
                NodeStatus = isTruncate ? NodeStatus.Truncated : NodeStatus.PendingModification,
                Size = size,
                DriveTimestamp = _timeProvider.GetUtcNow().Ticks,
                DriveId = _userConfigService.UserConfig.DriveId,
            };
        }

        return FileSystemResult.Success;
    }

    /// <summary>
    /// Updates attributes and timestamps without changing NodeStatus, so this call alone queues no
    /// upload. The no-op check ignores lastAccessTime: a call that changes only the access time
    /// returns Success and stores nothing. Because the no-op check runs before the permission
    /// check, setting unchanged values on a read-only node succeeds.
    /// </summary>
    public FileSystemResult ModifyAttributes(string path, ProcessInfo processInfo, FileAttributes? attributes = null, DateTime? creationTime = null, DateTime? lastAccessTime = null, DateTime? lastWriteTime = null, LogContext? logContext = null)
    {
        if (!_nodes.TryGetValue(path, out var node))
        {
            return FileSystemResult.NotFound;
        }

        // 属性・作成日時・更新日時のいずれも変わらなければ何もしない
        if (!((attributes != null && node.Attributes != attributes) ||
              (creationTime != null && node.CreationTime != creationTime) ||
              (lastWriteTime != null && node.LastWriteTime != lastWriteTime)))
        {
            return FileSystemResult.Success;
        }

        if (node is { EditPermission: false, AdminPermission: false })
        {
            return FileSystemResult.Denied;
        }

        if (node.FileProtected is not null && node.FileProtected.UserId != _tokenService.Token!.UserId)
        {
            logContext?.Builder.LogMessage("ModifyAttributes:FileProtected");
            logContext?.Builder.LogJson(node);
            _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.FileAlreadyProtected, [node.FullPath, node.FileProtected.UserName]));
            return FileSystemResult.Protected;
        }

        if (IsConflictLocked(path))
        {
            logContext?.Builder.LogMessage($"ModifyAttributes:ConflictLocked ({processInfo.ProcessName})");
            return FileSystemResult.Denied;
        }

        // ZIPファイルの解凍時のタイムスタンプ設定は反映せずに成功を返す
        if (path.ToLower().EndsWith(".zip") && processInfo.ProcessName is ExplorerFileName && lastWriteTime != null && attributes == null && creationTime == null && lastAccessTime == null)
        {
            logContext?.Builder.LogMessage("Change ZIP File CreationTime");
            return FileSystemResult.Success;
        }

        logContext?.Builder.LogJson(node, "before");

        // Newly setting the Archive bit with no times given stores only the attributes and a fresh
        // DriveTimestamp.
        if (attributes != null && (attributes.Value & FileAttributes.Archive) != 0 && (node.Attributes & FileAttributes.Archive) == 0 && creationTime == null && lastAccessTime == null && lastWriteTime == null)
        {
            var newNode = node with { Attributes = attributes.Value, DriveTimestamp = _timeProvider.GetUtcNow().Ticks, DriveId = _userConfigService.UserConfig.DriveId };
            logContext?.Builder.LogJson(newNode, "after");
            _nodes[path] = newNode;
            return FileSystemResult.Success;
        }

        var node2 = node with
        {
            Attributes = attributes ?? node.Attributes, CreationTime = creationTime ?? node.CreationTime, LastAccessTime = lastAccessTime ?? node.LastAccessTime, LastWriteTime = lastWriteTime ?? node.LastWriteTime,
            DriveTimestamp = _timeProvider.GetUtcNow().Ticks, DriveId = _userConfigService.UserConfig.DriveId
        };
        logContext?.Builder.LogJson(node2, "after");
        _nodes[path] = node2;

        return FileSystemResult.Success;
    }

    /// <summary>
    /// Marks a node for deletion. A conflict-locked path is refused. A temporary node is removed at
    /// once with no server call. Any other node becomes PendingDeletion and goes into the debounce
    /// buffer, which checks permission when it flushes and restores the node if denied. Before
    /// StartAsync the buffer is null, so the node is only marked.
    /// </summary>
    public FileSystemResult Delete(string path, LogContext? logContext = null)
    {
        if (!_nodes.TryGetValue(path, out var node))
        {
            return FileSystemResult.NotFound;
        }

        if (IsConflictLocked(path))
        {
            logContext?.Builder.LogMessage("Delete:ConflictLocked");
            return FileSystemResult.Denied;
        }

        if (node.IsTemporaryFile == false)
        {
            _nodes[path] = node with { NodeStatus = NodeStatus.PendingDeletion, DriveId = _userConfigService.UserConfig.DriveId };
            _deleteBuffer?.Add(path, _nodes[path]);
        }
        else
        {
            _nodes.Remove(path);
        }

        return FileSystemResult.Success;
    }

    /// <summary>
    /// Checks permission, the destination depth, protection and conflict locks on the source, then
    /// moves a folder or a file; other node types give NotFound. After a successful file move, the
    /// handle's auto-protect session follows it to the new path.
    /// </summary>
    public FileSystemResult Move(string sourcePath, string destinationPath, ProcessInfo processInfo, LogContext? logContext = null)
    {
        if (!_nodes.TryGetValue(sourcePath, out var sourceNode))
        {
            return FileSystemResult.NotFound;
        }

        if (sourceNode is { EditPermission: false, AdminPermission: false })
        {
            return FileSystemResult.Denied;
        }

        var destNameParts = destinationPath.Split('\\', StringSplitOptions.RemoveEmptyEntries);
        // A destination directly under the root, such as "\a", splits into one part and is
        // refused; "\a\b" passes.
        if (destNameParts.Length == 1)
        {
            return FileSystemResult.Denied;
        }

        if (sourceNode.FileProtected is not null && sourceNode.FileProtected.UserId != _tokenService.Token!.UserId)
        {
            logContext?.Builder.LogMessage("Move:FileProtected");
            logContext?.Builder.LogJson(sourceNode);
            _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.FileAlreadyProtected, [sourceNode.FullPath, sourceNode.FileProtected.UserName]));
            return FileSystemResult.Protected;
        }

        if (IsConflictLocked(sourcePath))
        {
            logContext?.Builder.LogMessage($"Move:ConflictLocked ({processInfo.ProcessName})");
            return FileSystemResult.Denied;
        }

        var result = sourceNode.NodeType switch
        {
            NodeType.Folder => MoveFolder(sourceNode, destinationPath, logContext),
            NodeType.File => MoveFile(sourceNode, destinationPath, processInfo, logContext),
            _ => FileSystemResult.NotFound,
        };
        if (result == FileSystemResult.Success && sourceNode.NodeType == NodeType.File)
        {
            TrackAutoProtectMove(destinationPath, processInfo, logContext);
        }
        return result;
    }

    /// <summary>
    /// Moves a folder and its visible descendants. Every check runs before any change to _nodes, so
    /// a refusal leaves the tree untouched. The destination, its parent and each child collision
    /// must be writable and not conflict-locked, and no descendant may be protected by another
    /// user. The result is one Move request, or create requests for a folder the server does not
    /// have yet.
    /// </summary>
    private FileSystemResult MoveFolder(Node sourceNode, string destinationPath, LogContext? logContext = null)
    {
        var newNodeExist = _nodes.GetValueOrDefault(destinationPath);
        if (newNodeExist is { EditPermission: false, AdminPermission: false })
        {
            return FileSystemResult.Denied;
        }
        if (newNodeExist != null && IsConflictLocked(destinationPath))
        {
            logContext?.Builder.LogMessage($"MoveFolder:ConflictLocked {destinationPath}");
            return FileSystemResult.Denied;
        }

        var childNodes = GetAllChildren(sourceNode.FullPath);
        if (childNodes.Any(x => x is not null && x is { EditPermission: false, AdminPermission: false }))
        {
            return FileSystemResult.Denied;
        }

        var lockedChild = childNodes.FirstOrDefault(x => IsConflictLocked(x.FullPath));
        if (lockedChild != null)
        {
            logContext?.Builder.LogMessage($"MoveFolder:ConflictLocked child {lockedChild.FullPath}");
            return FileSystemResult.Denied;
        }

        if (childNodes.Any(x => x.FileProtected is not null && x.FileProtected.UserId != _tokenService.Token!.UserId))
        {
            // The event names the source folder, with its own protector's name or an empty string
            // when only a descendant is protected.
            _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.FileAlreadyProtected, [sourceNode.FullPath, sourceNode.FileProtected?.UserName ?? string.Empty]));
            return FileSystemResult.Protected;
        }

        // The destination's parent must exist; its edit or admin permission is required.
        var oldParent = _nodes[GetVirtualParent(destinationPath)!];
        if (oldParent is { EditPermission: false, AdminPermission: false })
        {
            return FileSystemResult.Denied;
        }

        var isSameParent = sourceNode.ParentDirectory == GetVirtualParent(destinationPath);

        var list = new List<(Node item1, Node item2, Node? item3)>();
        // destinationPathに既にNodeがあれば古い（消されてるnode）になる。
        list.Add((sourceNode, sourceNode with { NodeStatus = sourceNode.NodeStatus == NodeStatus.PendingCreation ? NodeStatus.Created : NodeStatus.Moved, ParentDirectory = oldParent.FullPath, Name = GetVirtualName(destinationPath), DriveTimestamp = _timeProvider.GetUtcNow().Ticks, Attributes = sourceNode.Attributes, ParentNodeId = isSameParent ? sourceNode.ParentNodeId : oldParent.NodeId, IsTemporaryFile = false, DriveId = _userConfigService.UserConfig.DriveId }, newNodeExist));
        foreach (var node in childNodes)
        {
            // For example, moving "\x" to "\y" turns "\x\c" into "\y\c".
            var newPath = node.FullPath.Replace(sourceNode.FullPath, destinationPath);
            var target = _nodes.GetValueOrDefault(newPath);

            if (target is { EditPermission: false, AdminPermission: false })
            {
                return FileSystemResult.Denied;
            }
            if (target != null && IsConflictLocked(newPath))
            {
                return FileSystemResult.Denied;
            }

            // Each descendant keeps its name, gets a rewritten ParentDirectory and becomes Moved,
            // whatever its previous status.
            list.Add((node, node with { NodeStatus = NodeStatus.Moved, ParentDirectory = node.ParentDirectory.Replace(sourceNode.FullPath, destinationPath), DriveTimestamp = _timeProvider.GetUtcNow().Ticks, DriveId = _userConfigService.UserConfig.DriveId }, target));
        }

        // 子ノードから順に置き換える
        list.Reverse();
        foreach (var (oldNode, newNode, target) in list)
        {
            // Each old path is removed. A node already at the new path is removed too and its
            // cached contents deleted before the moved node is stored.
            _nodes.Remove(oldNode.FullPath);

            if (target != null)
            {
                _nodes.Remove(target.FullPath);
                _fileContentsProvider.DeleteFileContents(target.NodeId);
            }

            _nodes[newNode.FullPath] = newNode;
        }

        // After the reverse, the last entry is the folder itself, so item2 is the folder's new
        // node.
        var (_, item2, _) = list.Last();

        if (sourceNode.IsTemporaryFile && item2.IsTemporaryFile)
        {
            return FileSystemResult.Success;
        }

        if (item2.IsTemporaryFile)
        {
            logContext?.Builder.LogMessage($"Move: SyncDelete {sourceNode.FullPath}({sourceNode.NodeId})"); // ex: Move: SyncDelete \foo(123e4567-e89b-12d3-a456-426614174000)
            _nodeSynchronizer.Delete(sourceNode, RequestSource.MoveToTemporary);

            return FileSystemResult.Success;
        }

        // A temporary or never-sent folder is sent as create requests. Reversing again restores
        // the folder-first order, so the server receives each parent before its children.
        if (sourceNode.IsTemporaryFile || sourceNode.NodeStatus == NodeStatus.PendingCreation)
        {
            // 未作成のフォルダは子ノードも含めて親から順に作成要求を送る
            list.Reverse();
            foreach (var (_, itemNode, _) in list)
            {
                logContext?.Builder.LogMessage($"Move: SyncModify {itemNode.FullPath}({itemNode.NodeId})"); // ex: Move: SyncModify \foo(123e4567-e89b-12d3-a456-426614174000)
                _nodeSynchronizer.Modify(itemNode, RequestSource.MoveChildNode);
            }
        }
        else
        {
            logContext?.Builder.LogMessage($"Move:SyncMove {item2.FullPath}({item2.NodeId})"); // ex: Move:SyncMove \foo(123e4567-e89b-12d3-a456-426614174000)
            // A server-known folder is sent as one Move, carrying the replaced destination node if
            // there was one.
            _nodeSynchronizer.Move(sourceNode, item2, newNodeExist, RequestSource.MoveFolder);
        }

        return FileSystemResult.Success;
    }

    /// <summary>
    /// Moves one file and decides how the change reaches the server. The destination's existing
    /// node drives the choice: a PendingMove node takes over the source's content; a
    /// PendingDeletion node has its delete cancelled and its id reused; any other node is
    /// overwritten. Without a node, the move becomes a plain rename. The request sent then depends
    /// on which side is temporary and on whether the source was ever uploaded.
    /// </summary>
    private FileSystemResult MoveFile(Node sourceNode, string destinationPath, ProcessInfo processInfo, LogContext? logContext = null)
    {
        var newNodeExist = _nodes.GetValueOrDefault(destinationPath);

        if (newNodeExist is { EditPermission: false, AdminPermission: false })
        {
            return FileSystemResult.Denied;
        }

        if (IsConflictLocked(destinationPath))
        {
            logContext?.Builder.LogMessage($"MoveFile:ConflictLocked ({processInfo.ProcessName})");
            return FileSystemResult.Denied;
        }

        // A move within the same parent keeps ParentNodeId; otherwise it is taken from the
        // destination parent.
        var oldIsSame = sourceNode.ParentDirectory == GetVirtualParent(destinationPath);

        // The destination counts as temporary if its name matches this process's temporary rules
        // or the node already there is flagged temporary.
        var oldIsTemporaryFile = IsTemporaryFile(processInfo.ProcessName, destinationPath) || newNodeExist is { IsTemporaryFile: true };
        if (processInfo.ProcessName == "msedgewebview2.exe" && Path.GetExtension(sourceNode.FullPath) == ".crswap")
        {
            // msedgewebview2 が .crswap から本来の名前へ戻す保存は一時ファイルとして扱わない
            oldIsTemporaryFile = false;
        }
        // The destination parent must exist.
        var oldParent = _nodes[GetVirtualParent(destinationPath)!];
        // The permission check is skipped when either side is temporary.
        if (!sourceNode.IsTemporaryFile && !oldIsTemporaryFile && oldParent is { EditPermission: false, AdminPermission: false })
        {
            return FileSystemResult.Denied;
        }

        // 編集権限のないフォルダでは、サーバ上に存在しないファイルを実体化させない
        if (!IsTemporaryFile(processInfo.ProcessName, destinationPath) && oldParent is { EditPermission: false, AdminPermission: false })
        {
            if (sourceNode.ServerTimestamp is null && newNodeExist is not { ServerTimestamp: not null })
            {
                logContext?.Builder.LogMessage("Denied materializing new file.");
                _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.PermissionDenied, [destinationPath]));
                return FileSystemResult.Denied;
            }
        }

        // 通常ファイルを一時ファイル名へ移動する場合は移動を保留する
        if (sourceNode.IsTemporaryFile == false && oldIsTemporaryFile)
        {
            logContext?.Builder.LogMessage("Pending move");
            // An ordinary file renamed to a temporary name stays at its path as PendingMove. A
            // later Create or move back onto that path reuses its NodeId.
            _nodes[sourceNode.FullPath] = sourceNode with { NodeStatus = NodeStatus.PendingMove };
            sourceNode = _nodes[sourceNode.FullPath];
        }
        else
        {
            _nodes.Remove(sourceNode.FullPath, out _);
        }

        Node? newNode = null;
        var supersededRemoteModify = false;
        var pendingCreationMove = false;
        if (_nodes.TryGetValue(destinationPath, out var potentiallyRemovedNode))
        {
            // Typical save by rename: the original was moved aside as PendingMove, and the new
            // content now lands on its path. The destination keeps its NodeId and takes the
            // source's contents, times and size.
            if (potentiallyRemovedNode.NodeStatus == NodeStatus.PendingMove)
            {
                // 保留中の移動先ノードへ内容を上書きする（NodeID は保留中のノードのものを使う）
                newNode = potentiallyRemovedNode with
                {
                    NodeStatus = NodeStatus.Modified,
                    CreationTime = sourceNode.CreationTime,
                    LastAccessTime = sourceNode.LastAccessTime,
                    LastWriteTime = sourceNode.LastWriteTime,
                    ChangeTime = sourceNode.ChangeTime,
                    DriveTimestamp = _timeProvider.GetUtcNow().Ticks,
                    Size = sourceNode.Size,
                    AllocationSize = sourceNode.AllocationSize,
                    NodeSyncStatus = NodeSyncStatus.Synchronizing,
                    Attributes = sourceNode.Attributes,
                    IsTemporaryFile = false,
                    DriveId = _userConfigService.UserConfig.DriveId,
                };
                _fileContentsProvider.MoveContents(sourceNode.NodeId, newNode.NodeId, logContext, sourceNode.ServerTimestamp.HasValue);

                // This is set for a file moved onto a file when the source was never uploaded or
                // still has a queued modify. The overwrite is then sent as a Modify that
                // supersedes that queued work.
                supersededRemoteModify = sourceNode.NodeType == NodeType.File && potentiallyRemovedNode.NodeType == NodeType.File && (sourceNode.ServerTimestamp is null || _nodeSynchronizer.HasPendingModify(sourceNode.NodeId));
            }
            else if (potentiallyRemovedNode.NodeStatus == NodeStatus.PendingDeletion)
            {
                // 削除待ちの移動先ノードへ上書きする場合は削除を取り消し、同じ NodeID で更新する
                _deleteBuffer?.Remove(potentiallyRemovedNode.FullPath);
                // The source record takes over the destination's NodeId and ServerTimestamp, so
                // the server sees an update of the node that was about to be deleted.
                newNode = sourceNode with
                {
                    NodeId = potentiallyRemovedNode.NodeId,
                    ParentDirectory = oldParent.FullPath,
                    Name = GetVirtualName(destinationPath),
                    DriveTimestamp = _timeProvider.GetUtcNow().Ticks,
                    ServerTimestamp = potentiallyRemovedNode.ServerTimestamp,
                    Attributes = sourceNode.Attributes,
                    IsTemporaryFile = oldIsTemporaryFile,
                    NodeSyncStatus = NodeSyncStatus.Synchronizing,
                    ParentNodeId = oldIsSame ? sourceNode.ParentNodeId : oldParent.NodeId,
                    NodeStatus = NodeStatus.Modified,
                    DriveId = _userConfigService.UserConfig.DriveId,
                };
                if (newNodeExist != null)
                {
                    _fileContentsProvider.MoveContents(sourceNode.NodeId, newNodeExist.NodeId, logContext, sourceNode.ServerTimestamp.HasValue);
                }
            }
            else if (sourceNode.NodeStatus == NodeStatus.PendingMove)
            {
                // 移動を保留した元ファイルの内容を移動先のノードへ引き継ぐ
                newNode = potentiallyRemovedNode with
                {
                    NodeStatus = NodeStatus.Modified,
                    CreationTime = sourceNode.CreationTime,
                    LastAccessTime = sourceNode.LastAccessTime,
                    LastWriteTime = sourceNode.LastWriteTime,
                    ChangeTime = sourceNode.ChangeTime,
                    DriveTimestamp = _timeProvider.GetUtcNow().Ticks,
                    NodeSyncStatus = NodeSyncStatus.Synchronizing,
                    Size = sourceNode.Size,
                    AllocationSize = sourceNode.AllocationSize,
                    Attributes = sourceNode.Attributes,
                    IsTemporaryFile = true,
                    DriveId = _userConfigService.UserConfig.DriveId,
                };
                _fileContentsProvider.MoveContents(sourceNode.NodeId, newNode.NodeId, logContext, sourceNode.ServerTimestamp.HasValue);
            }
            else
            {
                // In a plain overwrite, the destination node is removed and the new node reuses
                // its NodeId and ServerTimestamp when there was one.
                _nodes.Remove(destinationPath, out _);

                supersededRemoteModify = sourceNode.NodeType == NodeType.File && newNodeExist is { NodeType: NodeType.File } && (sourceNode.ServerTimestamp is null || _nodeSynchronizer.HasPendingModify(sourceNode.NodeId));

                if (newNode is null)
                {
                    newNode = sourceNode with
                    {
                        NodeId = newNodeExist?.NodeId ?? sourceNode.NodeId,
                        NodeStatus = supersededRemoteModify ? NodeStatus.Modified : NodeStatus.Moved,
                        ParentDirectory = oldParent.FullPath,
                        Name = GetVirtualName(destinationPath),
                        // 移動先Nodeが元からあった場合にServerTimestampを引き継ぐ
                        ServerTimestamp = newNodeExist?.ServerTimestamp ?? sourceNode.ServerTimestamp,
                        DriveTimestamp = supersededRemoteModify || newNodeExist is null ? _timeProvider.GetUtcNow().Ticks : newNodeExist.DriveTimestamp,
                        Attributes = sourceNode.Attributes,
                        IsTemporaryFile = oldIsTemporaryFile,
                        NodeSyncStatus = NodeSyncStatus.Synchronizing,
                        ParentNodeId = oldIsSame ? sourceNode.ParentNodeId : oldParent.NodeId,
                        DriveId = _userConfigService.UserConfig.DriveId,
                    };
                }

                if (newNodeExist != null)
                {
                    _fileContentsProvider.MoveContents(sourceNode.NodeId, newNodeExist.NodeId, logContext, sourceNode.ServerTimestamp.HasValue);
                }
            }
        }
        else
        {
            // 移動先にノードがない場合、一時ファイルからの保存や未送信の新規ファイルは更新として送る
            pendingCreationMove = sourceNode.NodeType == NodeType.File && !sourceNode.IsTemporaryFile && !oldIsTemporaryFile
                && (IsTemporaryFile(processInfo.ProcessName, sourceNode.FullPath)
                    || (oldIsSame && sourceNode.ServerTimestamp is null && !_nodeSynchronizer.HasDispatchedModify(sourceNode.NodeId)))
                && (sourceNode.Size == 0 || File.Exists(_fileContentsProvider.CreateCacheFilePath(sourceNode.NodeId)));
            if (newNode == null)
            {
                newNode = sourceNode with
                {
                    NodeId = oldIsTemporaryFile ? Guid.CreateVersion7() : sourceNode.NodeId,
                    ParentDirectory = oldParent.FullPath,
                    Name = GetVirtualName(destinationPath),
                    ServerTimestamp = newNodeExist?.ServerTimestamp ?? sourceNode.ServerTimestamp, // 移動先Nodeが元からあった場合にServerTimestampを引き継ぐ
                    DriveTimestamp = newNodeExist is null ? _timeProvider.GetUtcNow().Ticks : newNodeExist.DriveTimestamp,
                    Attributes = sourceNode.Attributes,
                    IsTemporaryFile = oldIsTemporaryFile,
                    NodeSyncStatus = NodeSyncStatus.Synchronizing,
                    ParentNodeId = oldIsSame ? sourceNode.ParentNodeId : oldParent.NodeId,
                    NodeStatus = pendingCreationMove ? NodeStatus.Modified : NodeStatus.Moved,
                };
            }

            // A read-only destination parent raises PermissionDenied and returns Denied.
            if (oldParent is { EditPermission: false, AdminPermission: false })
            {
                _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.PermissionDenied, [newNode.FullPath]));
                return FileSystemResult.Denied;
            }

            if (oldIsTemporaryFile)
            {
                // Contents move only when a new NodeId was generated for a temporary destination.
                _fileContentsProvider.MoveContents(sourceNode.NodeId, newNode.NodeId, logContext, sourceNode.ServerTimestamp.HasValue);
            }
        }

        _nodes[destinationPath] = newNode;

        if (sourceNode.IsTemporaryFile && newNode.IsTemporaryFile)
        {
            // 一時ファイル同士の移動で、移動先が一時ファイル名でなければ通常ファイルとして送る
            if (!IsTemporaryFile(processInfo.ProcessName, destinationPath))
            {
                logContext?.Builder.LogMessage($"MoveFile:SyncModify(Release temporary) {newNode.FullPath}({newNode.NodeId})");
                _nodeSynchronizer.Modify(newNode with { IsTemporaryFile = false, NodeSyncStatus = NodeSyncStatus.Synchronizing }, RequestSource.TemporaryToNormal1);
            }
        }
        else if (sourceNode.IsTemporaryFile)
        {
            logContext?.Builder.LogMessage($"MoveFile:SyncModify {newNode.FullPath}({newNode.NodeId})");
            _nodeSynchronizer.Modify(newNode with { NodeSyncStatus = NodeSyncStatus.Synchronizing }, RequestSource.TemporaryToNormal2);
        }
        else if (newNode.IsTemporaryFile)
        {
            // When an ordinary file moves to a temporary name, the source is deleted on the
            // server, unless it was kept as PendingMove awaiting a save.
            if (sourceNode.NodeStatus != NodeStatus.PendingMove)
            {
                logContext?.Builder.LogMessage($"MoveFile:SyncDelete {sourceNode.FullPath}({sourceNode.NodeId})");
                _nodeSynchronizer.Delete(sourceNode, RequestSource.MoveToNormal);
            }
        }
        else if (supersededRemoteModify)
        {
            // Any queued modify of the source is superseded. The source is then deleted as cleanup
            // if that supersede reported true or if the server already has the source.
            var cleanup = _nodeSynchronizer.SupersedeModify(sourceNode.NodeId) || sourceNode.ServerTimestamp is not null;
            logContext?.Builder.LogMessage($"MoveFile:OverwriteAsModify {newNode.FullPath}({newNode.NodeId}) source={sourceNode.NodeId} cleanup={cleanup}");
            _nodeSynchronizer.Modify(newNode, RequestSource.OverwriteAsModify);
            if (cleanup)
            {
                _nodeSynchronizer.Delete(sourceNode, RequestSource.OverwriteCleanup);
            }
        }
        else if (pendingCreationMove)
        {
            var superseded = _nodeSynchronizer.SupersedeModify(sourceNode.NodeId);
            logContext?.Builder.LogMessage($"MoveFile:RenameAsModify {newNode.FullPath}({newNode.NodeId}) superseded={superseded}");
            _nodeSynchronizer.Modify(newNode, RequestSource.RenameAsModify);
        }
        else
        {
            _nodeSynchronizer.Move(sourceNode, newNode, newNodeExist, RequestSource.Move);
        }

        return FileSystemResult.Success;
    }

    /// <summary>
    /// Yields nodes whose ParentDirectory equals parentPath. A null or "*" mask returns them all, a
    /// mask without wildcards does an exact-name lookup, and anything else is matched through a
    /// cached regex. The sequence is lazy and reads _nodes as it goes. With recursive, each child
    /// is followed by its own descendants; deeper levels always exclude invisible nodes.
    /// </summary>
    public IEnumerable<Node> GetChildren(string parentPath, bool recursive = false, string? mask = null, bool includeInvisible = false, LogContext? logContext = null)
    {
        IEnumerable<Node> children;
        if (mask is null or "*")
        {
            children = _nodes.Select(x => x.Value).Where(x => x.ParentDirectory == parentPath && (includeInvisible || x.NodeStatus.IsVisible()));
        }
        else if (mask.AsSpan().IndexOfAny("*?") < 0)
        {
            children = GetChildrenByName(parentPath, mask, includeInvisible);
        }
        else
        {
            var regex = GetMaskRegex(mask);
            children = _nodes.Select(x => x.Value).Where(x => x.ParentDirectory == parentPath && regex.IsMatch(x.Name) && (includeInvisible || x.NodeStatus.IsVisible()));
        }

        foreach (var child in children)
        {
            yield return child;

            if (recursive)
            {
                foreach (var node in GetChildren(child.FullPath, true, mask, false))
                {
                    yield return node;
                }
            }
        }
    }

    // 格納キーで直接引き、見つからなければ大文字小文字を区別せず名前で探す
    private IEnumerable<Node> GetChildrenByName(string parentPath, string name, bool includeInvisible)
    {
        // For example, "\a" and "B.txt" give "\a\B.txt". If the stored key differs only in case,
        // the scan below finds it.
        var key = parentPath == RootName ? RootName + name : parentPath + "\\" + name;
        if (_nodes.TryGetValue(key, out var node) && node.ParentDirectory == parentPath && (includeInvisible || node.NodeStatus.IsVisible()))
        {
            return [node];
        }
        return _nodes.Select(x => x.Value).Where(x => x.ParentDirectory == parentPath && string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase) && (includeInvisible || x.NodeStatus.IsVisible()));
    }

    private static Regex GetMaskRegex(string mask)
    {
        if (MaskRegexCache.TryGetValue(mask, out var regex))
        {
            return regex;
        }
        // For example, "*.TXT" becomes "^.*\.TXT$", which matches "a.txt" because of IgnoreCase;
        // "?" becomes a single ".".
        var pattern = Regex.Escape(mask);
        pattern = pattern.Replace(@"\*", ".*").Replace(@"\?", ".");
        pattern = @"^" + pattern + "$";
        regex = new Regex(pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase);
        if (MaskRegexCache.Count >= MaskRegexCacheLimit)
        {
            MaskRegexCache.Clear();
        }
        MaskRegexCache[mask] = regex;
        return regex;
    }

    public Node[] GetAllChildren(string parentPath)
    {
        // The prefix check is ordinal. "\a" matches "\a\b" and "\a\b\c" but not "\ab"; for the
        // root, every other path matches. Only visible nodes at any depth are returned.
        var prefix = parentPath == RootName ? RootName : parentPath + "\\";
        return _nodes.Where(x => x.Key != parentPath && x.Key.StartsWith(prefix, StringComparison.Ordinal) && x.Value.NodeStatus.IsVisible()).Select(x => x.Value).ToArray();
    }

    public bool IsEmpty(string path)
    {
        // Only visible direct children count.
        return GetChildren(path).Any() is false;
    }

    /// <summary>
    /// Copies cached contents into the caller's unmanaged buffer in 1 MiB chunks. The node must be
    /// visible and carry any of view, edit or admin permission. Reads by dllhost.exe of files over
    /// 10485760 bytes return ReadSkip without reading.
    /// </summary>
    public FileSystemResult ReadFile(string path, long bytesToRead, long bufferPointer, long position, ProcessInfo processInfo, out long bytesRead)
    {
        bytesRead = 0;
        if (!TryGetNode(path, out var node, false))
        {
            return FileSystemResult.NotFound;
        }

        if (node is { ViewPermission: false, EditPermission: false, AdminPermission: false })
        {
            return FileSystemResult.Denied;
        }

        // dllhost.exeが10MB以上プレビューでファイルを取得してしまう場合がある
        if (processInfo.ProcessName == DllHostFileName && node.Size > (10 * 1024 * 1024))
        {
            return FileSystemResult.ReadSkip;
        }

        // Requests are capped at int.MaxValue bytes.
        var bytesToReadLocal = (int)Math.Min(bytesToRead, int.MaxValue);
        var bytesReadLocal = 0;

        for (var i = 0; i < bytesToReadLocal; i += DefaultBufferSize)
        {
            var remaining = Math.Min(DefaultBufferSize, bytesToReadLocal - i);
            var localBuffer = new byte[remaining];
            var contents = _fileContentsProvider.GetFileContents(node.NodeId, position + i, remaining);
            contents.CopyTo(localBuffer);
            // Each chunk lands at bufferPointer plus the bytes already copied. For example, a 2.5
            // MiB request reads 1, 1 and 0.5 MiB; if the second read returns only 300 KiB, the
            // total is 1 MiB plus 300 KiB and the loop stops.
            Marshal.Copy(localBuffer, 0, (IntPtr)(bufferPointer + bytesReadLocal), contents.Length);
            bytesReadLocal += contents.Length;
            // The cache ends before the requested range: only what it holds is read.
            if (contents.Length < remaining) break;
        }

        bytesRead = bytesReadLocal;
        return FileSystemResult.Success;
    }

    /// <summary>
    /// Copies the caller's unmanaged buffer into the cache in chunks of at most 16 MiB, after
    /// permission, protection and conflict-lock checks. It then marks the node PendingModification
    /// with a fresh DriveTimestamp, which CloseFile and the close-timeout timer compare against.
    /// </summary>
    public FileSystemResult WriteFile(string path, long bytesToWrite, long bufferPointer, long position, ProcessInfo processInfo, out long bytesWritten)
    {
        bytesWritten = 0;
        if (!TryGetNode(path, out var node, false))
        {
            return FileSystemResult.NotFound;
        }

        if (node is { EditPermission: false, AdminPermission: false })
        {
            return FileSystemResult.Denied;
        }

        if (node.FileProtected is not null && node.FileProtected.UserId != _tokenService.Token!.UserId)
        {
            return FileSystemResult.Protected;
        }

        if (IsConflictLocked(path))
        {
            return FileSystemResult.Denied;
        }

        // The chunk is the request size clamped to 0 through WriteBlockSize. The rented array may
        // be larger, which is why each write slices it to the remaining length.
        var chunkSize = (int)Math.Min(Math.Max(bytesToWrite, 0), WriteBlockSize);
        var buffer = ArrayPool<byte>.Shared.Rent(chunkSize);
        try
        {
            if (bytesToWrite <= 0)
            {
                // A zero or negative length writes empty contents at the position.
                _fileContentsProvider.WriteFileContents(node.NodeId, Memory<byte>.Empty, position);
            }
            else
            {
                for (long offset = 0; offset < bytesToWrite;)
                {
                    var remaining = (int)Math.Min(chunkSize, bytesToWrite - offset);
                    Marshal.Copy((IntPtr)(bufferPointer + offset), buffer, 0, remaining);
                    _fileContentsProvider.WriteFileContents(node.NodeId, buffer.AsMemory(0, remaining), position + offset);
                    // For example, a 40 MiB write runs as 16, 16 and 8 MiB.
                    offset += chunkSize;
                }
            }
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }

        // The full request is reported as written, or 0 for a negative length.
        bytesWritten = Math.Max(bytesToWrite, 0);
        _nodes[path] = node with { DriveTimestamp = _timeProvider.GetUtcNow().Ticks, NodeStatus = NodeStatus.PendingModification, DriveId = _userConfigService.UserConfig.DriveId };
        return FileSystemResult.Success;
    }

    /// <summary>
    /// Drops conflict locks, buffered deletes and every node, re-seeds the root, and only then asks
    /// the synchronizer for a full sync.
    /// </summary>
    public async Task SyncAllNodesAsync(CancellationToken cancellationToken = default)
    {
        _conflictLocks.Clear();
        _deleteBuffer?.Clear();
        _nodes.RemoveAll();
        _nodes.TryAdd(RootName, new Node(RootName, NodeType.Folder));

        await _nodeSynchronizer.SyncAllNodesAsync(cancellationToken);
    }

    public async Task SyncDeltaNodesAsync(CancellationToken cancellationToken = default)
    {
        await _nodeSynchronizer.SyncUpdatedFolderAsync(cancellationToken);
    }

    /// <summary>
    /// Reports what stands in the way of a resync. An upload in progress takes precedence over a
    /// running sync. It also lists up to 10 paths of dirty, non-temporary nodes and up to 10
    /// distinct paths held open, sorted case-insensitively.
    /// </summary>
    public ResyncReadiness CheckResyncReadiness()
    {
        var blocker = _nodeSynchronizer.UpstreamRequests.Count > 0
            ? ResyncBlocker.Uploading
            : _nodeSynchronizer.IsDownstreamRunning.Value || _nodeSynchronizer.IsSyncAllNodesRunning.Value
                ? ResyncBlocker.Syncing
                : ResyncBlocker.None;

        var unsent = _nodes
            .ToSnapshot()
            .Select(x => x.Value)
            .Where(x => x.NodeType != NodeType.Base && x.IsTemporaryFile is false && HasUnsyncedLocalChanges(x))
            .Select(x => x.FullPath)
            .Order(StringComparer.OrdinalIgnoreCase)
            .Take(10)
            .ToArray();

        var openFiles = _fileOpenProcesses
            .ToSnapshot()
            .Where(x =>
            {
                if (x.ProcessName is DllHostFileName or ExplorerFileName)
                {
                    return false;
                }
                // Handles from explorer.exe and dllhost.exe are ignored, as are folders. Paths no
                // longer in _nodes still count.
                return !_nodes.TryGetValue(x.Path, out var node) || node.NodeType == NodeType.File;
            })
            .Select(x => x.Path)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Order(StringComparer.OrdinalIgnoreCase)
            .Take(10)
            .ToArray();

        return new ResyncReadiness(blocker, unsent, openFiles);
    }

    /// <summary>
    /// Manual protection of a path that must exist in _nodes. Success and AlreadyProtected both
    /// merge the server record, but only Success reports ProtectSucceeded. Any other status
    /// publishes nothing.
    /// </summary>
    public async Task ProtectNodeAsync(string path)
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":ProtectNodeAsync");
        var node = _nodes[path];
        var response = await _nodeSynchronizer.ProtectNodeAsync(node with { DriveId = _userConfigService.UserConfig.DriveId });
        switch (response.Status)
        {
            case ProtectStatus.Success:
                ApplyServerProtection(path, response.TargetNode!.ToNode(), logContext);
                _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.ProtectSucceeded, [node.FullPath]));
                break;
            case ProtectStatus.AlreadyProtected:
                ApplyServerProtection(path, response.TargetNode!.ToNode(), logContext);
                _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.ProtectFailed, [node.FullPath]));
                break;
            case ProtectStatus.Failed:
                _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.ProtectFailed, [node.FullPath]));
                break;
        }
    }

    /// <summary>
    /// The unprotect counterpart, with the same mapping of statuses to events.
    /// </summary>
    public async Task UnprotectNodeAsync(string path)
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":UnprotectNodeAsync");
        var node = _nodes[path];
        var response = await _nodeSynchronizer.UnprotectNodeAsync(node with { DriveId = _userConfigService.UserConfig.DriveId });
        switch (response.Status)
        {
            case ProtectStatus.Success:
                ApplyServerProtection(path, response.TargetNode!.ToNode(), logContext);
                _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.UnprotectSucceeded, [node.FullPath]));
                break;
            case ProtectStatus.AlreadyProtected:
                ApplyServerProtection(path, response.TargetNode!.ToNode(), logContext);
                _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.UnprotectFailed, [node.FullPath]));
                break;
            case ProtectStatus.Failed:
                _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.UnprotectFailed, [node.FullPath]));
                break;
        }
    }

    /// <summary>
    /// Both return copies, so callers can enumerate while the tables change.
    /// </summary>
    public FileOpenProcess[] GetFileProcesses() => _fileOpenProcesses.ToSnapshot();

    public Node[] GetNodes() => _nodes.Select(x => x.Value).ToArray();

    /// <summary>
    /// True only for a strict descendant. For example, with folder "\a": "\a\b" gives true; "\a",
    /// "\ab" and "\a\" give false.
    /// </summary>
    public static bool IsUnderFolder(string path, string folder)
    {
        return path.Length > folder.Length + 1 && path[folder.Length] == '\\' && path.StartsWith(folder, StringComparison.Ordinal);
    }

    /// <summary>
    /// The IsEmpty test avoids scanning keys in the common case with no rejections.
    /// </summary>
    private bool IsUnderRejectedFolder(string path)
    {
        return !_rejectedFolders.IsEmpty && _rejectedFolders.Keys.Any(folder => IsUnderFolder(path, folder));
    }

    /// <summary>
    /// The claim prevents two rollbacks of one folder from running together. On an exception, the
    /// claim is released and the exception rethrown, so the timer logs it and tries again next
    /// tick.
    /// </summary>
    private void TryRollbackRejectedFolder(string folderPath)
    {
        if (!_rejectedFolders.TryGetValue(folderPath, out var rejected) || !rejected.TryClaim())
        {
            return;
        }
        try
        {
            RollbackRejectedFolder(folderPath, rejected);
        }
        catch
        {
            rejected.ReleaseClaim();
            throw;
        }
    }

    /// <summary>
    /// Removes a rejected, never-uploaded folder and its descendants. Local-only files are first
    /// saved to a stash folder. If the path now holds a different NodeId, the record is simply
    /// dropped. While a file beneath the folder is open, the rollback waits, up to
    /// RejectedFolderRollbackTimeout after the rejection.
    /// </summary>
    private void RollbackRejectedFolder(string folderPath, RejectedFolder rejected)
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":RejectedFolder");
        if (_nodes.TryGetValue(folderPath, out var current) && current.NodeId != rejected.NodeId)
        {
            logContext.Builder.LogMessage($"Folder already replaced. Skip rollback: {folderPath}"); // ex: Folder already replaced. Skip rollback: \隔離V1
            _rejectedFolders.TryRemove(folderPath, out _);
            _nodeSynchronizer.ForgetRejectedFolder(folderPath);
            return;
        }
        // Only open handles on files count, from any process.
        if (_fileOpenProcesses.ToSnapshot().Any(x => IsUnderFolder(x.Path, folderPath) && _nodes.TryGetValue(x.Path, out var node) && node.NodeType == NodeType.File)
            && rejected.RejectedAt + RejectedFolderRollbackTimeout > _timeProvider.GetUtcNow())
        {
            // 配下のファイルが開かれている間はタイムアウトまでロールバックを待つ
            rejected.ReleaseClaim();
            return;
        }
        // 子孫ノード（自身を除く）
        var allChildren = _nodes.ToSnapshot().Where(x => IsUnderFolder(x.Key, folderPath)).ToArray();
        // サーバ上にないファイルだけ退避する
        var rejectedFiles = allChildren.Where(x => x.Value is { NodeType: NodeType.File, ServerTimestamp: null, IsTemporaryFile: false }).ToArray();
        if (rejectedFiles.Length > 0)
        {
            // The stash folder is named after the rejected folder's last segment.
            var stashFolder = _fileContentsProvider.CreateStashFolder(GetVirtualName(folderPath));
            foreach (var (childPath, childNode) in rejectedFiles)
            {
                try
                {
                    // The relative path is kept; for example, "\a\sub\x.txt" under "\a" is stashed
                    // as "sub\x.txt". If stashing fails, the cached contents are not deleted and
                    // the next file is tried.
                    _fileContentsProvider.StashConflictFile(childNode.NodeId, stashFolder, childPath[(folderPath.Length + 1)..]);
                    _fileContentsProvider.DeleteFileContents(childNode.NodeId);
                }
                catch (Exception exception)
                {
                    // ex: Failed to stash \foo\a.txt(123e4567-e89b-12d3-a456-426614174000)
                    logContext.Builder.LogError($"Failed to stash {childPath}({childNode.NodeId})");
                    logContext.Builder.LogException(exception);
                }
            }
        }
        foreach (var (childPath, _) in allChildren)
        {
            _nodes.Remove(childPath);
        }
        // The folder itself is removed after its descendants.
        _nodes.Remove(folderPath);

        _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(folderPath, NotifyUpdateMessageType.Delete));
        _rejectedFolders.TryRemove(folderPath, out _);
        // The synchronizer is told the rejected folder has been rolled back.
        _nodeSynchronizer.ReleaseRejectedFolder(folderPath);
    }

    /// <summary>
    /// Re-sends nodes stuck in Synchronizing that the synchronizer neither holds in a queued
    /// request nor has a response for. Candidates are ordered by depth, then by DriveTimestamp, so
    /// parents go before children and older edits first. A node is sent again only if its parent is
    /// visible. Only creates, modifies and moves of never-uploaded nodes qualify. Returns how many
    /// were sent.
    /// </summary>
    public int RecoverUnsentNodes()
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":RecoverUnsentNodes");
        var respondedNodeIds = _nodeSynchronizer.NodeUpdateResponses.ToSnapshot()
            .Select(x => x.TargetNode?.NodeId)
            .ToHashSet();
        // Both the source and new node ids of each queued request count as queued.
        var queuedNodeIds = _nodeSynchronizer.UpstreamRequests.ToSnapshot()
            .SelectMany((UpstreamRequest x) => new[] { x.SourceNode.NodeId, x.NewNode?.NodeId ?? x.SourceNode.NodeId })
            .ToHashSet();

        var localOnlyNodes = _nodes.ToSnapshot()
            .Select(x => x.Value)
            .Where(x => x is not null
                && x.NodeSyncStatus == NodeSyncStatus.Synchronizing
                && x.IsTemporaryFile == false
                && x.Hidden == false
                && x.NodeType != NodeType.Base
                && x.Attributes.HasFlag(FileAttributes.System) == false
                && !queuedNodeIds.Contains(x.NodeId)
                && !respondedNodeIds.Contains(x.NodeId))
            .OrderBy(x => x.Depth)
            .ThenBy(x => x.DriveTimestamp)
            .ToArray();

        var recoveredCount = 0;
        foreach (var node in localOnlyNodes)
        {
            // 親フォルダが見えない場合は送り直さない
            if (!_nodes.TryGetValue(node.ParentDirectory ?? string.Empty, out var parent) || !parent.NodeStatus.IsVisible())
            {
                logContext.Builder.LogError($"Parent not found: {node.FullPath}({node.NodeId})"); // ex: Parent not found: \隔離V1\sub\a.txt(123e4567-e89b-12d3-a456-426614174000)
                continue;
            }
            // 作成・更新と、サーバ未作成ノードの移動だけを送り直す
            if (node is not ({ NodeStatus: NodeStatus.Created or NodeStatus.Modified } or { NodeStatus: NodeStatus.Moved, ServerTimestamp: null }))
            {
                logContext.Builder.LogError($"Not recoverable: {node.NodeStatus} {node.FullPath}({node.NodeId})"); // ex: Not recoverable: Normal \foo\a(123e4567-e89b-12d3-a456-426614174000)
                continue;
            }
            _nodeSynchronizer.Modify(node, RequestSource.RecoverUnsent);
            recoveredCount++;
        }
        if (recoveredCount > 0)
        {
            logContext.Builder.LogError($"Recovered {recoveredCount} unsent nodes."); // ex: Recovered 3 unsent nodes.
        }
        return recoveredCount;
    }

    /// <summary>
    /// Returns a visible node, or any node when allowInvisible is set, as a copy with ReadOnly
    /// added in three cases. These are: protection by another user, view-only permission, or a live
    /// conflict lock. The stored record is never changed. The conflict-lock check may remove a
    /// stale lock as a side effect.
    /// </summary>
    public bool TryGetNode(string path, [NotNullWhen(true)] out Node? node, bool allowInvisible = false)
    {
        if (!_nodes.TryGetValue(path, out var value) || !allowInvisible && !value.NodeStatus.IsVisible())
        {
            node = null;
            return false;
        }

        // 他ユーザが保護中、閲覧権限のみ、または競合ロック中のファイルは読み取り専用として見せる
        if (value.FileProtected is not null && value.FileProtected.UserId != _tokenService.Token!.UserId && !value.Attributes.HasFlag(FileAttributes.ReadOnly))
        {
            node = value with { Attributes = value.Attributes | FileAttributes.ReadOnly };
        }
        else if (value is { AdminPermission: false, EditPermission: false, ViewPermission: true })
        {
            node = value with { Attributes = value.Attributes | FileAttributes.ReadOnly };
        }
        else if (!value.Attributes.HasFlag(FileAttributes.ReadOnly) && IsConflictLocked(path))
        {
            node = value with { Attributes = value.Attributes | FileAttributes.ReadOnly };
        }
        else
        {
            node = value;
        }
        return true;
    }

    /// <summary>
    /// Replaces any lock at the path with one bound to this NodeId. If no handle is open,
    /// HandlesCleared starts true, so the next qualifying read lifts the lock.
    /// </summary>
    private void RegisterConflictLock(Node node, LogContext? logContext = null)
    {
        var hasOpenHandles = _fileOpenProcesses.Any(x => x.Path == node.FullPath);
        var reregistered = _conflictLocks.ContainsKey(node.FullPath);
        _conflictLocks[node.FullPath] = new ConflictLock(node.NodeId) { HandlesCleared = !hasOpenHandles };
        logContext?.Builder.LogMessage($"ConflictLock registered: {node.FullPath} (hasOpenHandles={hasOpenHandles}, reregistered={reregistered})"); // ex: ConflictLock registered: \共有フォルダ\記事.docx (hasOpenHandles=False, reregistered=False)
    }

    /// <summary>
    /// A lock counts only while the path holds the same NodeId. A stale lock is removed, only if it
    /// is still the same instance, and reported as absent.
    /// </summary>
    private bool IsConflictLocked(string path)
    {
        if (!_conflictLocks.TryGetValue(path, out var cl))
        {
            return false;
        }
        if (!_nodes.TryGetValue(path, out var node) || node.NodeId != cl.NodeId)
        {
            _conflictLocks.TryRemove(new KeyValuePair<string, ConflictLock>(path, cl));
            return false;
        }
        return true;
    }

    /// <summary>
    /// Rebuilds the tree from the saved snapshot. Open handles, buffered deletes and all nodes are
    /// cleared first. With no data file path configured, it returns at that point with the table
    /// empty. A load that fails for any reason, including duplicate paths, deletes the file and
    /// falls back to a full sync.
    /// </summary>
    private async Task LoadAsync()
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + "." + nameof(LoadAsync));
        _fileOpenProcesses.Clear();
        _deleteBuffer?.Clear();
        _nodes.RemoveAll();
        if (string.IsNullOrEmpty(_driveEnvironments.FileSystemDataFile))
        {
            return;
        }

        if (File.Exists(_driveEnvironments.FileSystemDataFile))
        {
            try
            {
                var bytes = await File.ReadAllBytesAsync(_driveEnvironments.FileSystemDataFile);
                var data = MemoryPackSerializer.Deserialize<FileSystemData>(bytes);
                if (data is null)
                {
                    throw new InvalidOperationException("Failed to load nodes.");
                }
                // ToDictionary throws on duplicate FullPath values, which sends the load to the
                // catch block.
                var nodes = data.Nodes.ToDictionary(x => x.FullPath, x => x);
                logContext.Builder.LogMessage($"{nodes.Count}"); // ex: 42
                foreach (var node in nodes)
                {
                    _nodes.Add(node);
                }
                // Nodes saved as PendingDeletion are buffered again, so their deletions resume
                // after restart.
                foreach (var node in data.Nodes.Where(x => x.NodeStatus == NodeStatus.PendingDeletion))
                {
                    _deleteBuffer?.Add(node.FullPath, node);
                }
            }
            catch (Exception e)
            {
                logContext.Builder.LogError(e.Message);
                logContext.Builder.LogException(e);
                File.Delete(_driveEnvironments.FileSystemDataFile);
                await _nodeSynchronizer.SyncAllNodesAsync();
            }
            finally
            {
                // ルートノードが無い場合は作成する
                if (!_nodes.TryGetValue(RootName, out _))
                {
                    // The root is guaranteed whether the load succeeded or not.
                    _nodes.TryAdd(RootName, new Node(RootName, NodeType.Folder));
                }
            }
        }
        else
        {
            _nodes.TryAdd(RootName, new Node(RootName, NodeType.Folder));
            // Without a saved file, the tree starts with just the root and is filled by a full
            // sync.
            await _nodeSynchronizer.SyncAllNodesAsync();
        }
    }

    /// <summary>
    /// The checks run in order. An empty process name gives false, even for a Temporary attribute.
    /// The Temporary or Hidden attribute gives true, and Directory gives false. Then come the
    /// "Unknown" process hex pattern, the extension table and the regex table, each keyed by
    /// lowercase process name. For example, for explorer.exe, "\a\b.tmp" and "\a\b" (empty
    /// extension) both return true, and "\a\~x1.zip" matches its regex.
    /// </summary>
    private bool IsTemporaryFile(string processName, string fileName, FileAttributes attributes = FileAttributes.None)
    {
        if (string.IsNullOrEmpty(processName))
        {
            return false;
        }

        // Temporary・Hidden属性を持つファイルはプロセスに関わらず一時ファイルとして扱う
        if (attributes.HasFlag(FileAttributes.Temporary) || attributes.HasFlag(FileAttributes.Hidden))
        {
            return true;
        }

        if (attributes.HasFlag(FileAttributes.Directory))
        {
            return false;
        }

        if (processName == "Unknown" && UnknownProcessTemporaryNamePattern.IsMatch(GetVirtualName(fileName)))
        {
            return true;
        }

        if (TemporaryFileExtensions.TryGetValue(processName.ToLower(), out var temporaryFileExtensions) && temporaryFileExtensions.Contains(Path.GetExtension(fileName).ToLower()))
        {
            return true;
        }

        if (TemporaryFilePatterns.TryGetValue(processName.ToLower(), out var patterns) && Regex.IsMatch(fileName.ToLower(), patterns))
        {
            return true;
        }

        return false;
    }

    private bool IsSaveProcessFile(string processName)
    {
        // 保存時に空ファイルを作成してから書き込むプロセスか
        if (TemporaryFileOnEmptyFile.TryGetValue(processName.ToLower(), out _))
        {
            return true;
        }

        return false;
    }

    private static bool IsOfficeProcess(string processName)
    {
        return OfficeProcesses.Contains(processName.ToLower());
    }

    private bool IsNewFolder(string name)
    {
        // This is a plain StartsWith over each entry, so a name such as "New folder (2)" also
        // matches.
        return NewFolderName.Any(name.StartsWith);
    }

    /// <summary>
    /// Confirms an upload. The server record is adopted only if the server timestamp moved and the
    /// local DriveTimestamp still equals the uploaded one; local file times are kept. For example,
    /// if content was sent at DriveTimestamp 500 and written again at 600, the timestamps differ
    /// and the local node keeps its pending state.
    /// </summary>
    private void OnModifiedCallback(Node targetNode)
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":Incoming:ModifiedCallback");
        logContext.Builder.LogMessage($"{targetNode.FullPath}({targetNode.NodeId})");
        logContext.Builder.LogJson(targetNode, "TargetNode");
        if (!_nodes.TryGetValue(targetNode.FullPath, out var localNode))
        {
            logContext.Builder.LogMessage("Not found");
            return;
        }
        if (localNode.ServerTimestamp == targetNode.ServerTimestamp)
        {
            logContext.Builder.LogMessage("Not updated");
            return;
        }
        logContext.Builder.LogJson(localNode, "LocalNode");
        if (targetNode.DriveTimestamp == localNode.DriveTimestamp)
        {
            logContext.Builder.LogMessage("Update");
            _nodes[targetNode.FullPath] = targetNode with
            {
                NodeStatus = NodeStatus.Normal,
                NodeSyncStatus = NodeSyncStatus.Normal,
                CreationTime = localNode.CreationTime,
                LastAccessTime = localNode.LastAccessTime,
                LastWriteTime = localNode.LastWriteTime,
                ChangeTime = localNode.ChangeTime,
            };
            _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(targetNode.FullPath, NotifyUpdateMessageType.ModifiedNotInvalidate));
            return;
        }
        logContext.Builder.LogMessage("Drive timestamp mismatch");
    }

    /// <summary>
    /// The server rejected a modify because it holds another version. Without a conflict node under
    /// a rejected folder, nothing happens, since the rollback deals with it. With one, the cached
    /// contents are deleted and the server version is stored as Normal. A file version also gets a
    /// conflict lock, so an open file shows read-only until its handles close. A conflict event is
    /// always raised.
    /// </summary>
    private void OnModifiedConflict(Node targetNode, Node? conflictNode)
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":Incoming:ModifiedConflict");
        logContext.Builder.LogMessage($"{targetNode.FullPath}({targetNode.NodeId})");
        logContext.Builder.LogJson(targetNode, "TargetNode");
        logContext.Builder.LogJson(conflictNode, "ConflictNode");
        if (conflictNode is null && IsUnderRejectedFolder(targetNode.FullPath))
        {
            return;
        }
        if (conflictNode is not null)
        {
            _fileContentsProvider.DeleteFileContents(conflictNode.NodeId);
            _nodes[conflictNode.FullPath] = conflictNode with { NodeStatus = NodeStatus.Normal, NodeSyncStatus = NodeSyncStatus.Normal };
            if (conflictNode.NodeType == NodeType.File)
            {
                RegisterConflictLock(_nodes[conflictNode.FullPath], logContext);
            }
            _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(conflictNode.FullPath, conflictNode.NodeType == NodeType.File ? NotifyUpdateMessageType.Modify : NotifyUpdateMessageType.MetadataModify));
        }
        _fileSystemEventPublisher.Publish(new FileSystemEvent(targetNode.NodeType == NodeType.File ? FileSystemEventType.ModifyFileConflicted : FileSystemEventType.ModifyDirectoryConflicted, [targetNode.Name ?? string.Empty]));
    }

    /// <summary>
    /// Only logged; the node was already removed when the delete was buffered and flushed.
    /// </summary>
    private void OnDeletedCallback(Node targetNode)
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":Incoming:DeletedCallback");
        logContext.Builder.LogMessage($"{targetNode.FullPath}({targetNode.NodeId})");
    }

    /// <summary>
    /// The server refused a delete. The conflict node it returned is restored as Normal and
    /// reappears via Create.
    /// </summary>
    private void OnDeletedConflict(Node targetNode, Node? conflictNode)
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":Incoming:DeletedConflict");
        logContext.Builder.LogMessage($"{targetNode.FullPath}({targetNode.NodeId})");
        logContext.Builder.LogJson(targetNode, "TargetNode");
        logContext.Builder.LogJson(conflictNode, "ConflictNode");
        if (conflictNode is not null)
        {
            _nodes[conflictNode.FullPath] = conflictNode with { NodeStatus = NodeStatus.Normal, NodeSyncStatus = NodeSyncStatus.Normal };
            _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(conflictNode.FullPath, NotifyUpdateMessageType.Create));
        }
        _fileSystemEventPublisher.Publish(new FileSystemEvent(targetNode.NodeType == NodeType.Folder ? FileSystemEventType.DeleteDirectoryConflicted : FileSystemEventType.DeleteFileConflicted, [targetNode.Name ?? string.Empty]));
    }

    /// <summary>
    /// Confirms a move. The guard on an unchanged ServerTimestamp skips repeats, and the server
    /// record is stored at its new path as Normal.
    /// </summary>
    private void OnMovedCallback(Node targetNode)
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":Incoming:MovedCallback");
        logContext.Builder.LogMessage($"{targetNode.FullPath}({targetNode.NodeId})");
        logContext.Builder.LogJson(targetNode, "TargetNode");
        if (!_nodes.TryGetValue(targetNode.FullPath, out var localNode))
        {
            logContext.Builder.LogMessage("TargetNode not found");
            return;
        }
        if (localNode.ServerTimestamp == targetNode.ServerTimestamp)
        {
            logContext.Builder.LogMessage("TargetNode not updated");
            return;
        }
        _nodes[targetNode.FullPath] = targetNode with { NodeStatus = NodeStatus.Normal, NodeSyncStatus = NodeSyncStatus.Normal };
        // MoveFolder marked the folder's descendants Moved with it; they settle with it.
        foreach (var child in GetAllChildren(targetNode.FullPath).Where(x => x.NodeStatus == NodeStatus.Moved))
        {
            _nodes[child.FullPath] = child with { NodeStatus = NodeStatus.Normal };
        }
    }

    /// <summary>
    /// The moved node is removed at its new path. A conflict node from the server is restored and
    /// the conflict named. Without one, an event asks for a refresh, with separate types for
    /// folders and files.
    /// </summary>
    private void OnMovedConflict(Node targetNode, Node? conflictNode)
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":Incoming:MovedConflict");
        logContext.Builder.LogMessage($"{targetNode.FullPath}({targetNode.NodeId})");
        logContext.Builder.LogJson(targetNode, "TargetNode");
        logContext.Builder.LogJson(conflictNode, "ConflictNode");
        _nodes.Remove(targetNode.FullPath);
        if (conflictNode is not null)
        {
            _fileSystemEventPublisher.Publish(new FileSystemEvent(conflictNode.NodeType == NodeType.Folder ? FileSystemEventType.MoveDirectoryConflicted : FileSystemEventType.MoveFileConflicted, [targetNode.Name ?? string.Empty]));
            _nodes[conflictNode.FullPath] = conflictNode with { NodeStatus = NodeStatus.Normal, NodeSyncStatus = NodeSyncStatus.Normal };
            _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(conflictNode.FullPath, NotifyUpdateMessageType.MetadataModify));
            return;
        }
        if (targetNode.NodeType == NodeType.Folder)
        {
            _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.MoveConflictedWithRefresh, [targetNode.Name ?? string.Empty]));
            return;
        }
        _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.MoveFileConflictedWithRefresh, [targetNode.Name ?? string.Empty]));
    }

    /// <summary>
    /// For example, Normal with Synchronizing counts as dirty, Modified with Normal counts as
    /// dirty, and only Normal with Normal counts as clean.
    /// </summary>
    internal static bool HasUnsyncedLocalChanges(Node node)
    {
        return node.NodeStatus != NodeStatus.Normal || node.NodeSyncStatus == NodeSyncStatus.Synchronizing;
    }

    /// <summary>
    /// Used after a server overwrite. Only files held open by a process other than dllhost.exe or
    /// explorer.exe get a conflict lock and a ServerUpdatedWhileOpen notice.
    /// </summary>
    private void RegisterConflictLockIfOpenedByUser(Node node, LogContext? logContext)
    {
        if (node.NodeType != NodeType.File || !IsOpenedByUserProcess(node.FullPath))
        {
            return;
        }
        RegisterConflictLock(node, logContext);
        _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.ServerUpdatedWhileOpen, [node.Name]));
    }

    private void NotifyIfDeletedWhileOpenedByUser(Node node)
    {
        if (node.NodeType != NodeType.File || !IsOpenedByUserProcess(node.FullPath))
        {
            return;
        }
        _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.ServerDeletedWhileOpen, [node.Name]));
    }

    private bool IsOpenedByUserProcess(string path)
    {
        // Handles from dllhost.exe and explorer.exe are not counted as user opens.
        return _fileOpenProcesses.Any(x => x.Path == path && x.ProcessName is not (DllHostFileName or ExplorerFileName));
    }

    /// <summary>
    /// Applies a full server listing node by node. Locally dirty nodes are kept as they are. An
    /// own-protection-only change merges just protection and ServerTimestamp. Any other existing
    /// node is overwritten and announced with Modify, even when its timestamp did not change. Nodes
    /// missing locally are created. Local nodes absent from the listing are not removed here.
    /// </summary>
    private void OnSyncAllNodes(Node[] targetNodes)
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":Incoming:SyncAllNodes");
        foreach (var targetNode in targetNodes)
        {
            logContext.Builder.LogMessage(targetNode.FullPath ?? string.Empty);
            if (_nodes.TryGetValue(targetNode.FullPath, out var localNode))
            {
                if (HasUnsyncedLocalChanges(localNode))
                {
                    logContext.Builder.LogMessage($"Skip apply (locally dirty): {targetNode.NodeId}({localNode.NodeStatus},{localNode.NodeSyncStatus})");
                }
                else if (IsOwnProtectionOnlyChange(localNode, targetNode))
                {
                    logContext.Builder.LogMessage($"Apply own protection only: {targetNode.NodeId}");
                    _nodes[targetNode.FullPath] = localNode with { FileProtected = targetNode.FileProtected, ServerTimestamp = targetNode.ServerTimestamp };
                }
                else
                {
                    logContext.Builder.LogMessage("Overwrite");
                    logContext.Builder.LogJson(targetNode, "TargetNode");
                    // If the server timestamp moved, the server's file times are taken too.
                    // Otherwise the local times are kept.
                    _nodes[targetNode.FullPath] = localNode.ServerTimestamp != targetNode.ServerTimestamp
                        ? targetNode with { NodeStatus = NodeStatus.Normal, NodeSyncStatus = NodeSyncStatus.Normal }
                        : targetNode with
                        {
                            NodeStatus = NodeStatus.Normal,
                            NodeSyncStatus = NodeSyncStatus.Normal,
                            CreationTime = localNode.CreationTime,
                            LastAccessTime = localNode.LastAccessTime,
                            LastWriteTime = localNode.LastWriteTime,
                            ChangeTime = localNode.ChangeTime,
                        };
                    // A cached file whose hash differs from the server's has its contents deleted,
                    // so the next open fetches the new version. With no cached hash, nothing is
                    // deleted.
                    if (targetNode.NodeType == NodeType.File && _fileContentsProvider.TryGetFileHash(targetNode.NodeId, out var hash) && targetNode.FileHash != hash)
                    {
                        logContext.Builder.LogMessage("File hash mismatch:" + hash);
                        _fileContentsProvider.DeleteFileContents(targetNode.NodeId);
                    }
                    // Only a real server change can lock a file that a user process has open.
                    if (localNode.ServerTimestamp != targetNode.ServerTimestamp)
                    {
                        RegisterConflictLockIfOpenedByUser(_nodes[targetNode.FullPath], logContext);
                    }
                    _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(targetNode.FullPath, NotifyUpdateMessageType.Modify));
                }
            }
            else
            {
                logContext.Builder.LogMessage("Create");
                logContext.Builder.LogJson(targetNode, "TargetNode");
                _nodes[targetNode.FullPath] = targetNode with { NodeStatus = NodeStatus.Normal, NodeSyncStatus = NodeSyncStatus.Normal };
                if (targetNode.NodeType == NodeType.File && _fileContentsProvider.TryGetFileHash(targetNode.NodeId, out var hash) && targetNode.FileHash != hash)
                {
                    logContext.Builder.LogMessage("File hash mismatch:" + hash);
                    _fileContentsProvider.DeleteFileContents(targetNode.NodeId);
                }
                _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(targetNode.FullPath, NotifyUpdateMessageType.Create));
            }
        }
    }

    /// <summary>
    /// Reconciles one folder's direct children with the server's list. The folder is found by
    /// NodeId, scanning every entry, and its current path is used. Timestamps are compared before
    /// dirtiness, unlike OnSyncAllNodes, and an overwrite takes the server's times. Local children
    /// the list did not mention are removed if they were uploaded before and are not temporary;
    /// local-only ones stay.
    /// </summary>
    private void OnServerFolderUpdated(Guid updatedFolderNodeId, Node[] targetNodes)
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":Incoming:ServerFolderUpdated");
        logContext.Builder.LogMessage($"{updatedFolderNodeId}({targetNodes.Length})");
        logContext.Builder.LogJson(targetNodes, "Children");
        var folder = _nodes.FirstOrDefault(n => n.Value.NodeId == updatedFolderNodeId);
        if (folder.Value is null)
        {
            logContext.Builder.LogMessage("Unavailable folder");
            return;
        }
        logContext.Builder.LogMessage(folder.Key ?? string.Empty);
        // Invisible children are included, so pending deletions and moves also count as present
        // locally.
        var localChildren = GetChildren(folder.Key, false, null, true, logContext).ToList();
        foreach (var remoteNode in targetNodes)
        {
            var subLog = logContext.CreateSubContext(remoteNode.FullPath);
            if (_nodes.TryGetValue(remoteNode.FullPath, out var localNode))
            {
                // Every child the server reports is taken off the leftover list, whatever happens
                // to it next.
                localChildren.RemoveAll(n => n.FullPath == remoteNode.FullPath);
                if (localNode.ServerTimestamp == remoteNode.ServerTimestamp)
                {
                    subLog.LogMessage($"Not updated: {remoteNode.NodeId}");
                }
                else if (HasUnsyncedLocalChanges(localNode))
                {
                    subLog.LogMessage($"Skip apply (locally dirty): {remoteNode.NodeId}({localNode.NodeStatus},{localNode.NodeSyncStatus})");
                }
                else if (IsOwnProtectionOnlyChange(localNode, remoteNode))
                {
                    subLog.LogMessage($"Apply own protection only: {remoteNode.NodeId}");
                    _nodes[remoteNode.FullPath] = localNode with { FileProtected = remoteNode.FileProtected, ServerTimestamp = remoteNode.ServerTimestamp };
                }
                else
                {
                    subLog.LogMessage($"Overwrite: {remoteNode.NodeId}");
                    _nodes[remoteNode.FullPath] = remoteNode with { NodeStatus = NodeStatus.Normal, NodeSyncStatus = NodeSyncStatus.Normal };
                    if (remoteNode.NodeType == NodeType.File && _fileContentsProvider.TryGetFileHash(remoteNode.NodeId, out var hash) && remoteNode.FileHash != hash)
                    {
                        subLog.LogMessage("File hash mismatch:" + hash);
                        _fileContentsProvider.DeleteFileContents(remoteNode.NodeId);
                    }
                    RegisterConflictLockIfOpenedByUser(_nodes[remoteNode.FullPath], logContext);
                    _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(remoteNode.FullPath, NotifyUpdateMessageType.Modify));
                }
            }
            else
            {
                subLog.LogMessage($"Create: {remoteNode.NodeId}");
                _nodes[remoteNode.FullPath] = remoteNode with { NodeStatus = NodeStatus.Normal, NodeSyncStatus = NodeSyncStatus.Normal };
                if (remoteNode.NodeType == NodeType.File && _fileContentsProvider.TryGetFileHash(remoteNode.NodeId, out var hash) && remoteNode.FileHash != hash)
                {
                    subLog.LogMessage("File hash mismatch:" + hash);
                    _fileContentsProvider.DeleteFileContents(remoteNode.NodeId);
                }
                _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(remoteNode.FullPath, NotifyUpdateMessageType.Create));
            }
        }

        // サーバから消えたノードを削除する
        foreach (var removedNode in localChildren.Where(y => y is not null && !y.IsTemporaryFile && y.ServerTimestamp.HasValue))
        {
            _nodes.Remove(removedNode.FullPath, out _);
            NotifyIfDeletedWhileOpenedByUser(removedNode);
            _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(removedNode.FullPath, NotifyUpdateMessageType.Delete));
        }
    }

    /// <summary>
    /// The server has no contents for this node. The local node is dropped only if the path still
    /// holds the same NodeId; then a Delete notice and an UnexpectedCacheDeleted event follow.
    /// </summary>
    private void OnFileContentsNotFound(Node targetNode)
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":Incoming:FileContentsNotFound");
        logContext.Builder.LogMessage($"{targetNode.FullPath}({targetNode.NodeId})");
        logContext.Builder.LogJson(targetNode, "TargetNode");
        if (!_nodes.TryGetValue(targetNode.FullPath, out var localNode) || localNode.NodeId != targetNode.NodeId)
        {
            logContext.Builder.LogMessage("Node already removed or replaced. Skip notification.");
            return;
        }
        _nodes.Remove(targetNode.FullPath);
        _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(targetNode.FullPath, NotifyUpdateMessageType.Delete));
        _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.UnexpectedCacheDeleted, [targetNode.FullPath]));
    }

    /// <summary>
    /// The server refused a change for lack of permission. If the path now holds another NodeId,
    /// nothing happens. A node the server never had is removed along with its cached contents; a
    /// server-backed node is left as is. When the path is absent, only the event is raised.
    /// </summary>
    private void OnPermissionDenied(Node targetNode)
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":Incoming:PermissionDenied");
        logContext.Builder.LogMessage($"{targetNode.FullPath}({targetNode.NodeId})");
        logContext.Builder.LogJson(targetNode, "TargetNode");
        if (_nodes.TryGetValue(targetNode.FullPath, out var localNode) && localNode.NodeId != targetNode.NodeId)
        {
            logContext.Builder.LogMessage("Node already replaced. Skip rollback and notification.");
            return;
        }
        // サーバにまだないノードはローカルからも取り除く
        if (localNode is not null && localNode.ServerTimestamp is null)
        {
            _fileContentsProvider.DeleteFileContents(localNode.NodeId);
            _nodes.Remove(targetNode.FullPath);
            _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(targetNode.FullPath, NotifyUpdateMessageType.Delete));
        }
        _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.PermissionDenied, [targetNode.Name ?? string.Empty]));
    }

    /// <summary>
    /// The server refused a node for a count or depth limit. A never-uploaded folder with no
    /// conflict node is registered as rejected, raising the event once per NodeId, and a rollback
    /// is tried at once; it may wait for open files. In all other cases the node is removed and the
    /// rejection released. Any conflict node is stored exactly as received.
    /// </summary>
    private void OnLimitOver(Node targetNode, Node? conflictNode, FileSystemEventType eventType)
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":Incoming:LimitOver");
        logContext.Builder.LogMessage($"{targetNode.FullPath}({targetNode.NodeId})");
        logContext.Builder.LogJson(targetNode, "TargetNode");
        if (targetNode.NodeType == NodeType.Folder && conflictNode is null && _nodes.TryGetValue(targetNode.FullPath, out var localNode))
        {
            if (localNode.NodeId != targetNode.NodeId)
            {
                logContext.Builder.LogMessage("Folder already replaced. Skip rollback and notification.");
                // If a rejection record still exists for the path, the timer resolves it instead.
                if (!_rejectedFolders.ContainsKey(targetNode.FullPath))
                {
                    _nodeSynchronizer.ForgetRejectedFolder(targetNode.FullPath);
                }
                return;
            }
            // サーバにまだないフォルダは配下ごとロールバックする
            if (localNode.ServerTimestamp is null)
            {
                if (!_rejectedFolders.TryGetValue(targetNode.FullPath, out var rejected) || rejected.NodeId != localNode.NodeId)
                {
                    _rejectedFolders[targetNode.FullPath] = new RejectedFolder(_timeProvider.GetUtcNow(), localNode.NodeId);
                    _fileSystemEventPublisher.Publish(new FileSystemEvent(eventType, [targetNode.Name ?? string.Empty]));
                }
                TryRollbackRejectedFolder(targetNode.FullPath);
                return;
            }
        }
        _nodes.Remove(targetNode.FullPath);
        _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(targetNode.FullPath, NotifyUpdateMessageType.Delete));
        _nodeSynchronizer.ReleaseRejectedFolder(targetNode.FullPath);
        if (conflictNode is not null)
        {
            _nodes[conflictNode.FullPath] = conflictNode;
            _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(conflictNode.FullPath, NotifyUpdateMessageType.Create));
        }
        _fileSystemEventPublisher.Publish(new FileSystemEvent(eventType, [targetNode.Name ?? string.Empty]));
    }

    /// <summary>
    /// The synchronizer abandoned an upload. The local node is found by path and NodeId, or else by
    /// a full scan for the NodeId, because it may have moved. Cached contents are deleted by the
    /// target's id either way, and any local node is removed with a Delete notice.
    /// </summary>
    private void OnAborted(Node targetNode)
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":Incoming:Aborted");
        logContext.Builder.LogMessage($"{targetNode.FullPath}({targetNode.NodeId})");
        logContext.Builder.LogJson(targetNode, "TargetNode");
        var localNode = _nodes.TryGetValue(targetNode.FullPath, out var node) && node.NodeId == targetNode.NodeId
            ? node
            : _nodes.FirstOrDefault(n => n.Value.NodeId == targetNode.NodeId).Value;
        _fileContentsProvider.DeleteFileContents(targetNode.NodeId);
        if (localNode is not null)
        {
            _nodes.Remove(localNode.FullPath);
            _notifyUpdateMessagePublisher.Publish(new NotifyUpdateMessage(localNode.FullPath, NotifyUpdateMessageType.Delete));
        }
        else
        {
            logContext.Builder.LogMessage("Node already removed");
        }
        _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.ModifyAborted, [targetNode.Name ?? string.Empty]));
    }

    /// <summary>
    /// Only raises SyncFailed with the node's name; the local node is left unchanged.
    /// </summary>
    private void OnFailed(Node targetNode)
    {
        using var logContext = _logContextFactory.Create(nameof(FileSystem) + ":Incoming:Failed");
        logContext.Builder.LogMessage($"{targetNode.FullPath}({targetNode.NodeId})");
        _fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.SyncFailed, [targetNode.Name]));
    }
}
