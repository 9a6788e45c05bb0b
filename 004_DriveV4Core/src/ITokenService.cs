/*
 * Keeps an optional Token and a device token, loaded and saved separately; TokenPath gives its
 * path.
 */
namespace DriveV4.Core;

public interface ITokenService
{
    Token? Token { get; }

    string TokenPath { get; }

    string DeviceToken { get; }

    void Load();

    void LoadDeviceToken();

    void Save();

    void ResetToken();

    void SaveDeviceToken(string deviceToken);
}
