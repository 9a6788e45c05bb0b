namespace DriveV4.Core
{
    /// <summary>
    /// ノードの同期状態
    /// </summary>
    public enum NodeSyncStatus
    {
        /// <summary>
        /// 標準
        /// </summary>
        Normal = 0,

        /// <summary>
        /// 同期中
        /// </summary>
        Synchronizing = 1,

        /// <summary>
        /// 同期対象外
        /// </summary>
        Ignore = 2,
    }
}
