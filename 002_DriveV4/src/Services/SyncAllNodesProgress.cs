namespace DriveV4.Services;

/// <summary>
/// ドライブの再同期処理の進捗情報をUIスレッドに伝えるためのクラス
/// </summary>
public record SyncAllNodesProgress
{
    /// <summary>
    /// 同期処理で処理する項目数。
    /// </summary>
    public int TotalCount { get; set; }

    /// <summary>
    /// 手持ちのファイルの走査が完了し、<see cref="TotalCount"/>が確定しているか
    /// </summary>
    public bool TotalCountFixed { get; set; }

    /// <summary>
    /// 現在処理している数。
    /// </summary>
    public int CurrentCount { get; set; }
}
