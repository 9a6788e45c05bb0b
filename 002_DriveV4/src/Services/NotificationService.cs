/*
 * Turns file-system events and full-sync progress events from MessagePipe subscribers into
 * notifications for the user. Each file-system event becomes a message and a detail text. Repeats
 * of state-like kinds are dropped, and the rest are put at the head of a capped observable list on
 * the UI dispatcher and queued into a throttled batcher that shows one toast per burst. Sync
 * events drive a single progress toast whose counts live in a progress object that is created
 * lazily and cleared on Complete. Both subscriptions and the batcher are held in one disposable
 * bag that Dispose releases.
 */
using System;
using System.Linq;
using DriveV4.Core;
using MessagePipe;
using ObservableCollections;
using R3;

namespace DriveV4.Services;

/// <summary>
/// Subscriptions are made in the constructor, so the handlers are live from construction until
/// Dispose. The time provider and log context factory are captured by the lambdas instead of being
/// stored as fields.
/// </summary>
public class NotificationService : IDisposable
{
    /// <summary>NotificationMessages に保持する最大件数</summary>
    private const int MaxNotificationMessages = 200;

    /// <summary>
    /// Newest entries sit at index 0. In this class, entries are added only inside
    /// UiDispatcher.Invoke, with MaxNotificationMessages passed as the limit.
    /// </summary>
    public ObservableList<NotificationMessage> NotificationMessages { get; }
    private readonly ToastService _toastService;
    /// <summary>
    /// R3's DisposableBag is a struct, so this field must stay non-readonly and be passed by ref to
    /// AddTo; a readonly field would make each Add change a copy.
    /// </summary>
    private DisposableBag _disposable;
    /// <summary>
    /// Null between runs of the full sync; it is reset to null on Complete.
    /// </summary>
    private SyncAllNodesProgress? _syncAllNodesProgress;

    public NotificationService(ISubscriber<FileSystemEvent> fileSystemNotifyEventSubscriber, IAsyncSubscriber<SyncAllNodesEvent> syncAllNodesEventSubscriber, ToastService toastService, TimeProvider timeProvider, ILogContextFactory logContextFactory)
    {
        NotificationMessages = [];
        _toastService = toastService;

        // 連続で起きるイベントをまとめてから表示する。
        // 単発の通知は従来どおり個別のトーストで、複数件は通知タブへ案内するトーストに集約する。
        var toastBatcher = new ThrottledBatcher<NotificationMessage>(
            TimeSpan.FromSeconds(3),
            timeProvider,
            handler: pending =>
            {
                // NotifyTime is stamped when the batch is flushed, while DateTime holds the time
                // the event was received, so the two can differ by up to the batching delay. One
                // pending item gives a toast built from the message itself; three items give a
                // single "3 件の通知があります。" toast.
                foreach (var p in pending)
                    p.NotifyTime = timeProvider.GetUtcNow().LocalDateTime;
                if (pending.Count == 1)
                    toastService.ShowToast(pending[0], "Notification");
                else
                    toastService.ShowToast($"{pending.Count} 件の通知があります。", "通知タブを確認してください。");
            },
            onError: ex =>
            {
                // Each exception handed to onError gets its own log context, which is disposed
                // when this lambda returns.
                using var logContext = logContextFactory.Create("NotificationService:ShowToast");
                logContext.Builder.LogException(ex);
            });
        // Adding the batcher to the bag lets Dispose stop it together with the two subscriptions.
        _disposable.Add(toastBatcher);

        fileSystemNotifyEventSubscriber.Subscribe(e =>
        {
            // Null events are dropped before a log context is opened, so they leave no log entry.
            if (e is null)
                return;
            // The using declaration disposes this context on every exit: the duplicate early
            // return, the throw in default and the normal end.
            using var logContext = logContextFactory.Create("NotificationService:ReceiveFileSystemNotifyEvent");
            // DateTime records when the event was received. Message and AttributionText start
            // empty and are overwritten by the matching case.
            var notifyMessage = new NotificationMessage { DateTime = timeProvider.GetUtcNow().LocalDateTime, EventType = e.EventType, Message = string.Empty, AttributionText = string.Empty };
            switch (e.EventType)
            {
                case FileSystemEventType.TestEvent:
                    notifyMessage.Message = "テスト通知";
                    // Every parameter is joined with commas, so the parameters "a" and "b" give
                    // "a,b".
                    notifyMessage.AttributionText = string.Join(",", e.Parameters);
                    break;
                case FileSystemEventType.ModifyFileConflicted:
                    notifyMessage.Message = "ファイルを更新できません";
                    // Most cases use only Parameters[0] as the item name. With an empty array, the
                    // text starts directly with "は、".
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}は、すでに別のユーザーにより更新されているため更新できません。ファイルはマイドキュメントのSecureSambaDriveフォルダに待避しました。";
                    break;
                case FileSystemEventType.ModifyDirectoryConflicted:
                    notifyMessage.Message = "フォルダを更新できません";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}は、すでに別のユーザーにより更新されているため更新できません。再同期をしてドライブの状態を最新にしてください。";
                    break;
                case FileSystemEventType.DeleteFileConflicted:
                    notifyMessage.Message = "ファイルを削除できません";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}は、すでに別のユーザーにより更新されているため削除できません。";
                    break;
                case FileSystemEventType.DeleteDirectoryConflicted:
                    notifyMessage.Message = "フォルダを削除できません";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}は、すでに別のユーザーにより更新されているため削除できません。";
                    break;
                case FileSystemEventType.MoveFileConflicted:
                    notifyMessage.Message = "ファイルを移動できません";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}は、すでに別のユーザーにより更新されているため移動できません。";
                    break;
                case FileSystemEventType.MoveDirectoryConflicted:
                    notifyMessage.Message = "フォルダを移動できません";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}は、すでに別のユーザーにより更新されているため移動できません。";
                    break;
                case FileSystemEventType.UnexpectedCacheDeleted:
                    notifyMessage.Message = "送信すべきファイル内容が存在しません";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)} のファイル内容が存在しないためエラーになりました。";
                    break;
                case FileSystemEventType.PermissionDenied:
                    notifyMessage.Message = "操作が拒否されました";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}は、権限がないため操作が拒否されました。";
                    break;
                case FileSystemEventType.LimitOver:
                    notifyMessage.Message = "ファイル/フォルダの制限を超えました。";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}は、ファイル/フォルダの制限を超えたため操作できません。";
                    break;
                case FileSystemEventType.FolderDepthLimitOver:
                    notifyMessage.Message = "フォルダの階層上限を超えました。";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}は、フォルダの階層上限を超えるため操作できません。";
                    break;
                case FileSystemEventType.SyncFailed:
                    notifyMessage.Message = "サーバーへの反映に失敗しました。";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}は、何度か再試行しましたがサーバーへ反映できませんでした。ドライブ上の内容はそのまま残っています。同期状況の「再送」から送り直してください。";
                    break;
                case FileSystemEventType.MoveConflictedWithRefresh:
                    notifyMessage.Message = "フォルダの移動が競合しました";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}は、他のユーザーにより更新されているため移動できません。再同期をしてドライブの状態を最新にしてください。";
                    break;
                case FileSystemEventType.MoveFileConflictedWithRefresh:
                    notifyMessage.Message = "ファイルの移動/リネームが競合しました";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}は、すでに存在しているため移動/リネームできません。";
                    break;
                case FileSystemEventType.ProtectSucceeded:
                    notifyMessage.Message = "ファイルを保護しました。";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}は、保護されました。解除するまで他のユーザーは編集できなくなります。";
                    break;
                case FileSystemEventType.ProtectFailed:
                    notifyMessage.Message = "ファイルを保護できませんでした。";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}を保護できませんでした。";
                    break;
                case FileSystemEventType.UnprotectSucceeded:
                    notifyMessage.Message = "ファイルの保護を解除しました。";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}の保護を解除しました。";
                    break;
                case FileSystemEventType.UnprotectFailed:
                    notifyMessage.Message = "ファイルの保護を解除できませんでした。";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}の保護を解除できませんでした。";
                    break;
                case FileSystemEventType.DeletionDenied:
                    notifyMessage.Message = "削除が拒否されました。";
                    // This case ignores Parameters entirely, so its detail text is the same for
                    // every occurrence.
                    notifyMessage.AttributionText = "削除できないフォルダまたはファイルが含まれるため、操作はキャンセルされます。最新の情報に更新してください。";
                    break;
                case FileSystemEventType.ModifyAborted:
                    notifyMessage.Message = "ファイルの更新に失敗しました。";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}は、サーバーへの更新ができませんでした。ファイルはマイドキュメントのSecureSambaDriveフォルダに待避しました。";
                    break;
                case FileSystemEventType.TooManyUpdatedNodes:
                    notifyMessage.Message = "差分取得を中止しました。";
                    // The fixed text makes every TooManyUpdatedNodes notification identical, so
                    // the duplicate check below keeps at most one in the list at a time.
                    notifyMessage.AttributionText = "サーバー側で更新されたノードが多すぎるため、差分の取得を中止しました。再同期をしてドライブの状態を最新にしてください。";
                    break;
                case FileSystemEventType.FileAlreadyProtected:
                    notifyMessage.Message = "ファイルはすでに保護されています。";
                    // FileAlreadyProtected uses two parameters: the file name and who protected it. Either
                    // one falls back to an empty string when it is missing.
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)} は {(e.Parameters.Length > 1 ? e.Parameters[1] : string.Empty)} により保護されています。変更が受け付けられない場合がありますのでご注意ください。";
                    break;
                case FileSystemEventType.ServerUpdatedWhileOpen:
                    notifyMessage.Message = "他のユーザーがファイルを更新しました。";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}は、開いている間に別のユーザーにより更新されました。編集内容を保存する場合は別名で保存し、ファイルを開き直してください。";
                    break;
                case FileSystemEventType.ServerDeletedWhileOpen:
                    notifyMessage.Message = "他のユーザーがファイルを削除または移動しました。";
                    notifyMessage.AttributionText = $"{(e.Parameters.Length > 0 ? e.Parameters[0] : string.Empty)}は、開いている間に別のユーザーにより削除または移動されました。編集内容を保存すると、元の場所に新しいファイルとして保存されます。";
                    break;
                case FileSystemEventType.SyncSuspendedByDevice:
                    // Unlike the other cases, this one and SyncResumed take their text from
                    // localized resources rather than inline Japanese literals.
                    notifyMessage.Message = LocalizeHelper.GetLocalizedString("UI_SyncSuspended");
                    // A missing parameter is passed as null rather than an empty string, so
                    // SyncSuspensionText decides how to render it.
                    notifyMessage.AttributionText = SyncSuspensionText.DeviceStatusMessage(e.Parameters.Length > 0 ? e.Parameters[0] : null);
                    break;
                case FileSystemEventType.SyncResumed:
                    notifyMessage.Message = LocalizeHelper.GetLocalizedString("UI_SyncResumed");
                    notifyMessage.AttributionText = LocalizeHelper.GetLocalizedString("Message_SyncResumed");
                    break;
                default:
                    // An unmapped event type throws before anything is logged or added to the
                    // list.
                    throw new ArgumentOutOfRangeException();
            }
            // Every mapped event is logged here, including those the duplicate check then skips.
            logContext.Builder.LogMessage(notifyMessage.Message + ":" + notifyMessage.AttributionText);

            // TooManyUpdatedNodes / FileAlreadyProtected / SyncSuspendedByDevice は状態ベースのイベントのため、
            // 同じ内容の通知がすでに一覧にある場合はここでスキップする。
            if ((notifyMessage.EventType == FileSystemEventType.TooManyUpdatedNodes
                || notifyMessage.EventType == FileSystemEventType.FileAlreadyProtected
                || notifyMessage.EventType == FileSystemEventType.SyncSuspendedByDevice)
                && NotificationMessages.Any(x => x.EventType == notifyMessage.EventType && x.AttributionText == notifyMessage.AttributionText && x.Message == notifyMessage.Message))
                return;

            // The duplicate check compares against the list as it is now. After an earlier copy
            // has left the list, an identical state-based event is shown again.
            UiDispatcher.Invoke(_ =>
            {
                // The list insert and the batcher Add run in the same dispatcher call, so the list
                // and the toasts see events in the same order.
                NotificationMessages.InsertFirstWithLimit(notifyMessage, MaxNotificationMessages);
                toastBatcher.Add(notifyMessage);
            });
        }).AddTo(ref _disposable);

        // This is the async subscriber, and the handler awaits toast removal. The cancellation
        // token argument is ignored.
        syncAllNodesEventSubscriber.Subscribe(async (e, _) =>
        {
            if (e is null)
                return;
            // Tag and group identify the one progress toast that every case below shows, updates
            // or removes.
            const string tag = "SyncAllNodes";
            const string group = "SyncAllNodes";
            // Title is a local variable that is reset for each event. The storing-phase title set
            // by CurrentCountEvent therefore does not stick: a later TotalCountEvent shows the
            // fetching title again.
            var title = "サーバーからすべてのノードを取得中";
            const string status = "処理中";
            // One progress object is shared by every event of a run and is created lazily. If a
            // run starts without a Complete event before it, the counts left from the earlier run are
            // kept.
            _syncAllNodesProgress ??= new SyncAllNodesProgress();
            switch (e.EventType)
            {
                case SyncAllNodesEventType.Start:
                    // Removing first means a repeated Start replaces the progress toast instead of
                    // adding a second one.
                    await toastService.RemoveProgressToastAsync(tag, group);
                    // Start shows whatever counts the progress object already holds.
                    toastService.ShowProgressToast(tag, group, "全件同期", title, status, _syncAllNodesProgress.TotalCount, _syncAllNodesProgress.CurrentCount);
                    break;
                case SyncAllNodesEventType.TotalCountEvent:
                    // The total grows in steps as the server reports more nodes. The progress
                    // shown can therefore move backwards, for example 50/100 becomes 50/150 after
                    // TotalCountEvent(50).
                    _syncAllNodesProgress.TotalCount += e.Count;
                    toastService.UpdateProgressToast(tag, group, title, status, _syncAllNodesProgress.TotalCount, _syncAllNodesProgress.CurrentCount);
                    break;
                case SyncAllNodesEventType.TotalCountFixEvent:
                    // This marks the total as final and also adds the last increment to it.
                    _syncAllNodesProgress.TotalCountFixed = true;
                    _syncAllNodesProgress.TotalCount += e.Count;
                    toastService.UpdateProgressToast(tag, group, title, status, _syncAllNodesProgress.TotalCount, _syncAllNodesProgress.CurrentCount);
                    break;
                case SyncAllNodesEventType.CurrentCountEvent:
                    _syncAllNodesProgress.CurrentCount += e.Count;
                    // Once the fetched count reaches the total, the title switches to the storing
                    // phase. This check runs only on this event. With total 100 and current 90, an
                    // CurrentCountEvent(10) changes the title.
                    if (_syncAllNodesProgress.CurrentCount >= _syncAllNodesProgress.TotalCount)
                    {
                        title = "取得したノードを格納中";
                    }
                    toastService.UpdateProgressToast(tag, group, title, status, _syncAllNodesProgress.TotalCount, _syncAllNodesProgress.CurrentCount);
                    break;
                case SyncAllNodesEventType.CurrentCountFull:
                    // The current count is snapped to the total, so 80/100 becomes 100/100. This
                    // case uses the storing title directly, without the comparison made in
                    // CurrentCountEvent.
                    _syncAllNodesProgress.CurrentCount = _syncAllNodesProgress.TotalCount;
                    toastService.UpdateProgressToast(tag, group, "取得したノードを格納中", status, _syncAllNodesProgress.TotalCount, _syncAllNodesProgress.CurrentCount);
                    break;
                case SyncAllNodesEventType.Complete:
                    await toastService.RemoveProgressToastAsync(tag, group);
                    // Dropping the object makes the next event of a later run create a new one
                    // with fresh counts.
                    _syncAllNodesProgress = null;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }).AddTo(ref _disposable);
    }

    /// <summary>
    /// Disposing the bag releases the batcher and both subscriptions. NotificationMessages keeps
    /// its entries.
    /// </summary>
    public void Dispose() => _disposable.Dispose();

    /// <summary>
    /// Notify goes straight to the toast service, so it neither adds to NotificationMessages nor
    /// goes through the batcher. The three checks do not overlap: a detail and a key are passed
    /// through as given; a detail alone uses the key "Notification", as single batched toasts do; a
    /// key alone uses an empty detail. When both are null, nothing is shown, so Notify("x") alone
    /// has no effect.
    /// </summary>
    public void Notify(string message, string? attributeText = null, string? argumentKey = null)
    {
        if (attributeText != null && argumentKey != null)
            _toastService.ShowToast(message, attributeText, argumentKey);
        if (attributeText != null && argumentKey == null)
            _toastService.ShowToast(message, attributeText, "Notification");
        if (attributeText == null && argumentKey != null)
            _toastService.ShowToast(message, "", argumentKey);
    }
}
