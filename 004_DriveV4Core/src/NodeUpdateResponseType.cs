namespace DriveV4.Core;

public enum NodeUpdateResponseType
{
    /// <summary>
    /// No response from server. Meaning aborted.
    /// </summary>
    Aborted = -2,

    /// <summary>
    /// Negative values mean no usable server result. Each conflict value is one more than its
    /// callback value.
    /// </summary>
    Failed = -1,

    // Callback default
    ModifiedCallback = 0,
    ModifiedConflict = 1,

    // Callback default
    DeletedCallback = 2,
    DeletedConflict = 3,

    // Callback default
    MovedCallback = 4,
    MovedConflict = 5,

    SyncAllNodes = 6,

    /// <summary>
    /// サーバ側でフォルダ更新発生(/v2/node/updated)
    /// </summary>
    ServerFolderUpdated = 7,

    FileContentsNotFound = 8,

    PermissionDenied = 9,

    LimitOver = 10,

    FolderDepthLimitOver = 11,
}
