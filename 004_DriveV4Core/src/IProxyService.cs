/*
 * Holds a ProxyConfig with its ConfigPath, loads and saves it, and returns an IWebProxy or null.
 */
using System.Net;

namespace DriveV4.Core;

public interface IProxyService
{
    ProxyConfig ProxyConfig { get; set; }
    
    string ConfigPath { get; }

    void Load();

    void Save();

    IWebProxy? GetProxy();
}
