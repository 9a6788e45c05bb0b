/*
 * Defines small JSON contracts: a download URL reply, a node count reply, a protect reply that
 * pairs a status with the affected node, and the two-factor request body.
 */
using System.Text.Json.Serialization;

namespace DriveV4.Core;

public class DownloadUrlResponse
{
    [JsonPropertyName("url")]
    public string? Url { get; set; }
}

public class NodeCountResponse
{
    [JsonPropertyName("count")]
    public int Count { get; set; }
}

public class ProtectNodeResponse
{
    [JsonPropertyName("status")]
    public ProtectStatus Status { get; set; }

    [JsonPropertyName("targetNode")]
    public ServerNode? TargetNode { get; set; }
}

public class TwoFactorParameter
{
    /// <summary>
    /// Uses the same wire name as LoginResponse.TotpToken.
    /// </summary>
    [JsonPropertyName("totp_token")]
    public string? TotpToken { get; set; }

    [JsonPropertyName("totp_code")]
    public string? TotpCode { get; set; }

    [JsonPropertyName("recovery_code")]
    public string? RecoveryCode { get; set; }
}
