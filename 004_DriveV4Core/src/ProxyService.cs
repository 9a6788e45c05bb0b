/*
 * Stores proxy settings in a "proxy" file under the app data folder and builds an IWebProxy from
 * them. The constructor loads the file at once. Load reads base64 text, removes DPAPI protection
 * for the current user, and deserializes the bytes with MemoryPack. Save does the same steps in
 * reverse. GetProxy picks the system proxy or a manual host based on ProxyMode. When ProxyAuth is
 * not None, it attaches the configured user ID and password.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using MemoryPack;

namespace DriveV4.Core;

public class ProxyService : IProxyService {
    private readonly IApiSettings _apiSettings;

    public ProxyConfig ProxyConfig { get; set; } = new();

    public ProxyService(IApiSettings apiSettings, DriveEnvironments driveEnvironments) {
        _apiSettings = apiSettings;
        ConfigPath = Path.Combine(driveEnvironments.AppDataFolder, "proxy");
        Load();
    }

    public void Load() {
        if (!File.Exists(ConfigPath)) return;
        // The file must hold base64 text of bytes protected for the current user, so only the
        // Windows account that saved it can read it back.
        var dataBytes = ProtectedData.Unprotect(Convert.FromBase64String(File.ReadAllText(ConfigPath)), null, DataProtectionScope.CurrentUser);
        try {
            var config = MemoryPackSerializer.Deserialize<ProxyConfig>(dataBytes);
            ProxyConfig = config ?? new ProxyConfig();
        }
        catch (MemoryPackSerializationException) {
            File.Delete(ConfigPath);
            ProxyConfig = new ProxyConfig();
        }
    }

    public void Save() {
        var bytes = MemoryPackSerializer.Serialize(ProxyConfig);
        var data = Convert.ToBase64String(ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser));
        File.WriteAllText(ConfigPath, data);
    }

    public IWebProxy? GetProxy() {
        IWebProxy? proxy;
        switch (ProxyConfig.ProxyMode) {
            case ProxyMode.SystemWeb:
                proxy = WebRequest.GetSystemWebProxy();
                // Credentials are keyed to the proxy URI that the system proxy picks for the API
                // base address.
                var apiUri = proxy.GetProxy(new Uri(_apiSettings.BaseAddress));
                if (ProxyConfig.ProxyAuth != ProxyAuth.None) proxy.Credentials = GetProxyAuthCache(apiUri);
                break;

            case ProxyMode.Manual:
                if (string.IsNullOrEmpty(ProxyConfig.Host)) return null;
                if (!Uri.TryCreate(ProxyConfig.Host, UriKind.RelativeOrAbsolute, out var hostUri)) return null;
                proxy = new WebProxy(hostUri) { BypassProxyOnLocal = false, UseDefaultCredentials = true };
                if (ProxyConfig.ProxyAuth != ProxyAuth.None) proxy.Credentials = GetProxyAuthCache(hostUri);
                break;

            default:
                return null;
        }

        return proxy;
    }

    public string ConfigPath { get; }

    private CredentialCache GetProxyAuthCache(Uri? proxyUri) {
        var cache = new CredentialCache();
        if (proxyUri == null) return cache;

        var credential = new NetworkCredential(ProxyConfig.UserId, ProxyConfig.Password);
        // The ProxyAuth member's name is passed as the authentication scheme string, so each
        // member name must be a valid scheme.
        cache.Add(proxyUri, ProxyConfig.ProxyAuth.ToString(), credential);
        return cache;
    }
}
