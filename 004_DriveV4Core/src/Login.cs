/*
 * Defines the JSON contracts for login, token refresh, single sign-on, device application and
 * error bodies. Each property binds to exactly one wire name, and those names mix camelCase and
 * snake_case, so a rename on either side leaves the property at its default without any error.
 */
using System.Text.Json.Serialization;

namespace DriveV4.Core;

public class LoginResponse
{
    [JsonPropertyName("userId")]
    public long? UserId { get; set; }

    [JsonPropertyName("userAccessToken")]
    public string? UserAccessToken { get; set; }

    [JsonPropertyName("refreshToken")]
    public string? RefreshToken { get; set; }

    /// <summary>
    /// Nullable, so an absent two_factor stays null, which is distinct from an explicit false.
    /// </summary>
    [JsonPropertyName("two_factor")]
    public bool? TwoFactor { get; set; }

    [JsonPropertyName("totp_token")]
    public string? TotpToken { get; set; }

    /// <summary>
    /// Non-nullable, so a reply without size reads as 0 rather than null.
    /// </summary>
    [JsonPropertyName("size")]
    public long DiskSize { get; set; }

    [JsonPropertyName("loginId")]
    public string? LoginId { get; set; }

    [JsonPropertyName("device_status")]
    public string? DeviceStatus { get; set; }

    [JsonPropertyName("device_application_token")]
    public string? DeviceApplicationToken { get; set; }

    [JsonPropertyName("rejection_reason")]
    public string? RejectionReason { get; set; }

    /// <summary>
    /// Likewise reads as 0 when max_folder_depth is absent.
    /// </summary>
    [JsonPropertyName("max_folder_depth")]
    public int MaxFolderDepth { get; set; }
}

/// <summary>
/// errors is a single object, not an array, so only one code is read per reply.
/// </summary>
public class ApiErrorResponse
{
    [JsonPropertyName("errors")]
    public ApiError? Errors { get; set; }
}

/// <summary>
/// The "errors" object of an error body; Code is a device error code such as DEVICE_REJECTED.
/// </summary>
public class ApiError
{
    [JsonPropertyName("code")]
    public string? Code { get; set; }
}

/// <summary>
/// Body of the drive/auth/login call.
/// </summary>
public class LoginParameter
{
    [JsonPropertyName("domain")]
    public string? Domain { get; set; }

    [JsonPropertyName("loginId")]
    public string? LoginId { get; set; }

    [JsonPropertyName("password")]
    public string? Password { get; set; }
}

/// <summary>
/// Body of the drive/device-applications call.
/// </summary>
public class DeviceApplicationParameter
{
    [JsonPropertyName("deviceApplicationToken")]
    public string? DeviceApplicationToken { get; set; }

    [JsonPropertyName("message")]
    public string? Message { get; set; }
}

/// <summary>
/// TokenRefreshHandler serializes this as the body of the drive/auth/refresh call.
/// </summary>
public class RefreshParameter
{
    [JsonPropertyName("refreshToken")]
    public string? RefreshToken { get; set; }
}

public class SingleSignOnParameter
{
    [JsonPropertyName("sessionId")]
    public string? SessionId { get; set; }
}

/// <summary>
/// Carries the same user, token, size and device fields as LoginResponse plus a Result, but no
/// two-factor fields.
/// </summary>
public class SingleSignOnResponse
{
    [JsonPropertyName("result")]
    public SingleSignOnResult? Result { get; set; }

    [JsonPropertyName("userId")]
    public long? UserId { get; set; }

    [JsonPropertyName("userAccessToken")]
    public string? UserAccessToken { get; set; }

    [JsonPropertyName("refreshToken")]
    public string? RefreshToken { get; set; }

    [JsonPropertyName("loginId")]
    public string? LoginId { get; set; }

    [JsonPropertyName("size")]
    public long DiskSize { get; set; }

    [JsonPropertyName("max_folder_depth")]
    public int MaxFolderDepth { get; set; }

    [JsonPropertyName("device_status")]
    public string? DeviceStatus { get; set; }

    [JsonPropertyName("device_application_token")]
    public string? DeviceApplicationToken { get; set; }

    [JsonPropertyName("rejection_reason")]
    public string? RejectionReason { get; set; }
}
