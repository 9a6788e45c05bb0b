// Stands in for the cloud drive's HTTP API: the records it keeps in memory (users, devices,
// sessions, nodes, uploads, logs, the installer version). JSON names are those the core reads.
using System.Text.Json.Serialization;

namespace DriveApiServer;

public class User
{
    public long Id { get; set; }
    public string Domain { get; set; } = "";
    public string LoginId { get; set; } = "";
    public string Password { get; set; } = "";
    /// <summary>Disk size in GiB, as the login answer's "size" gives it.</summary>
    public long Size { get; set; } = 100;
    public int MaxFolderDepth { get; set; } = 10;
    /// <summary>Status of a device the server doesn't know (no or unknown X-Device-Token):
    /// null or "approved", "not_registered", "pending", "rejected", "stopped".</summary>
    public string? DeviceStatus { get; set; }
    public string? RejectionReason { get; set; }
    /// <summary>Base32 TOTP secret; with it or with recovery codes, login asks for a second factor.</summary>
    public string? TotpSecret { get; set; }
    public List<string> RecoveryCodes { get; set; } = [];
}

/// <summary>A device registered through a device application; an administrator (or test) sets Status.</summary>
public class Device
{
    public string Token { get; set; } = "";
    public User User { get; set; } = null!;
    public string Status { get; set; } = "pending";
    public string? Message { get; set; }
    public string? RejectionReason { get; set; }
}

public class Session
{
    public User User { get; set; } = null!;
    public string AccessToken { get; set; } = "";
    public string RefreshToken { get; set; } = "";
    public DateTime AccessExpires { get; set; }
    public DateTime RefreshExpires { get; set; }
}

public record Protection(long UserId, string UserName);

public record ModuleUrl(string X64, string Arm64);

public record VersionInfo(string Version, string? MinimumVersion, ModuleUrl ModuleUrl);

/// <summary>A node as the API sends it (ServerNode); ParentDirectory is '/'-separated, root "/".</summary>
public class Node
{
    string _nodeType = "file";

    public bool ViewPermission { get; set; } = true;
    public bool EditPermission { get; set; } = true;
    public bool AdminPermission { get; set; } = true;
    public Guid NodeId { get; set; }
    /// <summary>"folder", "file", "shortcut" or "base" (top-level folders).</summary>
    public string NodeType { get => _nodeType; set => _nodeType = value.ToLowerInvariant(); }
    public string Name { get; set; } = "";
    public string? ParentDirectory { get; set; } = "/";
    public Guid? ParentNodeId { get; set; }
    public DateTime CreationTime { get; set; }
    public DateTime LastAccessTime { get; set; }
    public DateTime LastWriteTime { get; set; }
    public DateTime ChangeTime { get; set; }
    public long Size { get; set; }
    public long AllocationSize { get; set; }
    public int Attributes { get; set; }
    public DateTime? ServerTimestamp { get; set; }
    public long DriveTimestamp { get; set; }
    public bool IsTemporaryFile { get; set; }
    public int VirusScanStatus { get; set; }
    public Protection? FileProtected { get; set; }
    /// <summary>CRC-32 of Content, lower-case big-endian hex.</summary>
    public string? Hash { get; set; }
    public Guid? DriveId { get; set; }

    [JsonIgnore] public string Domain { get; set; } = "";
    [JsonIgnore] public byte[]? Content { get; set; }
    /// <summary>User id and drive id of the last change, so a client's own later change is no conflict.</summary>
    [JsonIgnore] public string? ChangedBy { get; set; }
    [JsonIgnore] public string FullPath => (ParentDirectory is null or "/" ? "/" : ParentDirectory + "/") + Name;
    [JsonIgnore] public bool IsFolder => NodeType is "folder" or "base";

    public Node Copy() => (Node)MemberwiseClone();
}

/// <summary>An upload in numbered chunks (1-based, chunkTotal of them), for node contents and logs.</summary>
public class Chunked
{
    public string Id { get; set; } = "";
    public int Total { get; set; }
    public SortedDictionary<int, byte[]> Chunks { get; } = [];

    /// <summary>The joined bytes, empty for no chunk, null while chunks are missing.</summary>
    public byte[]? Join() => Chunks.Count == 0 ? [] : Chunks.Count == Total ? Chunks.Values.SelectMany(x => x).ToArray() : null;
}

public class Upload : Chunked
{
    public User User { get; set; } = null!;
    public Node Node { get; set; } = null!;
    /// <summary>Set when a later modify of the same node started another upload: commit answers 410.</summary>
    public bool Superseded { get; set; }
}

public class LogUpload : Chunked
{
    public string? Domain { get; set; }
    public string? LoginId { get; set; }
    public DateTime Date { get; set; }
    /// <summary>"open", "committed" or "cancelled".</summary>
    public string State { get; set; } = "open";
    public byte[]? Bytes { get; set; }
}

/// <summary>The file given with --users.</summary>
public class UsersFile
{
    public string? ApiKey { get; set; }
    public VersionInfo? Version { get; set; }
    public List<User> Users { get; set; } = [];
    /// <summary>Top-level (base) folders per domain.</summary>
    public Dictionary<string, string[]> Folders { get; set; } = [];
}
