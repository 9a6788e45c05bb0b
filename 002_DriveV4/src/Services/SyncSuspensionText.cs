using DriveV4.Core;

namespace DriveV4.Services;

/// <summary>
/// <see cref="SyncSuspension"/>の理由から表示文言を導出する。強制/自動、取得失敗/サポート対象外を
/// 同一フィールドで区別するため変更の多い文言はコードからローカライズキーへ写像する。
/// </summary>
public static class SyncSuspensionText
{
    /// <summary>
    /// ダイアログの見出し（理由によらず共通）。
    /// </summary>
    /// <param name="suspension">同期停止の理由</param>
    /// <returns>ダイアログの見出し</returns>
    public static string Title(SyncSuspension suspension)
    {
        // Both branches return the same key, so the title is the same for every reason.
        return suspension.Reason == SyncSuspendReason.DeviceRestricted ? LocalizeHelper.GetLocalizedString("UI_SyncSuspended") : LocalizeHelper.GetLocalizedString("UI_SyncSuspended");
    }

    /// <summary>
    /// ダイアログの本文
    /// </summary>
    /// <param name="suspension">同期停止の理由</param>
    /// <returns>同期が止まった理由と再開の仕方の説明</returns>
    public static string Message(SyncSuspension suspension)
    {
        // The device status is used only when the reason is DeviceRestricted; for every other
        // reason the null path gives the not-registered text.
        return suspension.Reason == SyncSuspendReason.DeviceRestricted ? DeviceStatusMessage(suspension.DeviceStatus?.ToString()) : DeviceStatusMessage(null);
    }

    /// <summary>
    /// <see cref="FileSystem.SyncState.SuspendedDeviceState"/>に記録された<see href="LoginStatus"/>
    /// 値<see href="LoginStatus.ToString"/>からダイアログの種類を判定する。<see href="App.InitializeAfterMainWindowCreated"/>
    /// でサポート対象外の端末と一律扱いしていた時代と同じ判定であり、端末が承認済みに遷移した場合の
    /// 自動再開は<see href="FileSystem.ResumeIfSuspendedDeviceRecoveredAsync"/>が担う。
    /// </summary>
    /// <param name="deviceStatus">サーバーが返した端末の状態。取得に失敗した場合は<loc>null</loc></param>
    /// <returns>端末の状態から判定したダイアログ本文</returns>
    public static string DeviceStatusMessage(string? deviceStatus)
    {
        // The string is compared with LoginStatus member names, so renaming those members changes
        // which message is chosen. Null, or any other status, falls through to the not-registered
        // message.
        var key = deviceStatus switch
        {
            nameof(LoginStatus.DevicePending) => "Message_SyncSuspended_DevicePending",
            nameof(LoginStatus.DeviceRejected) => "Message_SyncSuspended_DeviceRejected",
            nameof(LoginStatus.DeviceStopped) => "Message_SyncSuspended_DeviceStopped",
            _ => "Message_SyncSuspended_DeviceNotRegistered"
        };
        return LocalizeHelper.GetLocalizedString(key);
    }
}
