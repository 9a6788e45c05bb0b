namespace DriveV4.Core
{
    /// <summary>
    /// 認証結果を保持するクラス
    /// </summary>
    public class AuthResult
    {
        /// <summary>
        /// 認証結果
        /// </summary>
        public LoginStatus LoginStatus { get; set; }

        /// <summary>
        /// エラーメッセージ
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// TOTPトークン
        /// </summary>
        public string? TotpToken { get; set; }

        /// <summary>
        /// 総サイズ
        /// </summary>
        public long DiskSize { get; set; }

        /// <summary>
        /// フォルダの最大階層
        /// </summary>
        public int MaxFolderDepth { get; set; }

        /// <summary>
        /// ログインユーザーID
        /// </summary>
        public string? LoginId { get; set; }

        /// <summary>
        /// デバイス登録申請トークン
        /// </summary>
        public string? DeviceApplicationToken { get; set; }

        /// <summary>
        /// 拒否された理由
        /// </summary>
        public string? RejectionReason { get; set; }

        /// <summary>
        /// 例外
        /// </summary>
        public class LoginFailedException : Exception
        {
            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="message">メッセージ</param>
            public LoginFailedException(string message) : base(message)
            {
            }
        }
    }
}
