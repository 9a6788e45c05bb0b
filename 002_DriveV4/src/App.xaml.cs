/*
 * Starts and runs the desktop application. The constructor reads command-line flags, builds the
 * dependency-injection container, and hooks the crash, unhandled-exception and session-switch
 * handlers. OnLaunched then runs a splash-screen startup: health check, tray icon, main window,
 * notifications, shell integration, update check, log archiving, cache cleanup and login restore,
 * in that order. Every service comes from the container built by ConfigureServices, so the
 * constructor must finish before any GetService call. Session lock and unlock events log the user
 * out or restore login, one at a time through a single-slot semaphore. Dialog flows show the
 * window and afterwards restore its hidden or minimized state, and the update path unmounts the
 * drive before starting an installer.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using DriveV4.Converters;
using DriveV4.Extensions;
using DriveV4.Core;
using DriveV4.Models;
using DriveV4.Services;
using DriveV4.Views;
using H.NotifyIcon;
using MessagePipe;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.Win32;
using Microsoft.Windows.AppLifecycle;
using Microsoft.Windows.AppNotifications;
using R3;
using ZLogger;

namespace DriveV4;

/// <summary>
/// <see cref="Application"/> class.
/// </summary>
public partial class App : Application
{
  /// <summary>
  /// Per-user data folder under LocalApplicationData, named after ApplicationName;
  /// CheckEnvironments computes the same path again on its own.
  /// </summary>
  public static string AppDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationName);
  /// <summary>
  /// Folder used by the crash log and by ArchiveLogFiles. It depends on AppDataFolder being
  /// declared above it, because static field initializers run in textual order.
  /// </summary>
  public static string LogsFolder = Path.Combine(AppDataFolder, "logs");

  /// <summary>
  /// Assigned only after the container is built, so WriteCrashLog and the handlers registered
  /// before that point must not rely on it.
  /// </summary>
  private readonly ILogger _logger;
  /// <summary>
  /// Lets only one session-switch handler run at a time, so a quick lock then unlock runs logout
  /// and login restore one after the other rather than overlapping.
  /// </summary>
  private readonly SemaphoreSlim _gate = new(1, 1);
  /// <summary>
  /// Serialises appends from WriteCrashLog when several threads report unhandled exceptions at
  /// once.
  /// </summary>
  private readonly object _crashLogLock = new();
  /// <summary>
  /// Upper bound on how long the update path waits for the drive to unmount before it launches the
  /// installer anyway.
  /// </summary>
  private static readonly TimeSpan UnmountTimeoutOnUpdate = TimeSpan.FromSeconds(10);

  /// <summary>
  /// Created by InitializeDeltaSyncHaltPrompt and disposed in ExitApplication so no resync prompt
  /// appears while shutting down.
  /// </summary>
  private IDisposable? _deltaSyncHaltPromptSubscription;

  /// <summary>
  /// Gets or sets a value indicating whether if the <see cref="Window.Closed"/> can be handled.
  /// </summary>
  /// <remarks>The initial value is <see langword="true"/>.</remarks>
  public bool HandleClosedEvents { get; set; } = true;

  /// <summary>
  /// Gets the current application instance.
  /// </summary>
  public static new App Current => (App)Application.Current;

  /// <summary>
  /// Gets the tray icon instance to indicate the application is running.
  /// </summary>
  public TaskbarIcon? TrayIcon { get; private set; }

  /// <summary>
  /// Gets the <see cref="Window"/> instance to indicate the application is running.
  /// </summary>
  public Window? Window;

  /// <summary>
  /// Gets service.
  /// </summary>
  public IServiceProvider Services { get; }

  /// <summary>
  /// Assembly version, or 0.0.0 when the assembly has none. It is passed to the update check, and
  /// its first two parts go into ApiSettings.
  /// </summary>
  public Version Version { get; }

  /// <summary>
  ///  Gets the version string.
  /// </summary>
  public string VersionString { get; }

  /// <summary>
  /// Gets a value indicating whether debug mode.
  /// </summary>
  public bool DebugMode { get; }

  /// <summary>
  /// Gets a value indicating whether if logging verbose for easy investigation.
  /// </summary>
  public bool LogVerbose { get; }

  /// <summary>
  /// Gets the process name.
  /// </summary>
  public static string ApplicationName => "SecureSambaDrive";

  /// <summary>
  /// Initializes the singleton application object. This is the first line of authored code
  /// executed, and as such is the logical equivalent of main() or WinMain().
  /// </summary>
  public App(string[] args)
  {
    // Matching is case-insensitive, so --DEBUG or --Verbose also switch the flags on.
    DebugMode = args.Contains("--debug", StringComparer.OrdinalIgnoreCase);
    LogVerbose = args.Contains("--verbose", StringComparer.OrdinalIgnoreCase);

    var exe = Assembly.GetExecutingAssembly();
    Version = exe.GetName().Version ?? new Version(0, 0, 0);
    VersionString = $"ver {exe.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? $"{Version.Major}.{Version.Minor}"}";

    // Registered before the container exists, so failures inside ConfigureServices still reach the
    // crash log, which writes files directly instead of using the logger.
    AppDomain.CurrentDomain.UnhandledException += (_, e) => WriteCrashLog(e.ExceptionObject);

    // ConfigureServices reads Current.LogVerbose, so LogVerbose has to be set above before this
    // call.
    Services = ConfigureServices();

    _logger = Services.GetRequiredService<ILogger<App>>();
    _logger.ZLogInformation($"[{nameof(App)}] SecureSambaDrive ver.{VersionString}");

    _logger.ZLogInformation($"[{nameof(App)}] Initialize application");

    // Logs faulted tasks nobody awaited and marks them observed so they are not escalated further.
    TaskScheduler.UnobservedTaskException += (sender, e) =>
    {
      _logger.ZLogError(e.Exception, $"Unobserved task exception occurred.");
      e.SetObserved();
    };

    InitializeComponent();

    // Routes exceptions raised inside R3 observable pipelines to a critical log entry instead of
    // letting them go unreported.
    R3.WinUI3ProviderInitializer.SetDefaultObservableSystem(ex =>
    {
      _logger.ZLogCritical(ex, $"{ex.Message}");
    });

    UnhandledException += (_, e) =>
    {
      _logger.ZLogCritical(e.Exception, $"Unhandled exception occurred.");
      // Logged but deliberately left unhandled, so the XAML runtime still treats the exception as
      // fatal.
      e.Handled = false;
    };

    // これが無いと起動時間に遅延が発生する事があるため、UIスレッドで実行するように対処
    SystemEvents.InvokeOnEventsThread(() =>
    {
      // HandleSessionSwitchAsync catches and logs its own failures, so the event handler only
      // starts it.
      SystemEvents.SessionSwitch += (o, e) =>
      {
        _logger.ZLogDebug($"OnSessionSwitch: {e.Reason}");
        HandleSessionSwitchAsync(e);
      };
    });
  }

  /// <summary>
  /// Writes straight to a dated file so it still works if the logger was never created. The file
  /// name uses the local date while each line's timestamp is UTC. Any failure is swallowed so crash
  /// reporting cannot throw again.
  /// </summary>
  private void WriteCrashLog(object exception)
  {
    try
    {
      var now = TimeProvider.System.GetUtcNow();
      var logFile = Path.Combine(LogsFolder, $"{now.ToLocalTime():yyyy-MM-dd}_crash.log");

      // CreateDirectory is a no-op when the folder exists; both calls sit inside the lock so
      // concurrent crashes append whole lines.
      lock (_crashLogLock)
      {
        Directory.CreateDirectory(LogsFolder);
        File.AppendAllText(logFile, $"{now:yyyy-MM-dd HH:mm:ss.fff} [CRT] {VersionString} Unhandled exception: {exception}{Environment.NewLine}");
      }
    }
    catch
    {
      // ignore crash logging failures
    }
  }

  private async Task HandleSessionSwitchAsync(SessionSwitchEventArgs e)
  {
    // Uses GetService rather than GetRequiredService so a missing ApplicationState just ends the
    // handler quietly.
    var applicationState = Services.GetService<ApplicationState>();
    if (applicationState == null) return;

    _logger.ZLogDebug($"IsLoggedIn: {applicationState.IsLoggedIn}");

    // Waits for any previous session switch to finish before reading and changing login state.
    await _gate.WaitAsync();
    try
    {
      switch (e.Reason)
      {
        case SessionSwitchReason.SessionLogon:       // visible to the user
        case SessionSwitchReason.SessionUnlock:      // visible to the user
          // Restores login only when currently logged out, passing skipSync: true through to the
          // drive mount.
          if (applicationState.IsLoggedIn == false)
          {
            _logger.ZLogInformation($"Session unlocked: Restore login");
            await RestoreLoginAsync(skipSync: true);
          }
          break;

        case SessionSwitchReason.SessionLogoff:      // NOT visible to the user
        case SessionSwitchReason.SessionLock:        // NOT visible to the user
          // Logs out only when logged in, so repeated lock events do nothing.
          if (applicationState.IsLoggedIn == true)
          {
            _logger.ZLogInformation($"Session locked: Logout");
            await applicationState.LogoutAsync();
          }
          break;
      }
    }
    catch (Exception ex)
    {
      _logger.ZLogError(ex, $"[OnSessionSwitch] Failed to handle session switch.");
    }
    finally
    {
      // Released in finally so a failed logout or restore cannot block every later session event.
      _gate.Release();
    }
  }

  /// <summary>
  ///   Invoked when the application is launched.
  /// </summary>
  /// <param name="args">Details about the launch request and process.</param>
  protected override async void OnLaunched(LaunchActivatedEventArgs args)
  {
    // Runs first on the UI thread, before anything below dispatches through UiDispatcher.
    UiDispatcher.Initialize();

    var applicationState = Services.GetService<ApplicationState>() ?? throw new InvalidOperationException("ApplicationState service not found.");
    var userConfigService = Services.GetService<IUserConfigService>() ?? throw new InvalidOperationException("IUserConfigService service not found.");

    // Copies the saved language into application state before the splash window and its localized
    // texts are created.
    applicationState.Language = userConfigService.UserConfig.Language;

    var splashWindow = new SplashWindow();
    splashWindow.Activate();

    var healthCheckService = Services.GetService<IHealthCheckService>() ?? throw new InvalidOperationException("IHealthCheckService service not found.");
    // The first health check is awaited before Start and before IsHealth is read by the update
    // check and login restore.
    await healthCheckService.HealthCheckAsync();
    healthCheckService.Start();

    // InitializeWindow must run before InitializeNotification, so that
    // LaunchAndBringToForegroundIfNeeded finds a Window that already has the hide-on-close
    // handler.
    InitializeTrayIcon();

    InitializeWindow();

    InitializeNotification();

    InitializeShellIconOverlayService();

    InitializeShellMenuService();

    // Needs SynchronizationContext.Current, which exists here because OnLaunched runs on the UI
    // thread.
    InitializeDeltaSyncHaltPrompt();

    applicationState.SplashStatusText = LocalizeHelper.GetLocalizedString("Message_CheckingForUpdates");
    // Short delays give the splash a chance to render each status text.
    await Task.Delay(200);

    if (applicationState.IsHealth)
    {
      // The update check runs only when the server is healthy. Only a declined forced update
      // (ForceButCancel) stops startup. Its dialogs show on the splash.
      var dialogService = GetService<DialogService>();
      // While this flag is true, ShowWindowForDialog leaves the main window alone. It is reset
      // right after so later dialogs use the main window.
      dialogService.DialogsOnSplash = true;
      var updateAnswer = await CheckUpdateAsync(applicationState, userConfigService);
      dialogService.DialogsOnSplash = false;
      // None, Cancel and Error all let startup continue; only a declined forced update closes the
      // splash and exits.
      if (updateAnswer == UpdateAnswer.ForceButCancel)
      {
        splashWindow.Close();
        splashWindow.Dispose();

        ExitApplication();
        return;
      }
    }

    applicationState.SplashStatusText = LocalizeHelper.GetLocalizedString("Message_LoadingApplication");
    await Task.Delay(200);

    try
    {
      applicationState.SplashStatusText = LocalizeHelper.GetLocalizedString("Message_CleaningUpLogFiles");
      await Task.Delay(200);
      // Runs after the update check; a failure here is logged and startup continues.
      ArchiveLogFiles(LogsFolder);
    }
    catch (Exception ex)
    {
      _logger.ZLogError(ex, $"[OnLaunched] Failed to archive log files.");
    }

    try
    {
      var fileContentsProvider = Services.GetService<IFileContentsProvider>() ?? throw new InvalidOperationException("IFileContentsProvider service not found.");
      var driveEnvironments = Services.GetService<DriveEnvironments>() ?? throw new InvalidOperationException("DriveEnvironments service not found.");
      var logContextFactory = Services.GetService<ILogContextFactory>() ?? throw new InvalidOperationException("ILogContextFactory service not found.");

      // Collect returns null when saved data can't be read. In that case purge and trim are
      // skipped, so no cached contents are removed on uncertain information.
      var unsentNodeIds = UnsentContentsScanner.Collect(driveEnvironments, logContextFactory);
      if (unsentNodeIds != null)
      {
        applicationState.SplashStatusText = $"キャッシュを整理中...";
        await Task.Delay(200);
        await PurgeAsync(userConfigService, fileContentsProvider, unsentNodeIds);

        applicationState.SplashStatusText = $"キャッシュ容量確認中...";
        await Task.Delay(200);
        await CheckCapacityAsync(userConfigService, fileContentsProvider, unsentNodeIds);
      }
      else
      {
        _logger.ZLogWarning($"[OnLaunched] Skip cache cleanup because saved data could not be read.");
      }
      // Runs whether or not the cache cleanup ran.
      CheckAvailableDiskSpace();
    }
    catch (Exception ex)
    {
      _logger.ZLogError(ex, $"[OnLaunched] Failed to purge or check capacity.");
    }

    applicationState.SplashStatusText = $"ログイン状態を確認中...";
    await Task.Delay(200);
    try
    {
      // Startup restore uses the default skipSync: false, unlike the session-unlock path.
      await RestoreLoginAsync();
    }
    catch (Exception ex)
    {
      _logger.ZLogError(ex, $"[OnLaunched] Failed to restore login.");
    }

    splashWindow.Close();
    splashWindow.Dispose();

    applicationState.SplashStatusText = $"アプリケーションを開始します。";
    await Task.Delay(200);
  }

  /// <summary>
  /// Returns None when there is no update, Cancel or ForceButCancel when the user declines, and
  /// Error on any failure. On success it starts the installer and ends the process. Dialogs are
  /// shown in a visible window, and that window's previous state is restored in finally.
  /// </summary>
  public async Task<UpdateAnswer> CheckUpdateAsync(ApplicationState applicationState, IUserConfigService userConfigService)
  {
    var dialogService = Services.GetService<DialogService>() ?? throw new InvalidOperationException("DialogService service not found.");
    var apiClient = Services.GetService<IApiClient>() ?? throw new InvalidOperationException("IApiClient service not found.");
    var logContextFactory = Services.GetService<ILogContextFactory>() ?? throw new InvalidOperationException("ILogContextFactory service not found.");

    using var logContext = logContextFactory.Create($"{nameof(CheckUpdateAsync)}");
    // The flags are combined with |= because the window may be shown in the try and again in the
    // outer catch; finally must undo whichever happened.
    var windowWasHidden = false;
    var windowWasMinimized = false;

    try
    {
      var stopwatch = new Stopwatch();
      stopwatch.Start();
      var (result, versionInfo) = await UpdateService.CheckUpdateAsync(apiClient, Version);
      stopwatch.Stop();
      logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

      if (result == UpdateCheckResult.NoUpdates)
      {
        logContext.Builder.LogMessage("NoUpdates");
        return UpdateAnswer.None;
      }

      // The window is brought up only once an update is known to exist, so the no-update path
      // never disturbs it.
      var (wasHidden, wasMinimized) = ShowWindowForDialog();
      windowWasHidden |= wasHidden;
      windowWasMinimized |= wasMinimized;

      if (result == UpdateCheckResult.Force)
      {
        logContext.Builder.LogMessage("Force");
        // A forced update that is declined shows a second dialog saying the app cannot start, then
        // returns ForceButCancel so OnLaunched exits.
        if (await dialogService.ShowDialogAsync(LocalizeHelper.GetLocalizedString("UI_AppUpdateForce"), $"{LocalizeHelper.GetLocalizedString("Message_ForceUpdate")}(ver {versionInfo.Version.Major}.{versionInfo.Version.Minor})", LocalizeHelper.GetLocalizedString("UI_OK"), LocalizeHelper.GetLocalizedString("UI_Cancel")) == false)
        {
          logContext.Builder.LogMessage("Update cancelled by user.");
          await dialogService.ShowDialogAsync(LocalizeHelper.GetLocalizedString("UI_AppUpdateForce"), $"バージョンが低いため起動できません。", LocalizeHelper.GetLocalizedString("UI_OK"));
          return UpdateAnswer.ForceButCancel;
        }
      }
      else
      {
        logContext.Builder.LogMessage("DetectedNewerVersion");
        if (await dialogService.ShowDialogAsync(LocalizeHelper.GetLocalizedString("UI_AppUpdate"), LocalizeHelper.GetLocalizedString("Message_AppUpdate"), LocalizeHelper.GetLocalizedString("UI_OK"), LocalizeHelper.GetLocalizedString("UI_Cancel")) == false)
        {
          logContext.Builder.LogMessage("Update cancelled by user.");
          return UpdateAnswer.Cancel;
        }
      }

      try
      {
        applicationState.SplashStatusText = $"ダウンロード中...";
        // Any architecture other than Arm64 downloads the X64 module.
        var url = applicationState.Architecture == Architecture.Arm64 ? versionInfo.ModuleUrl.Arm64 : versionInfo.ModuleUrl.X64;
        logContext.Builder.LogMessage($"Downloading update from {url}");
        var installerPath = await UpdateService.DownloadAsync(url, userConfigService.DataFolder);
        logContext.Builder.LogMessage($"Update downloaded successfully.");

        // The drive is unmounted before the installer starts. The unmount task is kept even after
        // a timeout so a remount can wait for it to finish.
        var unmount = await UnmountForUpdateAsync(applicationState);
        try
        {
          UpdateService.StartInstaller(installerPath);
        }
        catch
        {
          if (unmount != null)
          {
            // After remounting, the rethrow reaches the catch below, which shows the error dialog
            // and returns Error.
            await RemountAfterFailedUpdateAsync(applicationState, userConfigService, unmount);
          }
          throw;
        }
        // The process exits as soon as the installer has started, so the installer does not run
        // alongside this instance.
        Environment.Exit(0);
        return UpdateAnswer.Updated;
      }
      catch (Exception ex)
      {
        logContext.Builder.LogException(ex);
        await dialogService.ShowDialogAsync("アップデート", $"アップデートの処理中に問題が発生したためアップデートを中断します。\r\n再度アップデート操作を行ってください。", "OK");
        return UpdateAnswer.Error;
      }
    }
    catch (Exception ex)
    {
      logContext.Builder.LogException(ex);

      // Reached when the update information or a dialog fails; the window is shown so the error
      // dialog has an owner.
      var (wasHidden, wasMinimized) = ShowWindowForDialog();
      windowWasHidden |= wasHidden;
      windowWasMinimized |= wasMinimized;

      await dialogService.ShowDialogAsync("アップデート", $"アップデート情報を取得できませんでした", "OK");
    }
    finally
    {
      // Hides the window again when the dialog had to show it, or re-minimizes it when it was
      // minimized before.
      if (windowWasHidden && Window != null)
      {
        Window.Hide(true);
      }
      else if (windowWasMinimized)
      {
        (Window?.AppWindow?.Presenter as OverlappedPresenter)?.Minimize();
      }
    }

    return UpdateAnswer.Error;
  }

  /// <summary>
  /// Returns null when the drive is not mounted or unmounting fails. Otherwise it returns the
  /// unmount task, which may still be running if the timeout passed.
  /// </summary>
  private async Task<Task?> UnmountForUpdateAsync(ApplicationState applicationState)
  {
    try
    {
      var drive = Services.GetService<Drive>() ?? throw new InvalidOperationException("Drive service not found.");
      if (!drive.IsMounted)
      {
        return null;
      }

      var unmount = applicationState.UnmountDriveAsync();
      // Example: if unmounting takes 15 seconds, WhenAny returns the 10-second delay first; a
      // warning is logged and the still-running task is returned, so the installer starts without
      // waiting.
      if (await Task.WhenAny(unmount, Task.Delay(UnmountTimeoutOnUpdate)) != unmount)
      {
        _logger.ZLogWarning($"[UnmountForUpdateAsync] Unmount did not complete in {UnmountTimeoutOnUpdate.TotalSeconds} seconds.");
        return unmount;
      }

      // Awaited so an unmount failure surfaces in the catch below and the method returns null.
      await unmount;
      return unmount;
    }
    catch (Exception ex)
    {
      _logger.ZLogError(ex, $"[UnmountForUpdateAsync] Failed to unmount before update.");
      return null;
    }
  }

  /// <summary>
  /// Waits for the earlier unmount to finish so the mount does not overlap it. It remounts only
  /// while still logged in, and a DiskSize that was never set becomes 0.
  /// </summary>
  private async Task RemountAfterFailedUpdateAsync(ApplicationState applicationState, IUserConfigService userConfigService, Task unmount)
  {
    try
    {
      await unmount;
      if (!applicationState.IsLoggedIn)
      {
        return;
      }

      await applicationState.MountDriveAsync(userConfigService.UserConfig.DiskSize.GetValueOrDefault(), userConfigService.UserConfig.MaxFolderDepth, skipSync: true);
    }
    catch (Exception ex)
    {
      _logger.ZLogError(ex, $"[RemountAfterFailedUpdateAsync] Failed to remount the drive.");
    }
  }

  /// <summary>
  /// <see cref="Window"/>が非表示なら表示して<see cref="WindowHelper.BringToForeground(Window)"/>する
  /// </summary>
  /// <returns>
  /// <see cref="Item1"/>: <see cref="Window.Visible"/> 非表示でtrue
  /// <see cref="Item2"/>: 最小化されていてtrue
  /// </returns>
  private (bool, bool) ShowWindowForDialog()
  {
    // The splash, already in front, is the owner of the dialogs during start.
    if (GetService<DialogService>().DialogsOnSplash) return (false, false);
    // When called before any window exists, the window is created first; this guarantees Window is
    // non-null below.
    if (Window == null) InitializeWindow();
    var hidden = !Window!.Visible;
    if (hidden) Window.Activate();
    // Checks for a minimized state separately, because a minimized window needs ShowWindow rather
    // than BringToForeground.
    var minimized = Window.AppWindow?.Presenter is OverlappedPresenter p && p.State == OverlappedPresenterState.Minimized;
    if (hidden || minimized)
    {
      // 最小化されていると呼び出しが失敗するので最小化されているか判定して回避する
      WindowHelper.ShowWindow(Window);
    }
    else
    {
      WindowHelper.BringToForeground(Window);
    }

    return (hidden, minimized);
  }

  private void InitializeDeltaSyncHaltPrompt()
  {
    var nodeSynchronizer = GetService<INodeSynchronizer>();
    var uiContext = SynchronizationContext.Current ?? throw new InvalidOperationException("UI synchronization context is not available.");

    // Reacts only to changes into the halted state and runs the prompt on the UI thread.
    // AwaitOperation.Drop ignores new halts while a prompt is still open, so dialogs never stack.
    _deltaSyncHaltPromptSubscription = nodeSynchronizer.IsDeltaSyncHalted
      .DistinctUntilChanged()
      .Where(x => x)
      .ObserveOn(uiContext)
      .SubscribeAwait(async (_, _) => await PromptResyncForDeltaSyncHaltAsync(), AwaitOperation.Drop);
  }

  private async Task PromptResyncForDeltaSyncHaltAsync()
  {
    var nodeSynchronizer = GetService<INodeSynchronizer>();
    var applicationState = GetService<ApplicationState>();
    var dialogService = GetService<DialogService>();
    var resyncService = GetService<ResyncService>();
    var logContextFactory = GetService<ILogContextFactory>();

    using var logContext = logContextFactory.Create($"{nameof(App)}:PromptResyncForDeltaSyncHalt");

    var windowWasHidden = false;
    var windowWasMinimized = false;

    try
    {
      // Checked again because the halt may have cleared, or the user logged out, between the
      // notification and this call.
      if (nodeSynchronizer.IsDeltaSyncHalted.Value == false || !applicationState.IsLoggedIn)
      {
        return;
      }

      var (wasHidden, wasMinimized) = ShowWindowForDialog();
      windowWasHidden = wasHidden;
      windowWasMinimized = wasMinimized;

      var shouldResync = await dialogService.ShowDialogAsync(
        LocalizeHelper.GetLocalizedString("UI_DeltaSyncHalted"),
        LocalizeHelper.GetLocalizedString("Message_DeltaSyncHaltedPrompt"),
        LocalizeHelper.GetLocalizedString("UI_ResyncNow"),
        LocalizeHelper.GetLocalizedString("UI_Later"));
      logContext.Builder.LogMessage(shouldResync ? "Resync" : "Later");

      if (shouldResync)
      {
        // alreadyPrompted: true tells ResyncService that the user has already confirmed in this
        // dialog.
        await resyncService.ResyncAsync(alreadyPrompted: true);
      }
    }
    catch (Exception ex)
    {
      logContext.Builder.LogException(ex);
    }
    finally
    {
      if (windowWasHidden && Window != null)
      {
        Window.Hide(true);
      }
      else if (windowWasMinimized)
      {
        (Window?.AppWindow?.Presenter as OverlappedPresenter)?.Minimize();
      }
    }
  }

  private void InitializeTrayIcon()
  {
    (Resources["ShowHideWindowCommand"] as XamlUICommand)!.ExecuteRequested += ShowHideWindowCommand_ExecuteRequested;
    (Resources["ExitApplicationCommand"] as XamlUICommand)!.ExecuteRequested += ExitApplicationCommand_ExecuteRequested;
    // The tray icon and its two commands are defined as application resources. ForceCreate makes
    // the icon appear even though it is not placed in any window.
    TrayIcon = (TaskbarIcon)Resources["TrayIcon"];
    TrayIcon.ForceCreate();
  }

  private void InitializeWindow()
  {
    // The window is created but not activated here; showing it is left to the notification and
    // startup paths.
    Window = new MainWindow();
    Window.Closed += (_, args) =>
    {
      // ExitApplication clears HandleClosedEvents before calling Close; otherwise closing the
      // window only hides it and the app keeps running in the tray.
      if (HandleClosedEvents == false)
      {
        return;
      }
      args.Handled = true;
      Window.Hide(true);
    };
  }

  private void InitializeNotification()
  {
    var notificationManager = AppNotificationManager.Default;
    notificationManager.NotificationInvoked += NotificationManager_NotificationInvoked;
    // Register is called after the invoked handler is attached so no notification click is missed.
    notificationManager.Register();

    var activatedEventArgs = AppInstance.GetCurrent().GetActivatedEventArgs();
    // When the process was launched by a toast click, that toast is handled; otherwise the normal
    // window startup runs.
    if (activatedEventArgs.Kind == ExtendedActivationKind.AppNotification)
    {
      HandleNotification((AppNotificationActivatedEventArgs)activatedEventArgs.Data);
    }
    else
    {
      LaunchAndBringToForegroundIfNeeded();
    }
  }

  private void InitializeShellIconOverlayService()
  {
    var shellIconOverlayService = GetService<ShellIconOverlayService>();
    shellIconOverlayService.InitializeIcons(new[]
    {
      Path.Combine(AppContext.BaseDirectory, "Assets", "synced.ico"),
      Path.Combine(AppContext.BaseDirectory, "Assets", "syncing.ico"),
      Path.Combine(AppContext.BaseDirectory, "Assets", "not-synced.ico"),
    });
  }

  private void InitializeShellMenuService()
  {
    var shellMenuService = GetService<ShellMenuService>();
    shellMenuService.Install(Path.Combine(AppContext.BaseDirectory, "Assets", "icon.ico"));
  }

  private async Task PurgeAsync(IUserConfigService userConfigService, IFileContentsProvider fileContentsProvider, IReadOnlySet<Guid> unsentNodeIds)
  {
    // A PurgeHours that is not set disables purging; for example, 72 purges contents older than
    // three days, except unsent nodes.
    if (userConfigService.UserConfig.PurgeHours.HasValue == false) return;
    await fileContentsProvider.PurgeAsync(TimeSpan.FromHours(userConfigService.UserConfig.PurgeHours.Value), unsentNodeIds);
  }

  private async Task CheckCapacityAsync(IUserConfigService userConfigService, IFileContentsProvider fileContentsProvider, IReadOnlySet<Guid> unsentNodeIds)
  {
    if (userConfigService.UserConfig.MaxCacheSize.HasValue == false) return;
    // MaxCacheSize is in megabytes, and the cast to long happens before multiplying so large
    // values cannot overflow int. For example, 500 becomes 524,288,000 bytes.
    await fileContentsProvider.TrimAsync((long)userConfigService.UserConfig.MaxCacheSize.Value * 1024 * 1024, unsentNodeIds);
  }

  private void CheckAvailableDiskSpace()
  {
    var drive = new DriveInfo("C:");
    // The threshold is 5 GiB (5,368,709,120 bytes) and only the C: drive is checked; falling below
    // it only shows a notification.
    if (drive.AvailableFreeSpace < 5L * 1024 * 1024 * 1024)
    {
      var notificationService = Services.GetService<NotificationService>() ?? throw new InvalidOperationException("NotificationService service not found.");
      notificationService.Notify($"Cドライブの空き容量が少なくなってきています。", $"空き容量: {drive.AvailableFreeSpace.ToHumanReadableBytes()}", null);
    }
  }

  private async Task RestoreLoginAsync(bool skipSync = false)
  {
    var applicationState = Services.GetService<ApplicationState>() ?? throw new InvalidOperationException("ApplicationState service not found.");
    var userConfigService = Services.GetService<IUserConfigService>() ?? throw new InvalidOperationException("IUserConfigService service not found.");
    var tokenService = Services.GetService<ITokenService>() ?? throw new InvalidOperationException("ITokenService service not found.");

    // Set before any work and cleared in finally, so the flag never stays on after an exception.
    applicationState.IsLoginProcessing = true;
    try
    {
      // The device token is loaded even when auto login is off.
      tokenService.LoadDeviceToken();

      if (userConfigService.UserConfig.AutoLogin == false)
      {
        _logger.ZLogInformation($"AutoLogin disabled");
        return;
      }

      tokenService.Load();
      // An empty saved access token turns auto login off and saves the config, so later launches
      // skip this attempt.
      if (string.IsNullOrEmpty(tokenService.Token.UserAccessToken))
      {
        _logger.ZLogInformation($"UserAccessToken is invalid");

        userConfigService.UserConfig.AutoLogin = false;
        userConfigService.Save();

        return;
      }

      if (applicationState.IsHealth)
      {
        var authService = Services.GetService<IAuthService>() ?? throw new InvalidOperationException("IAuthService service not found.");
        var loginResult = await authService.RefreshAsync();

        // A device-status denial notifies the user and stops before the state is marked logged in
        // or the drive is mounted.
        if (TryNotifyDeviceStatus(loginResult.LoginStatus))
        {
          return;
        }

        applicationState.LoggedIn(userConfigService.UserConfig.Company ?? "", userConfigService.UserConfig.LoginId ?? "");
        userConfigService.UserConfig.DiskSize = loginResult.DiskSize;
        userConfigService.UserConfig.MaxFolderDepth = loginResult.MaxFolderDepth;
        userConfigService.Save();

        // DiskSize was just copied from the refresh result; null becomes 0.
        await applicationState.MountDriveAsync((long)(userConfigService.UserConfig.DiskSize ?? 0), userConfigService.UserConfig.MaxFolderDepth, skipSync: skipSync);

        if (userConfigService.UserConfig.OpenExplorerOnMount)
        {
          var drive = Services.GetService<Drive>() ?? throw new InvalidOperationException("Drive service not found.");
          var psi = new ProcessStartInfo
          {
            FileName = "explorer.exe",
            Arguments = drive.DriveLetter,
            UseShellExecute = true,
          };
          Process.Start(psi);
        }
      }
      else
      {
        var notificationService = Services.GetService<NotificationService>() ?? throw new InvalidOperationException("NotificationService service not found.");
        notificationService.Notify($"サーバーに接続できません。");
      }
    }
    catch (AuthResult.LoginFailedException e)
    {
      _logger.ZLogWarning(e, $"Auto login failed");

      var notificationService = Services.GetService<NotificationService>() ?? throw new InvalidOperationException("NotificationService service not found.");
      notificationService.Notify($"自動ログインに失敗しました。", $"再度ログインしてください。");
    }
    finally
    {
      applicationState.IsLoginProcessing = false;
    }
  }

  private bool TryNotifyDeviceStatus(LoginStatus loginStatus)
  {
    // Maps each device status that blocks login to its localized title and message keys. Any other
    // status yields nulls, meaning login can proceed.
    var (titleKey, messageKey) = loginStatus switch
    {
      LoginStatus.DeviceNotRegistered => ("UI_DeviceApplication", "Message_DeviceApplicationRequired"),
      LoginStatus.DevicePending => ("UI_DevicePending", "Message_DevicePending"),
      LoginStatus.DeviceRejected => ("UI_DeviceRejected", "Message_DeviceRejected"),
      LoginStatus.DeviceStopped => ("UI_DeviceStopped", "Message_DeviceStopped"),
      _ => ((string?)null, (string?)null),
    };

    if (titleKey == null || messageKey == null)
    {
      return false;
    }

    _logger.ZLogInformation($"Auto login denied by device status: {loginStatus}");
    var notificationService = Services.GetService<NotificationService>() ?? throw new InvalidOperationException("NotificationService service not found.");
    notificationService.Notify(LocalizeHelper.GetLocalizedString(titleKey), LocalizeHelper.GetLocalizedString(messageKey));
    return true;
  }

  private void ArchiveLogFiles(string logFolder)
  {
    // Selects logs whose last local write date is more than three days before today. For example,
    // if today is the 10th, files last written on the 6th are archived and those from the 7th
    // stay.
    var files = Directory.GetFiles(logFolder, "*.log")
      .Select(file => new System.IO.FileInfo(file))
      .Where(file => file.LastWriteTime.Date < DateTime.UtcNow.ToLocalTime().Date.AddDays(-3))
      .OrderBy(file => file.LastWriteTime)
      .ToList();
    if (files.Any() == false) return;

    // The zip is named after the oldest and newest file dates. Reusing an existing name opens it
    // in Update mode, and an entry with the same file name is replaced.
    var zipFilePath = Path.Combine(logFolder, $"{files.First().LastWriteTime:yyyy-MM-dd}_{files.Last().LastWriteTime:yyyy-MM-dd}.zip");
    using (var zipArchive = ZipFile.Open(zipFilePath, File.Exists(zipFilePath) ? ZipArchiveMode.Update : ZipArchiveMode.Create))
    {
      foreach (var file in files)
      {
        var entry = zipArchive.GetEntry(file.Name);
        entry?.Delete();

        zipArchive.CreateEntryFromFile(file.FullName, file.Name);
      }
    }

    // The originals are deleted only after the archive has been disposed, which is when it is
    // written out.
    foreach (var file in files)
    {
      file.Delete();
    }
  }

  private void ToggleWindowVisible()
  {
    // When no window exists yet, the first toggle only creates one without showing it.
    if (Window == null)
    {
      InitializeWindow();
      return;
    }

    if (Window.Visible)
    {
      Window.Hide(true);
    }
    else
    {
      Window.Show(true);
    }
  }

  private async void ExitApplication()
  {
    // Shutdown order: stop health checks and halt prompts, unmount the drive, then allow the
    // window to really close.
    var healthCheckService = Services.GetService<IHealthCheckService>();
    healthCheckService?.Stop();
    _deltaSyncHaltPromptSubscription?.Dispose();

    var applicationState = Services.GetService<ApplicationState>();
    if (applicationState != null) await applicationState.UnmountDriveAsync();

    HandleClosedEvents = false;
    TrayIcon?.Dispose();
    Window?.Close();
    // With no window there is no Closed event to end the app, so the process exits directly.
    if (Window == null) Environment.Exit(0);
    _logger.ZLogInformation($"Application exited");
  }

  private void ShowHideWindowCommand_ExecuteRequested(XamlUICommand _, ExecuteRequestedEventArgs __)
  {
    ToggleWindowVisible();
  }

  private void ExitApplicationCommand_ExecuteRequested(XamlUICommand _, ExecuteRequestedEventArgs __)
  {
    ExitApplication();
  }

  private void NotificationManager_NotificationInvoked(AppNotificationManager sender, AppNotificationActivatedEventArgs args)
  {
    HandleNotification(args);
  }

  private void LaunchAndBringToForegroundIfNeeded()
  {
    var userConfigService = Services.GetService<IUserConfigService>()!;

    // Normally InitializeWindow has already created the window, so this branch runs only when it
    // hasn't.
    if (Window == null)
    {
      Window = new MainWindow();
      Window.Activate();
    }

    // The window is shown at startup only when the user's config asks for it.
    if (userConfigService.UserConfig.OpenWindowOnStartup)
    {
      WindowHelper.ShowWindow(Window);
    }
  }

  private void HandleNotification(AppNotificationActivatedEventArgs args)
  {
    // A toast with no argument just brings the existing window forward.
    if (String.IsNullOrEmpty(args.Argument))
    {
      if (Window != null)
      {
        WindowHelper.ShowWindow(Window);
      }
      return;
    }

    // Only the part before '=' chooses the action; for example "Notification=x" selects the
    // Notification case and "Login" opens Explorer at the drive letter.
    var arguments = args.Argument.Split('=');
    var applicationState = GetService<ApplicationState>();
    switch (arguments[0])
    {
      case "Notification":
        {
          // Does nothing when no window exists, since there is nowhere to navigate.
          if (Window == null) break;

          WindowHelper.ShowWindow(Window);
          UiDispatcher.Invoke(_ => applicationState.NavigateToNotification());
        }
        break;

      case "Login":
        {
          var psi = new ProcessStartInfo
          {
            FileName = "explorer.exe",
            Arguments = applicationState.DriveLetter,
            UseShellExecute = true,
          };
          Process.Start(psi);
        }
        break;

      default:
        _logger.ZLogError($"Unknown notification argument: {arguments}");
        break;
    }
  }

  /// <summary>
  /// Builds the folder layout from LocalApplicationData and the user's Documents folder, and
  /// creates each folder that is missing. ConfigureServices calls it before registering anything.
  /// </summary>
  private DriveEnvironments CheckEnvironments()
  {
    var appDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ApplicationName);
    var ownerFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ApplicationName);
    var driveEnvironments = new DriveEnvironments(appDataFolder, ownerFolder);

    if (Directory.Exists(driveEnvironments.AppDataFolder) == false) Directory.CreateDirectory(driveEnvironments.AppDataFolder);
    if (Directory.Exists(driveEnvironments.StashFolder) == false) Directory.CreateDirectory(driveEnvironments.StashFolder);
    if (Directory.Exists(driveEnvironments.FileContentsFolder) == false) Directory.CreateDirectory(driveEnvironments.FileContentsFolder);
    if (Directory.Exists(driveEnvironments.LogFolder) == false) Directory.CreateDirectory(driveEnvironments.LogFolder);
    if (Directory.Exists(driveEnvironments.DevLogFolder) == false) Directory.CreateDirectory(driveEnvironments.DevLogFolder);

    return driveEnvironments;
  }

  /// <summary>
  /// Registers the configuration and every service as a singleton. The user config is loaded first,
  /// so its LogVerbose can enable verbose logging alongside the --verbose flag.
  /// </summary>
  private ServiceProvider ConfigureServices()
  {
    var driveEnvironments = CheckEnvironments();

    var services = new ServiceCollection();

    // MessagePipe
    services.AddMessagePipe();

    // 環境定義
    services.AddSingleton(driveEnvironments);

    // ユーザー設定
    var userConfigService = new UserConfigService(driveEnvironments.AppDataFolder);
    userConfigService.Load();
    services.AddSingleton<IUserConfigService>(userConfigService);

    // ロガーサービス
    services.AddLoggingService(driveEnvironments.LogFolder, Current.LogVerbose || userConfigService.UserConfig.LogVerbose);

    // TimeProvider
    services.AddSingleton(TimeProvider.System);

    // サービス
    services.AddSingleton<NavigationService>();
    services.AddSingleton<ToastService>();
    services.AddSingleton<DialogService>();
    services.AddSingleton<ResyncService>();
    services.AddSingleton<NotificationService>();
    services.AddSingleton<ApplicationState>();
    services.AddSingleton<IHealthCheckService, HealthCheckService>();
    services.AddSingleton<ITokenService, TokenService>();
    services.AddSingleton<IAuthService, AuthService>();
    services.AddSingleton<IProxyService, ProxyService>();
    services.AddSingleton<ILogContextFactory, LogContextFactory>();
    services.AddSingleton<IProcessNameResolver, ProcessNameResolver>();
    services.AddSingleton<Drive>();
    services.AddSingleton<DriveEventLogger>();
    services.AddSingleton<IDriveEventHandler, DriveEventHandler>();
    services.AddSingleton<INodeSynchronizer, NodeSynchronizer>();
    services.AddSingleton<ISyncNodeTaskStrategy, SyncNodeTaskStrategy>();
    services.AddSingleton<IFileSystem, FileSystem>();
    services.AddSingleton<IFileContentsProvider, FileContentsProvider>();

    services.AddSingleton<IApiSettings>(new ApiSettings(Version.ToString(2)));
    services.AddSingleton<IApiClient, ApiClient>();

    // シェル拡張サービス
    services.AddSingleton<ShellIconOverlayService>();
    services.AddSingleton<ShellMenuService>();

    services.AddSingleton<SendLogService>();

    // ViewModels
    ViewModelRegister.AddViewModels(services);

    return services.BuildServiceProvider();
  }

  /// <summary>
  /// Resolves a service that must exist, logging a critical entry and rethrowing when it is missing
  /// or its construction fails.
  /// </summary>
  public static T GetService<T>() where T : notnull
  {
    try
    {
      return Current.Services.GetService<T>() ?? throw new InvalidOperationException($"Service of type {nameof(T)} not found.");
    }
    catch (Exception ex)
    {
      var logger = Current.Services.GetRequiredService<ILogger<App>>()!;
      logger.ZLogCritical(ex, $"[GetService] {ex.Message}");
      throw;
    }
  }
}
