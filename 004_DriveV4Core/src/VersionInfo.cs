/*
 * Shapes the JSON version record used by update checks: latest and minimum versions plus
 * per-architecture installer URLs, which default to empty strings rather than null.
 */
using System.Text.Json.Serialization;

namespace DriveV4.Core;

//--------------------------------------
// バージョン情報
//--------------------------------------
public class VersionInfo : BindableBase
{
    [JsonPropertyName("version")]
    public Version? Version { get; set; }

    [JsonPropertyName("minimumVersion")]
    public Version? MinimumVersion { get; set; }

    [JsonPropertyName("moduleUrl")]
    public ModuleUrl ModuleUrl { get; set; } = new();
}

public class ModuleUrl
{
    [JsonPropertyName("x64")]
    public string X64 { get; set; } = "";

    [JsonPropertyName("arm64")]
    public string Arm64 { get; set; } = "";
}
