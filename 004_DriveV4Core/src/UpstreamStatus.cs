/*
 * Upstream progress codes spanning -5 to 9: Waiting is zero and the default, the five members
 * listed above it are negative, and the rest ascend through Committed at 9.
 */
namespace DriveV4.Core
{
    public enum UpstreamStatus
    {
        Skipped = -5,
        Cleanup = -4,
        Aborted = -3,
        Failed = -2,
        FileNotFound = -1,
        Waiting = 0,
        Queued = 1,
        ServerUpdating = 2,
        FileUploading = 3,
        Completed = 4,
        Conflict = 5,
        PermissionDenied = 6,
        LimitOver = 7,
        PassedThrough = 8,
        Committed = 9,
    }
}
