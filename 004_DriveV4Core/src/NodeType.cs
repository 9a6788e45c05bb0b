namespace DriveV4.Core
{
    /// <summary>
    /// ノードの種別
    /// </summary>
    public enum NodeType
    {
        /// <summary>
        /// サーバーが知らない種別を返した
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// フォルダ
        /// </summary>
        Folder = 0,

        /// <summary>
        /// ファイル
        /// </summary>
        File = 1,

        /// <summary>
        /// ショートカット
        /// </summary>
        Shortcut = 2,

        /// <summary>
        /// ベースフォルダ
        /// </summary>
        Base = 3,
    }
}
