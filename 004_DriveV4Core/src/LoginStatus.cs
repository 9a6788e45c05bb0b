/*
 * Login step outcome: success, second factor or single sign-on pending, or a device registration
 * state.
 */
namespace DriveV4.Core;

/// <summary>
/// ログイン処理の状態
/// </summary>
public enum LoginStatus
{
    Success = 0,
    TwoFactorRequired = 1,
    SingleSignOnProcessing = 2,
    SingleSignOnFailed = 3,
    DeviceNotRegistered = 4,
    DevicePending = 5,
    DeviceRejected = 6,
    DeviceStopped = 7,
}
