/*
 * Shows Windows app notifications through AppNotificationManager.Default and keeps no state of its
 * own. Plain toasts carry text and, optionally, an argument, attribution and long duration; the
 * NotificationMessage overload forwards only Message and AttributionText. A progress toast is
 * shown once by ShowProgressToast, then changed by UpdateProgressToast and removed by
 * RemoveProgressToastAsync, each call matched by the same tag and group. Disposal removes every
 * notification the app has shown.
 */
using System;
using System.Threading.Tasks;
using DriveV4.Core;
using H.NotifyIcon;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;

namespace DriveV4.Services;

/// <summary>
/// トースターを表示するサービス
/// </summary>
public class ToastService : IAsyncDisposable
{
    /// <summary>
    /// サービスの破棄処理
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // RemoveAllAsync clears all of the app's notifications, plain toasts included, not only
        // progress toasts.
        await RemoveAllProgressToastsAsync();
        return;
    }

    /// <summary>
    /// メッセージを表示する
    /// </summary>
    /// <param name="message">表示メッセージ</param>
    public void ShowToast(string message)
    {
        // Text only: no argument, attribution or duration is set, so the system's default duration
        // applies.
        var builder = new AppNotificationBuilder()
            .AddText(message);

        AppNotificationManager.Default.Show(builder.BuildNotification());
    }

    /// <summary>
    /// メッセージを表示する
    /// </summary>
    /// <param name="message">表示メッセージ</param>
    /// <param name="attributionText">メッセージ作者</param>
    /// <param name="argumentKey">URL引数のキー名</param>
    /// <param name="argumentValue">URL引数の値</param>
    /// <param name="longDuration">トースト表示時間を長くするか否か</param>
    public void ShowToast(string message, string attributionText, string argumentKey = "Notification", string argumentValue = "", bool longDuration = false)
    {
        var builder = new AppNotificationBuilder()
            .AddText(message)
            .AddArgument(argumentKey, argumentValue)
            .SetAttributionText(attributionText);

        // Long duration is opt-in; otherwise the builder's default is kept.
        if (longDuration)
        {
            builder.SetDuration(AppNotificationDuration.Long);
        }

        AppNotificationManager.Default.Show(builder.BuildNotification());
    }

    /// <summary>
    /// <see href="NotificationMessage">通知メッセージ</see>を表示する
    /// </summary>
    /// <param name="notifyMessage">表示メッセージ</param>
    /// <param name="argumentKey">URL引数のキー名</param>
    /// <param name="argumentValue">URL引数の値</param>
    /// <param name="longDuration">トースト表示時間を長くするか否か</param>
    public void ShowToast(NotificationMessage notifyMessage, string argumentKey = "Notification", string argumentValue = "", bool longDuration = false)
    {
        // The message's DateTime, EventType and NotifyTime are not used here.
        ShowToast(notifyMessage.Message, notifyMessage.AttributionText, argumentKey, argumentValue, longDuration);
        return;
    }

    /// <summary>
    /// 進行状況を示すプログレスバーを表示する
    /// </summary>
    /// <param name="tag">タグ名。トースターを識別するために使用する</param>
    /// <param name="group">グループ名。トースターを識別するために使用する</param>
    /// <param name="message">表示メッセージ</param>
    /// <param name="title">タイトル</param>
    /// <param name="status">ステータス。トースター左下に表示される</param>
    /// <param name="totalCount">総数</param>
    /// <param name="currentCount">現在の値</param>
    public void ShowProgressToast(string tag, string group, string message, string title, string status, int totalCount, int currentCount)
    {
        // Title, status, value and value string are bound rather than fixed, so the data assigned
        // after building fills them and later updates can replace them. Tag and group are the keys
        // that UpdateProgressToast and RemoveProgressToastAsync match on.
        var builder = new AppNotificationBuilder()
            .AddText(message)
            .AddProgressBar(new AppNotificationProgressBar()
                .BindTitle()
                .BindStatus()
                .BindValue()
                .BindValueStringOverride()
                )
            .SetTag(tag)
            .SetGroup(group)
            .SetDuration(AppNotificationDuration.Long);

        var notification = builder.BuildNotification();
        // Sequence number 1 is used here and in UpdateProgressToast. The label shows the raw
        // counts, so currentCount 3 and totalCount 10 give "3/10", while ProgressRatio.Of supplies
        // the bar value.
        notification.Progress = new AppNotificationProgressData(1)
        {
            Title = title,
            Value = ProgressRatio.Of(currentCount, totalCount),
            ValueStringOverride = $"{currentCount}/{totalCount}",
            Status = status
        };

        AppNotificationManager.Default.Show(notification);
    }

    /// <summary>
    /// プログレスバーを更新する
    /// </summary>
    /// <param name="tag">タグ名。トースターを識別するために使用する</param>
    /// <param name="group">グループ名。トースターを識別するために使用する</param>
    /// <param name="title">タイトル</param>
    /// <param name="status">ステータス。トースター左下に表示される</param>
    /// <param name="totalCount">総数</param>
    /// <param name="currentCount">現在の値</param>
    public void UpdateProgressToast(string tag, string group, string title, string status, int totalCount, int currentCount)
    {
        // Only the bound fields are sent; the text and other settings of the shown toast stay as
        // they were built.
        var data = new AppNotificationProgressData(1)
        {
            Title = title,
            Value = ProgressRatio.Of(currentCount, totalCount),
            ValueStringOverride = $"{currentCount}/{totalCount}",
            Status = status
        };

        // Tag and group must equal those passed to ShowProgressToast for the update to reach that
        // toast.
        AppNotificationManager.Default.UpdateAsync(data, tag, group);
    }

    /// <summary>
    /// プログレスバーを消去する
    /// </summary>
    /// <param name="tag">タグ名。トースターを識別するために使用する</param>
    /// <param name="group">グループ名。トースターを識別するために使用する</param>
    /// <returns>非同期操作を表す <see cref="Task"/> オブジェクト。</returns>
    public async Task RemoveProgressToastAsync(string tag, string group)
    {
        // プログレスバー表示から短時間で削除するとプログレスバーが中途半端な状態で残るため、遅延させる
        await Task.Delay(1000);
        // Runs after the one-second delay and removes only the toast with this tag and group.
        await AppNotificationManager.Default.RemoveByTagAndGroupAsync(tag, group);
    }

    /// <summary>
    /// プログレスバーを消去する
    /// </summary>
    /// <returns>非同期操作を表す <see cref="Task"/> オブジェクト。</returns>
    public async ValueTask RemoveAllProgressToastsAsync()
    {
        // Removes every notification of the app, which reaches wider than the progress toasts the
        // name refers to.
        await AppNotificationManager.Default.RemoveAllAsync();
    }
}
