/*
 * Pairs a suspension reason with an optional device login status.
 */
using R3;

namespace DriveV4.Core;

public record SyncSuspension(SyncSuspendReason Reason, LoginStatus? DeviceStatus);
