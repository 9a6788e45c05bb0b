/*
 * Defines the JSON form of a node and converts it to and from the Node model. Two converters
 * adjust the wire format: paths use forward slashes in JSON and backslashes in memory, and enums
 * are written as lower-case names. The Node constructor and ToNode copy the same fields, so both
 * must change together for a round trip to keep every value. Only ToNode alters data, filling zero
 * attributes with a default.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DriveV4.Core;

/// <summary>
/// Applied to ParentDirectory so that deserialized paths are backslash-separated.
/// </summary>
public class PathDelimiterConverter : JsonConverter<string>
{
    public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // A null from GetString becomes an empty string; for example "a/b/c" reads as "a\b\c".
        return reader.GetString()?.Replace('/', '\\') ?? string.Empty;
    }

    public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
    {
        // Mirrors Read, so "a\b" is written as "a/b"; forward slashes already present pass through
        // unchanged.
        writer.WriteStringValue(value.Replace('\\', '/'));
    }
}

/// <summary>
/// Reads and writes an enum as its lower-case name, so NodeType.Folder is "folder". A name the
/// enum doesn't have reads as its Unknown member where it has one.
/// </summary>
public class LowerCaseEnumConverter<T> : JsonConverter<T> where T : struct, Enum
{
    public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        // The text is parsed case-insensitively, so "FOLDER" and "folder" read alike, and a
        // numeric string parses even when the number is undefined. On failure "Unknown" is tried
        // with exact case, and if the enum has no such member the result is default, the zero
        // value.
        return Enum.TryParse<T>(reader.GetString(), true, out var value) || Enum.TryParse("Unknown", out value) ? value : default;
    }

    public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
    {
        // An undefined value is written as its number, since ToString returns digits for it.
        writer.WriteStringValue(value.ToString().ToLowerInvariant());
    }
}

public class ServerNode
{
     /// <summary>
     /// Permissions default to true, so JSON without them deserializes as full view, edit and admin
     /// access.
     /// </summary>
     [JsonPropertyName("viewPermission")]
     public bool ViewPermission { get; set; } = true;
     [JsonPropertyName("editPermission")]
     public bool EditPermission { get; set; } = true;

     [JsonPropertyName("adminPermission")]
     public bool AdminPermission { get; set; } = true;

     public ServerNode()
     {

     }

     /// <summary>
     /// Copies each field that ToNode writes back, so a Node converted here and back keeps those
     /// values, apart from zero Attributes, which ToNode replaces.
     /// </summary>
     public ServerNode(Node node)
     {
         NodeId = node.NodeId;
         NodeType = node.NodeType;
         Name = node.Name;
         ParentDirectory = node.ParentDirectory;
         ParentNodeId = node.ParentNodeId;
         CreationTime = node.CreationTime;
         LastAccessTime = node.LastAccessTime;
         LastWriteTime = node.LastWriteTime;
         ChangeTime = node.ChangeTime;
         Size = node.Size;
         AllocationSize = node.AllocationSize;
         Attributes = node.Attributes;
         ServerTimestamp = node.ServerTimestamp;
         DriveTimestamp = node.DriveTimestamp;
         IsTemporaryFile = node.IsTemporaryFile;

         ViewPermission = node.ViewPermission;
         EditPermission = node.EditPermission;
         AdminPermission = node.AdminPermission;

         VirusScanStatus = node.VirusScanStatus;
         FileProtected = node.FileProtected;

         FileHash = node.FileHash;

         DriveId = node.DriveId;
     }

     [JsonPropertyName("nodeId")]
    public Guid NodeId { get; set; }

    [JsonPropertyName("nodeType")]
    [JsonConverter(typeof(LowerCaseEnumConverter<NodeType>))]
    public NodeType NodeType { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("parentDirectory")]
    [JsonConverter(typeof(PathDelimiterConverter))]
    public string ParentDirectory { get; set; }

    [JsonPropertyName("parentNodeId")]
    public Guid? ParentNodeId { get; set; } = null;

    /// <summary>
    /// Times missing from the JSON stay at DateTime.MinValue.
    /// </summary>
    [JsonPropertyName("creationTime")]
    public DateTime CreationTime { get; set; } = DateTime.MinValue;

    [JsonPropertyName("lastAccessTime")]
    public DateTime LastAccessTime { get; set; } = DateTime.MinValue;

    [JsonPropertyName("lastWriteTime")]
    public DateTime LastWriteTime { get; set; } = DateTime.MinValue;

    [JsonPropertyName("changeTime")]
    public DateTime ChangeTime { get; set; } = DateTime.MinValue;

    [JsonPropertyName("size")]
    public long Size { get; set; }

    [JsonPropertyName("allocationSize")]
    public long AllocationSize { get; set; }

    [JsonPropertyName("attributes")]
    public FileAttributes Attributes { get; set; }

    [JsonPropertyName("serverTimestamp")]
    public DateTime? ServerTimestamp { get; set; }

    [JsonPropertyName("driveTimestamp")]
    public long DriveTimestamp { get; set; } = 0;

    [JsonPropertyName("isTemporaryFile")]
    public bool IsTemporaryFile { get; set; } = false;

    [JsonPropertyName("virusScanStatus")]
    public VirusScanStatus VirusScanStatus { get; set; }

    [JsonPropertyName("fileProtected")]
    public FileProtectedStatus FileProtected { get; set; }

    /// <summary>
    /// Serialized under the key "hash", unlike the property name.
    /// </summary>
    [JsonPropertyName("hash")] public string FileHash { get; set; }

    [JsonPropertyName("driveId")]
    public Guid? DriveId { get; set; }

    /// <summary>
    /// Builds a new Node by plain assignment of every property; only Attributes is changed on the
    /// way, through SetDefaultAttributes when it is zero.
    /// </summary>
    public Node ToNode()
    {
        return new Node
        {
            NodeId = NodeId,
            NodeType = NodeType,
            Name = Name,
            ParentDirectory = ParentDirectory,
            ParentNodeId = ParentNodeId,
            CreationTime = CreationTime,
            LastAccessTime = LastAccessTime,
            LastWriteTime = LastWriteTime,
            ChangeTime = ChangeTime,
            Size = Size,
            AllocationSize = AllocationSize,
            Attributes = Attributes == 0 ? SetDefaultAttributes(NodeType) : Attributes,
            ServerTimestamp = ServerTimestamp,
            DriveTimestamp = DriveTimestamp,
            IsTemporaryFile = IsTemporaryFile,
            ViewPermission = ViewPermission,
            EditPermission = EditPermission,
            AdminPermission = AdminPermission,
            VirusScanStatus = VirusScanStatus,
            FileProtected = FileProtected,
            FileHash = FileHash,
            DriveId = DriveId,
        };
    }

    private FileAttributes SetDefaultAttributes(NodeType nodeType)
    {
        // Unknown and Base map to Directory and every other type to Normal; for example a Base
        // node arriving with attributes 0 becomes a Directory.
        var nodeAttribute = nodeType == NodeType.Unknown || nodeType == NodeType.Base ? FileAttributes.Directory : FileAttributes.Normal;
        return nodeAttribute;
    }
}
