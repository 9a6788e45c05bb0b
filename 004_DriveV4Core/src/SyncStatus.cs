/*
 * Sync outcome codes with Success at zero, so default(SyncStatus) is Success.
 */
namespace DriveV4.Core
{
    public enum SyncStatus
    {
        Aborted = -3,
        FileNotFound = -2,
        Failed = -1,
        Success = 0,
        Conflict = 1,
        PermissionDenied = 2,
        LimitOver = 3,
        SystemError = 4,
    }
}
