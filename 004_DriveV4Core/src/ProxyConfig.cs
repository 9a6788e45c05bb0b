/*
 * Holds proxy settings that MemoryPack can serialize, with value equality over all five properties
 * and a Clone that copies them into a new instance.
 */
using MemoryPack;
using System;
using ZLogger;

namespace DriveV4.Core;

/// <summary>
/// Proxy settings.
/// </summary>
[MemoryPackable]
public partial class ProxyConfig : IEquatable<ProxyConfig>
{
    public ProxyMode ProxyMode { get; set; }
    public string Host { get; set; } = "";
    public ProxyAuth ProxyAuth { get; set; }
    public string UserId { get; set; } = "";
    public string Password { get; set; } = "";

    public bool Equals(ProxyConfig? other)
    {
        if (other is null)
        {
            return false;
        }

        // The same instance counts as equal at once; otherwise every property, password included,
        // must match for two configs to be equal.
        if (ReferenceEquals(this, other))
        {
            return true;
        }

        return ProxyMode == other.ProxyMode &&
               Host == other.Host &&
               ProxyAuth == other.ProxyAuth &&
               UserId == other.UserId &&
               Password == other.Password;
    }

    public ProxyConfig Clone() => new()
    {
        ProxyMode = ProxyMode,
        Host = Host,
        ProxyAuth = ProxyAuth,
        UserId = UserId,
        Password = Password,
    };
}
