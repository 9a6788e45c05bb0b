/*
 * Loads and saves UserConfig as indented JSON at config.json in the data folder, with enums as
 * strings. Load assigns a new UserConfig object on every path, so references taken before Load
 * keep the old object.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DriveV4.Core;

public enum LoginType
{
    Basic = 0,
    Sso = 1,
}

public class UserConfigService : IUserConfigService
{
    public UserConfig UserConfig
    {
        get;
        private set;
    }

    public UserConfigService(string dataFolder)
    {
        UserConfig = new UserConfig();

        DataFolder = dataFolder;

        ConfigPath = Path.Combine(dataFolder, "config.json");
    }

    public void Load()
    {
        // A missing file or a JSON null both give defaults that are written back at once;
        // malformed JSON throws from Deserialize and is not caught here.
        if (!File.Exists(ConfigPath))
        {
            this.UserConfig = new UserConfig();
            Save();

            return;
        }

        var json = File.ReadAllText(ConfigPath);

        var options = new JsonSerializerOptions();
        options.Converters.Add(new JsonStringEnumConverter());

        var value = JsonSerializer.Deserialize<UserConfig>(json, options);
        if (value == null)
        {
            this.UserConfig = new UserConfig();
            Save();
            return;
        }

        this.UserConfig = value;

        // An explicit null DriveId gets a new Guid. If the key is absent, each deserialization
        // builds a fresh default Guid, so reparsing the same JSON gives a different id and Save
        // persists the one in use; a stored id reparses equal and nothing is written.
        if (this.UserConfig.DriveId == null)
        {
            this.UserConfig.DriveId = Guid.CreateVersion7();
            Save();
        }
        else if (JsonSerializer.Deserialize<UserConfig>(json, options)?.DriveId != this.UserConfig.DriveId)
        {
            Save();
        }
    }

    public void Save()
    {
        var options = new JsonSerializerOptions();
        options.WriteIndented = true;
        options.Converters.Add(new JsonStringEnumConverter());

        UserConfig.PurgeHours = 240;
        UserConfig.MaxCacheSize = 10000;

        var json = JsonSerializer.Serialize(this.UserConfig, options);
        File.WriteAllText(ConfigPath, json);
    }

    public string DataFolder
    {
        get;
    }

    public string ConfigPath
    {
        get; set;
    }
}
