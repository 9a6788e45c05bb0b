/*
 * Sync suspension reasons; the single member DeviceRestricted has value zero and is the default.
 */
namespace DriveV4.Core
{
    public enum SyncSuspendReason
    {
        DeviceRestricted,
    }
}
