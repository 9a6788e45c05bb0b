/*
 * Exposes the current UserConfig with Load and Save; UserConfigService implements it.
 */
namespace DriveV4.Core;

public interface IUserConfigService
{
    UserConfig UserConfig { get; }

    string? DataFolder { get; }

    string ConfigPath { get; }

    void Load();

    void Save();
}
