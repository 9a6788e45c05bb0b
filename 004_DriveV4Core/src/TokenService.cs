/*
 * Keeps the sign-in Token in a file under the app data folder and the device token in the
 * credential store. The file holds the MemoryPack-serialized Token, protected with ProtectedData
 * under the current-user scope (the default enum value) and stored as base64. Load reverses these
 * steps; Save writes the file and also the device token if one is set.
 */
using System.Security.Cryptography;
using MemoryPack;
using System.Buffers;

namespace DriveV4.Core;

public class TokenService : ITokenService
{
    public Token Token { get; private set; }
    public string TokenPath { get; }
    public string? DeviceToken { get; private set; }

    // 凭据目标名
    public const string DefaultCredentialTarget = "SecureSambaDrive";
    private readonly string _credentialTarget;


    public TokenService(
        DriveEnvironments environments,
        string credentialTarget = DefaultCredentialTarget
    )
    {
        _credentialTarget = credentialTarget;
        Token = new Token();
        TokenPath = Path.Combine(environments.AppDataFolder, "token");
    }

    public void Load()
    {
        // 1) DeviceToken：从凭据读取
        LoadDeviceToken();

        // 2) 普通 token：从文件加载
        if (!File.Exists(TokenPath))
        {
            return;
        }

        var base64 = File.ReadAllText(TokenPath);
        var protectedBytes = Convert.FromBase64String(base64);

        // A corrupt file, or one protected by another Windows user, throws here; Load does not
        // catch it.
        var plainBytes = ProtectedData.Unprotect(protectedBytes, optionalEntropy: null, scope: default);
        var token = MemoryPackSerializer.Deserialize<Token>(plainBytes);
        // A null deserialization result falls back to an empty Token.
        Token = token ?? new Token();
    }

    /// <summary>
    /// 从凭据取出 DeviceToken
    /// </summary>
    public void LoadDeviceToken()
    {
        // A missing or blank secret leaves DeviceToken as it was.
        if (CredentialHelper.TryReadCredential(_credentialTarget, out var secret) && !string.IsNullOrWhiteSpace(secret))
        {
            DeviceToken = secret;
        }
    }


    public void Save()
    {
        var bytes = MemoryPackSerializer.Serialize(Token);
        var protectedBytes = ProtectedData.Protect(bytes, optionalEntropy: null, scope: default);
        var base64 = Convert.ToBase64String(protectedBytes);
        File.WriteAllText(TokenPath, base64);

        // 保存 DeviceToken 到凭据
        if (DeviceToken is not null)
        {
            CredentialHelper.WriteCredential(_credentialTarget, DeviceToken);
        }
    }

    public void SaveDeviceToken(string deviceToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(deviceToken);
        DeviceToken = deviceToken;
        CredentialHelper.WriteCredential(_credentialTarget, deviceToken);
    }


    /// <summary>
    /// Immediately overwrites the stored file with the empty token; the device token is kept and
    /// rewritten if set.
    /// </summary>
    public void ResetToken()
    {
        Token = new Token();

        Save();
    }
}
