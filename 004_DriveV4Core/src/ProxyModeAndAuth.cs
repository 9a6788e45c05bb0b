/*
 * Proxy mode and authentication scheme; None is 0, the default, for both.
 */
namespace DriveV4.Core;

public enum ProxyMode
{
    None = default,
    SystemWeb,
    Manual,
}

public enum ProxyAuth
{
    None = default,
    Basic,
    Digest,
    Ntlm,
}
