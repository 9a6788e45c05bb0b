using System.Diagnostics.CodeAnalysis;

namespace DriveV4.Core
{
    /// <summary>
    /// ノードの状態
    /// </summary>
    public enum NodeStatus
    {
        /// <summary>
        /// 一時クリア
        /// </summary>
        [NodeVisible]
        TemporaryClear = -1,

        /// <summary>
        /// 標準
        /// </summary>
        [NodeVisible]
        Normal = 0,

        /// <summary>
        /// 作成
        /// </summary>
        [NodeVisible]
        Created = 1,

        /// <summary>
        /// 更新
        /// </summary>
        [NodeVisible]
        Modified = 2,

        /// <summary>
        /// 移動
        /// </summary>
        [NodeVisible]
        Moved = 3,

        /// <summary>
        /// サーバへ反応待ち（Upストリームで待つ）
        /// </summary>
        [NodeVisible]
        PendingCreation = 4,

        /// <summary>
        /// サーバへ反応待ち（Upストリームで待つ）
        /// </summary>
        [NodeVisible]
        PendingModification = 5,

        /// <summary>
        /// サーバへ反応待ち（Upストリームで待つ）
        /// </summary>
        PendingDeletion = 6,

        /// <summary>
        /// サーバへ反応待ち（Upストリームで待つ）
        /// </summary>
        PendingMove = 7,

        /// <summary>
        /// 空のサイズに切り詰められた（続く書き込みを待つ）
        /// </summary>
        [NodeVisible]
        Truncated = 8,
    }
}
