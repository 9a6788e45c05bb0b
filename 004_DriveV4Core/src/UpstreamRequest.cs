/*
 * Describes one queued upload of a local change, persisted with MemoryPack, and reports transfer
 * progress through change notifications for binding. Progress values live in private fields behind
 * notifying properties. SyncStartTime and SyncEndTime also announce SyncDuration, and
 * NextRetryTime announces IsRetryWaiting, because those values are derived. Retry-wait state is
 * excluded from serialization, and Reset builds a fresh Waiting copy for another attempt.
 */
using MemoryPack;

namespace DriveV4.Core;

//--------------------------------------
// RawFileへのアップストリーム要求
//--------------------------------------
[MemoryPackable(GenerateType.Object)]
public partial class UpstreamRequest : BindableBase
{
    public UpdatedType UpdatedType { get; set; }
    public Node SourceNode { get; set; } = null!;
    public Node? NewNode { get; set; }
    public Node? OverWrittenNode { get; set; }
    public DateTime UpdatedTime { get; set; }
    public DateTime QueuedTime { get; set; }
    /// <summary>
    /// Starts at 1, not 0; Reset carries the current value over unchanged.
    /// </summary>
    public int RetryCount { get; set; } = 1;

    //--------------------------------------
    // 進捗通知用プロパティ
    //--------------------------------------
    UpstreamStatus status = UpstreamStatus.Waiting;
    long contentLength;
    long bytesTransferred;
    DateTime? syncStartTime;
    DateTime? syncEndTime;
    DateTime? lastChunkUpdatedTime;

    // 即時同期完了時間 (SyncEndTime - SyncStartTime)
    public TimeSpan SyncDuration
    {
        get
        {
            if (!SyncEndTime.HasValue || !SyncStartTime.HasValue)
            {
                // Zero when either end is unset, for example while the transfer is still running.
                return default;
            }

            // For example, a start of 10:00:00 and an end of 10:00:05 give 5 seconds.
            return SyncEndTime.Value - SyncStartTime.Value;
        }
    }

    public UpstreamStatus Status
    {
        get => status;
        set => SetProperty(ref status, value);
    }

    public long ContentLength
    {
        get => contentLength;
        set => SetProperty(ref contentLength, value);
    }

    public long BytesTransferred
    {
        get => bytesTransferred;
        set => SetProperty(ref bytesTransferred, value);
    }

    public DateTime? SyncStartTime
    {
        get => syncStartTime;
        set
        {
            SetProperty(ref syncStartTime, value);
            RaisePropertyChanged(nameof(SyncDuration));
        }
    }

    public DateTime? SyncEndTime
    {
        get => syncEndTime;
        set
        {
            SetProperty(ref syncEndTime, value);
            RaisePropertyChanged(nameof(SyncDuration));
        }
    }

    public DateTime? LastChunkUpdatedTime
    {
        get => lastChunkUpdatedTime;
        set => SetProperty(ref lastChunkUpdatedTime, value);
    }

    DateTime? nextRetryTime;
    int autoRetryCount;

    // 自動リトライ待機中の再試行予定時刻 (Serializeしない)
    [MemoryPackIgnore]
    public DateTime? NextRetryTime
    {
        get => nextRetryTime;
        set
        {
            SetProperty(ref nextRetryTime, value);
            RaisePropertyChanged(nameof(IsRetryWaiting));
        }
    }

    // 再試行待機中かどうか
    [MemoryPackIgnore]
    public bool IsRetryWaiting => NextRetryTime.HasValue;

    // 自動リトライ回数
    [MemoryPackIgnore]
    public int AutoRetryCount
    {
        get => autoRetryCount;
        set => SetProperty(ref autoRetryCount, value);
    }

    /// <summary>
    /// Returns a new object rather than clearing this one. Node references are shared with the
    /// original and progress counters restart at zero. LastChunkUpdatedTime, NextRetryTime and
    /// AutoRetryCount fall back to their defaults because they are not copied.
    /// </summary>
    public UpstreamRequest Reset() =>
        new()
        {
            UpdatedType = UpdatedType,
            SourceNode = SourceNode,
            NewNode = NewNode,
            OverWrittenNode = OverWrittenNode,
            UpdatedTime = UpdatedTime,
            QueuedTime = QueuedTime,
            RetryCount = RetryCount,
            Status = UpstreamStatus.Waiting,
            SyncStartTime = null,
            SyncEndTime = null,
            ContentLength = 0,
            BytesTransferred = 0
        };
}
