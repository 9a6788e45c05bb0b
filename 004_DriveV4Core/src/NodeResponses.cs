/*
 * Defines JSON contracts for node listing, node updates, moves, deletes and sync replies. It also
 * adds a helper that maps a limit-over reason string to a NodeUpdateResponseType.
 */
using System.Text.Json.Serialization;

namespace DriveV4.Core;

public class NodeListResponse
{
    /// <summary>
    /// Nullable, so a reply without nodes leaves this null rather than empty, and code that
    /// enumerates it needs a null check.
    /// </summary>
    [JsonPropertyName("nodes")]
    public IEnumerable<ServerNode>? NodePayloads { get; set; }

    [JsonPropertyName("exceedsLimit")]
    public bool ExceedsLimit { get; set; }
}

public class NodeIdListResponse
{
    [JsonPropertyName("nodeIds")]
    public IEnumerable<Guid>? NodeIds { get; set; }

    [JsonPropertyName("exceedsLimit")]
    public bool ExceedsLimit { get; set; }
}

public class NodeParameter
{
    [JsonPropertyName("targetNode")]
    public ServerNode? TargetNode { get; set; }
}

/// <summary>
/// Inherits TargetNode, so its body carries targetNode, sourceNode and overwrittenNode together.
/// </summary>
public class MoveNodeParameter : NodeParameter
{
    [JsonPropertyName("sourceNode")]
    public ServerNode? SourceNode { get; set; }

    [JsonPropertyName("overwrittenNode")]
    public ServerNode? OverwrittenNode { get; set; }
}

public class SyncResponse
{
    [JsonPropertyName("status")]
    public SyncStatus Status { get; set; }

    [JsonPropertyName("uploadId")]
    public string? UploadId { get; set; }

    [JsonPropertyName("targetNode")]
    public ServerNode? TargetNode { get; set; }

    [JsonPropertyName("conflictNode")]
    public ServerNode? ConflictNode { get; set; }

    [JsonPropertyName("reason")]
    public string? Reason { get; set; }
}

public static class LimitOverReason
{
    // Limit-over responses carry a reason:
    //   - max_depth / over_limit_zone : depth/inheritance-limit violation
    //     — the dedicated depth-limit state
    //   - max_children / max_path_length (and anything else) : only a
    //     generic limit-over result
    public const string MaxDepth = "max_depth";
    public const string OverLimitZone = "over_limit_zone";
    public const string MaxChildren = "max_children";
    public const string MaxPathLength = "max_path_length";

    /// <summary>
    /// Matches the constants exactly, so null, an unknown reason or a differently cased max_depth
    /// all fall to LimitOver. For example, over_limit_zone gives FolderDepthLimitOver.
    /// </summary>
    public static NodeUpdateResponseType ToResponseType(string? reason) => reason switch
    {
        MaxDepth or OverLimitZone => NodeUpdateResponseType.FolderDepthLimitOver,
        _ => NodeUpdateResponseType.LimitOver
    };
}

/// <summary>
/// results is an array of SyncResponse entries, each with its own status.
/// </summary>
public class DeleteNodesResponse
{
    [JsonPropertyName("results")]
    public SyncResponse[]? Results { get; set; }
}
