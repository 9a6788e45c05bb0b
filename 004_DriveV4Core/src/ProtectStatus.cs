namespace DriveV4.Core;

/// <summary>
/// 保護処理の結果
/// </summary>
public enum ProtectStatus
{
    /// <summary>
    /// Negative means failure, so callers can test the result with &lt; 0.
    /// </summary>
    Failed = -1,
    Success = 0,
    AlreadyProtected = 1,
}
