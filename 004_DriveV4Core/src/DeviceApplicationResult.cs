namespace DriveV4.Core
{
    /// <summary>
    /// デバイス登録申請の送信結果
    /// </summary>
    public class DeviceApplicationResult
    {
        /// <summary>
        /// デバイストークン
        /// </summary>
        public string? DeviceToken { get; set; }
    }
}
