using System;
using DriveV4.Core;

namespace DriveV4.Services;

/// <summary>
/// NotificationCenterに表示する通知メッセージのデータを表す
/// </summary>
public record NotificationMessage
{
    /// <summary>
    /// NotificationCenterに表示する通知メッセージの日時。
    /// </summary>
    public DateTime DateTime { get; set; }

    /// <summary>
    /// NotificationCenterに表示する通知を発生させたイベントの種類。
    /// </summary>
    public FileSystemEventType EventType { get; set; }

    /// <summary>
    /// NotificationCenterに表示する通知メッセージ
    /// </summary>
    public required string Message { get; set; }

    /// <summary>
    /// 通知メッセージの作者を示すテキスト
    /// </summary>
    public required string AttributionText { get; set; }

    /// <summary>
    /// NotificationCenterに通知を行う日時
    /// </summary>
    public DateTime? NotifyTime { get; set; }
}
