/*
 * Holds a login outcome: a LoginStatus plus display fields, without the user id or the access and
 * refresh tokens.
 */
namespace DriveV4.Core;

public class LoginResult
{
    public LoginStatus LoginStatus { get; set; }
    public string? TotpToken { get; set; }
    public long DiskSize { get; set; }
    public string? LoginId { get; set; }
    public string? DeviceApplicationToken { get; set; }
    public string? RejectionReason { get; set; }
    public int MaxFolderDepth { get; set; }
}
