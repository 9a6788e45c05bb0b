/*
 * Holds the app-wide login, mount and UI state that views bind to, and orders the start and stop
 * of the file system, node synchronizer and drive mount. LoggedIn sets the domain, login id and
 * IsLoggedIn. MountDriveAsync then starts the file system before the synchronizer, waits for the
 * drive letter to be free, and mounts only if the user is still logged in and not logging out. An
 * explicit logout and an API 401 event both end in LoggedOut and UnmountDriveAsync.
 * _unauthorizedLock and _isLoggingOut keep a 401 from starting a second logout while one is
 * already running.
 */
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using DriveV4.Core;
using DriveV4.Services;
using MessagePipe;
using ObservableCollections;

namespace DriveV4.Models;

public class ApplicationState : BindableBase
{
    private readonly IAuthService _authService;
    private readonly Drive _drive;
    private readonly DriveEnvironments _driveEnvironments;
    private readonly IFileSystem _fileSystem;
    private readonly INodeSynchronizer _nodeSynchronizer;
    private readonly TimeProvider _timeProvider;
    private readonly NotificationService _notificationService;
    private readonly ToastService _toastService;
    private readonly IUserConfigService _userConfigService;
    /// <summary>
    /// Makes the IsLoggedIn check and the LoggedOut call in OnApiUnauthorized atomic with respect
    /// to the flag set in LogoutAsync.
    /// </summary>
    private readonly object _unauthorizedLock = new();

    /// <summary>
    /// Volatile because it is reset outside the lock in LogoutAsync and read without the lock in
    /// MountDriveAsync.
    /// </summary>
    private volatile bool _isLoggingOut;

    public ApplicationState(
        IAuthService authService,
        Drive drive,
        DriveEnvironments driveEnvironments,
        IFileSystem fileSystem,
        INodeSynchronizer nodeSynchronizer,
        TimeProvider timeProvider,
        NotificationService notificationService,
        ToastService toastService,
        IUserConfigService userConfigService,
        IAsyncSubscriber<ApiUnauthorizedEvent> apiUnauthorizedSubscriber)
    {
        _authService = authService;
        _drive = drive;
        _driveEnvironments = driveEnvironments;
        _fileSystem = fileSystem;
        _nodeSynchronizer = nodeSynchronizer;
        _timeProvider = timeProvider;
        _notificationService = notificationService;
        _toastService = toastService;
        _userConfigService = userConfigService;

        // A 401 from the API forces a logout. The state lives as long as the app, so the
        // subscription is never ended.
        apiUnauthorizedSubscriber.Subscribe(OnApiUnauthorized);
    }

    /// <summary>
    /// Language codes mapped to display names; Language replaces any code that is not a key here
    /// with ja-JP.
    /// </summary>
    public Dictionary<string, string> Languages = new()
    {
        ["en-US"] = "English",
        ["ja-JP"] = "日本語"
    };

    private Microsoft.UI.Xaml.Controls.NavigationViewItem _currentPage = null!;
    public Microsoft.UI.Xaml.Controls.NavigationViewItem CurrentPage
    {
        get => _currentPage;
        set => SetProperty(ref _currentPage, value);
    }

    private bool _isLoggedIn;
    public bool IsLoggedIn
    {
        get => _isLoggedIn;
        set => SetProperty(ref _isLoggedIn, value);
    }

    private bool _isHealth;
    public bool IsHealth
    {
        get => _isHealth;
        set => SetProperty(ref _isHealth, value);
    }

    private string? _currentDomain;
    public string? CurrentDomain
    {
        get => _currentDomain;
        set => SetProperty(ref _currentDomain, value);
    }

    private string? _currentLoginId;
    public string? CurrentLoginId
    {
        get => _currentLoginId;
        set
        {
            // The login id also becomes the user folder, set before the change notification, so
            // handlers see the new folder; clearing the login clears the folder.
            _driveEnvironments.UserFolder = value;
            SetProperty(ref _currentLoginId, value);
        }
    }

    private bool _developerMode = false;
    public bool DeveloperMode
    {
        get => _developerMode;
        set => SetProperty(ref _developerMode, value);
    }

    public string DriveLetter => _drive.DriveLetter;

    private string _splashStatusText = null!;
    public string SplashStatusText
    {
        get => _splashStatusText;
        set => SetProperty(ref _splashStatusText, value);
    }

    private bool _waiting;
    public bool Waiting
    {
        get => _waiting;
        set => SetProperty(ref _waiting, value);
    }

    private string? _waitingText;
    public string? WaitingText
    {
        get => _waitingText;
        set => SetProperty(ref _waitingText, value);
    }

    private bool _isMountProcessing;
    public bool IsMountProcessing
    {
        get => _isMountProcessing;
        set => SetProperty(ref _isMountProcessing, value);
    }

    private bool _isLoginProcessing;
    public bool IsLoginProcessing
    {
        get => _isLoginProcessing;
        set => SetProperty(ref _isLoginProcessing, value);
    }

    public Architecture Architecture => RuntimeInformation.ProcessArchitecture;

    private string _language = null!;
    public string Language
    {
        get => _language;
        set
        {
            // A null or unknown code matches no key, so it is replaced before it is stored and
            // applied.
            if (Languages.All(x => x.Key != value))
                value = "ja-JP";

            SetProperty(ref _language, value);
            LocalizeHelper.SetLanguage(value);

            // The whole list is replaced after the language is applied, so every label is read in
            // the new language. NavigateToNotification depends on Notifications staying at index
            // 2.
            MenuItems =
            [
                new() { Content = LocalizeHelper.GetLocalizedString("UI_Dashboard"), Tag = "Dashboard" },
                new() { Content = LocalizeHelper.GetLocalizedString("UI_Uploads"), Tag = "Uploads%login" },
                new() { Content = LocalizeHelper.GetLocalizedString("UI_Notifications"), Tag = "Notifications%login" },
                new() { Content = LocalizeHelper.GetLocalizedString("UI_Settings"), Tag = "Settings" },
                new() { Content = LocalizeHelper.GetLocalizedString("UI_DeveloperTools"), Tag = "DeveloperTools%dev" }
            ];
        }
    }

    /// <summary>
    /// Stays empty until Language is first set.
    /// </summary>
    public ObservableList<Microsoft.UI.Xaml.Controls.NavigationViewItem> MenuItems { get; private set; } = [];

    public async Task MountDriveAsync(long diskSize, int maxFolderDepth, bool skipSync = false)
    {
        try
        {
            // Cleared in finally, so the flag also drops when a start step throws.
            IsMountProcessing = true;

            // Node operations must use FileSystem, so start FileSystem first.
            await _fileSystem.StartAsync(diskSize, maxFolderDepth);
            await _nodeSynchronizer.StartAsync(skipSync);

            _fileSystem.RecoverUnsentNodes();

            await DriveLetterWaiter.WaitForReleaseAsync(() => Drive.IsDriveLetterInUse(_drive.DriveLetter), _timeProvider);

            // Need to check because it can be reset
            if (!IsLoggedIn || _isLoggingOut)
            {
                // Logout may have happened during the wait, so the synchronizer and file system
                // that were just started are stopped instead of being left running without a
                // mount.
                await StopSyncAsync();
                return;
            }

            // Mount runs on a pool thread instead of the caller's thread.
            await Task.Run(() => _drive.Mount(_drive.DriveLetter));
        }
        finally
        {
            IsMountProcessing = false;
        }
    }

    public async Task UnmountDriveAsync()
    {
        if (!_drive.IsMounted) // Check status to avoid many toasts
            return;

        _fileSystem.SuspendAutoProtection();
        // The drive is unmounted before syncing stops, which is the reverse of the start order in
        // MountDriveAsync.
        await Task.Run(_drive.Unmount);
        await StopSyncAsync();
    }

    private async Task StopSyncAsync()
    {
        try
        {
            // If this throws, the finally still stops the file system and the exception still
            // propagates.
            await _nodeSynchronizer.StopAsync();
        }
        finally
        {
            // Node operations must use FileSystem, so stop FileSystem last.
            await _fileSystem.StopAsync();
        }
    }

    /// <summary>
    /// CurrentLoginId is set before IsLoggedIn, so the user folder is already in place when
    /// IsLoggedIn listeners react.
    /// </summary>
    public void LoggedIn(string domain, string loginId)
    {
        CurrentDomain = domain;
        CurrentLoginId = loginId;
        IsLoggedIn = true;
    }

    public async Task LogoutAsync(CancellationToken cancellationToken = default)
    {
        lock (_unauthorizedLock)
        {
            // Once this is set, a concurrent 401 event returns without logging out a second time.
            _isLoggingOut = true;
        }

        try
        {
            await _toastService.RemoveAllProgressToastsAsync();

            // Do not throw here to not interfere with logout process.
            Exception? catched = null;
            try
            {
                await UnmountDriveAsync();
            }
            catch (Exception e)
            {
                catched = e;
            }

            // With AutoLogin on, the auth service logout call is skipped.
            if (!_userConfigService.UserConfig.AutoLogin)
                await _authService.LogoutAsync(cancellationToken);

            // An unmount error is rethrown with its original stack only after the auth logout. In
            // that case saved login info is kept and LoggedOut is not called.
            if (catched is not null)
                ExceptionDispatchInfo.Capture(catched).Throw();

            if (!_userConfigService.UserConfig.KeepLoginInfo)
            {
                _userConfigService.UserConfig.Company = null;
                _userConfigService.UserConfig.LoginId = null;
            }

            LoggedOut();
        }
        finally
        {
            // Reset even on failure, so later 401 events and mount checks are not blocked for
            // good.
            _isLoggingOut = false;
        }
    }

    /// <summary>
    /// Clears the login state, which also clears the user folder, and always sends a notification,
    /// using a default message when none is given.
    /// </summary>
    public void LoggedOut(string? notifyMessage = null, string? attributeText = null)
    {
        CurrentDomain = null;
        CurrentLoginId = null;
        IsLoggedIn = false;
        _notificationService.Notify(notifyMessage ?? "ログアウトしました", attributeText);
    }

    public void NavigateToNotification()
    {
        // Fails if Language was never set, because MenuItems is still empty.
        CurrentPage = MenuItems[2];
    }

    /// <summary>
    /// Concurrent 401 events are serialized by the lock. Only the first sees IsLoggedIn true; the
    /// later ones return. Unmounting runs after the lock is released because it awaits.
    /// </summary>
    private async ValueTask OnApiUnauthorized(ApiUnauthorizedEvent _, CancellationToken __)
    {
        lock (_unauthorizedLock)
        {
            if (!IsLoggedIn || _isLoggingOut )
                return;

            LoggedOut("認証エラーが発生しました。", "再度ログインしてください。");
        }

        await UnmountDriveAsync();
    }
}
