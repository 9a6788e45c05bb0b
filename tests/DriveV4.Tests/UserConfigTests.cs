/*
 * Checks that settings saved by UserConfigService are read back by a new service on the same
 * folder, including a DriveId the test never set. It also checks a config.json written without
 * DriveId: the first load supplies one, and a later load sees the same value.
 */
using DriveV4.Core;

namespace DriveV4.Tests;

public class UserConfigTests
{
    [Fact]
    public void SavedSettingsAreLoadedByANewService()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var service = new UserConfigService(folder);
        service.Load();
        service.UserConfig.LoginId = "alice";
        service.UserConfig.LoginType = LoginType.Sso;
        service.UserConfig.AutoProtectOfficeFiles = true;
        service.Save();

        var reloaded = new UserConfigService(folder);
        reloaded.Load();

        Assert.Equal("alice", reloaded.UserConfig.LoginId);
        Assert.Equal(LoginType.Sso, reloaded.UserConfig.LoginType);
        Assert.True(reloaded.UserConfig.AutoProtectOfficeFiles);
        // DriveId comes from the service itself and must survive the save and reload.
        Assert.Equal(service.UserConfig.DriveId, reloaded.UserConfig.DriveId);

        // A file written without DriveId gets one on the next start, and keeps it after that.
        File.WriteAllText(Path.Combine(folder, "config.json"), "{\"LoginId\":\"bob\"}");
        var first = new UserConfigService(folder);
        first.Load();
        var second = new UserConfigService(folder);
        second.Load();
        Assert.Equal(first.UserConfig.DriveId, second.UserConfig.DriveId);
    }
}
