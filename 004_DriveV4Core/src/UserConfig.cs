/*
 * User settings that UserConfigService writes as JSON: each property stores its private field
 * through SetProperty from BindableBase, and the field initializers are the values a new or partly
 * missing config gets. Nullable numbers stay null unless set, except PurgeHours and MaxCacheSize,
 * which are overwritten on every save.
 */
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace DriveV4.Core;

public class UserConfig : BindableBase
{
    private bool logVerbose;

    public bool LogVerbose
    {
        get { return this.logVerbose; }
        set { this.SetProperty(ref logVerbose, value); }
    }

    private bool startAtWindowsLogon;

    public bool StartAtWindowsLogon
    {
        get { return this.startAtWindowsLogon; }
        set { this.SetProperty(ref startAtWindowsLogon, value); }
    }

    /// <summary>
    /// True by default, unlike the other flags, which start false.
    /// </summary>
    private bool openWindowOnStartup = true;

    public bool OpenWindowOnStartup
    {
        get { return this.openWindowOnStartup; }
        set { this.SetProperty(ref openWindowOnStartup, value); }
    }

    private bool openExplorerOnMount;

    public bool OpenExplorerOnMount
    {
        get { return this.openExplorerOnMount; }
        set { this.SetProperty(ref openExplorerOnMount, value); }
    }

    private bool autoLogin;

    public bool AutoLogin
    {
        get { return this.autoLogin; }
        set { this.SetProperty(ref autoLogin, value); }
    }

    private bool keepLoginInfo;

    public bool KeepLoginInfo
    {
        get { return this.keepLoginInfo; }
        set { this.SetProperty(ref keepLoginInfo, value); }
    }

    private string? company;

    public string? Company
    {
        get { return company; }
        set { this.SetProperty(ref company, value); }
    }

    private string? loginId;

    public string? LoginId
    {
        get { return loginId; }
        set { this.SetProperty(ref loginId, value); }
    }

    /// <summary>
    /// UserConfigService.Save sets this to 240 and MaxCacheSize to 10000 before writing, so values
    /// edited in the file do not survive a save.
    /// </summary>
    private int? purgeHours;

    public int? PurgeHours
    {
        get { return this.purgeHours; }
        set { this.SetProperty(ref purgeHours, value); }
    }

    private int? maxCacheSize;

    public int? MaxCacheSize
    {
        get { return this.maxCacheSize; }
        set { this.SetProperty(ref maxCacheSize, value); }
    }

    /// <summary>
    /// Culture name, ja-JP unless the config sets another.
    /// </summary>
    private string language = "ja-JP";

    public string Language
    {
        get { return this.language; }
        set { this.SetProperty(ref language, value); }
    }


    private long? diskSize;

    public long? DiskSize
    {
        get { return this.diskSize; }
        set { this.SetProperty(ref diskSize, value); }
    }

    /// <summary>
    /// Defaults to Basic (0); saved as the name Basic or Sso because the service adds
    /// JsonStringEnumConverter.
    /// </summary>
    private LoginType loginType;
    public LoginType LoginType
    {
        get { return this.loginType; }
        set { this.SetProperty(ref loginType, value); }
    }

    /// <summary>
    /// Each new instance gets its own time-ordered version 7 Guid; the deserializer constructs an
    /// instance too, so a file without DriveId yields a different id on every load until it is
    /// saved.
    /// </summary>
    private Guid? driveId = Guid.CreateVersion7();
    public Guid? DriveId
    {
        get { return this.driveId; }
        set { this.SetProperty(ref driveId, value); }
    }

    /// <summary>
    /// Defaults to 10; IFileSystem.StartAsync takes a maxFolderDepth of the same type.
    /// </summary>
    private int maxFolderDepth = 10;

    public int MaxFolderDepth
    {
        get { return this.maxFolderDepth; }
        set { this.SetProperty(ref maxFolderDepth, value); }
    }

    private bool autoProtectOfficeFiles = false;
    public bool AutoProtectOfficeFiles
    {
        get { return this.autoProtectOfficeFiles; }
        set { this.SetProperty(ref autoProtectOfficeFiles, value); }
    }

}
