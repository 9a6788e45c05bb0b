/*
 * Kinds of update message; numbering differs from NotifyFlag, so map by name.
 */
namespace DriveV4.Core;

/// <summary>
/// 更新通知メッセージの種類
/// </summary>
public enum NotifyUpdateMessageType
{
    Test = -1,
    Create = 0,
    Modify = 1,
    Delete = 2,
    Move = 3,
    MetadataModify = 4,
    ModifiedNotInvalidate = 5,
}
