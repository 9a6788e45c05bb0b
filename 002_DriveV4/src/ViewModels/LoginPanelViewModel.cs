/*
 * Runs the login panel. Company, login ID, password and option flags are reactive properties,
 * seeded from the saved user config, and regex checks turn the three text fields into validity
 * flags. LoginCommand signs in with ID and password and may ask for a two-factor code.
 * OpenBrowserCommand opens the company's single sign-on page in the browser and waits for the auth
 * service to report the outcome, and CancelSsoCommand can abort that wait. Both login paths first
 * pass device-registration statuses to a shared local handler that shows dialogs and ends the
 * attempt. On success they call LoginAsync, which records the login, saves the config, mounts the
 * drive and may open Explorer.
 */
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
using R3;
using DriveV4.Core;
using DriveV4.Models;
using DriveV4.Services;
using Windows.System;

namespace DriveV4.ViewModels;

[ViewModel]
public class LoginPanelViewModel : IDisposable
{
    /// <summary>
    /// DisposableBag is a struct, so this field stays non-readonly. Otherwise Dispose would act on
    /// a copy.
    /// </summary>
    private DisposableBag _disposable;
    private readonly ApplicationState _applicationState;
    private readonly IUserConfigService _userConfigService;
    private readonly Drive _drive;

    /// <summary>
    /// A new source is created for each single sign-on attempt. It is null until the first attempt,
    /// and CancelSsoCommand always cancels the most recent one.
    /// </summary>
    private CancellationTokenSource? _singleSignOnCancellationTokenSource;

    public LoginPanelViewModel(ApplicationState applicationState, IUserConfigService userConfigService, IAuthService authService,
        Drive drive, DialogService dialogService, IApiSettings apiSettings, ITokenService tokenService)
    {
        _applicationState = applicationState;
        _userConfigService = userConfigService;
        _drive = drive;

        // A missing saved company becomes "", which fails CompanyRegex, so login stays disabled
        // until the user enters a company.
        Company = new BindableReactiveProperty<string>(userConfigService.UserConfig.Company ?? "");
        IsCompanyValid = Company.Select(x => CompanyRegex.IsMatch(x)).ToBindableReactiveProperty();

        LoginId = new BindableReactiveProperty<string>(userConfigService.UserConfig.LoginId ?? "");
        IsLoginIdValid = LoginId.Select(x => LoginIdRegex.IsMatch(x)).ToBindableReactiveProperty();

        // The password is never restored from config and always starts empty.
        Password = new BindableReactiveProperty<string>("");
        IsPasswordValid = Password.Select(x => PasswordRegex.IsMatch(x)).ToBindableReactiveProperty();

        AutoLogin = new BindableReactiveProperty<bool>(userConfigService.UserConfig.AutoLogin);
        KeepLoginInfo = new BindableReactiveProperty<bool>(userConfigService.UserConfig.KeepLoginInfo);

        // Both properties follow ApplicationState's change notifications. The commands below also
        // set IsLoginProcessing.Value on this view model's copy directly.
        IsHealth = applicationState.ObservePropertyChanged(x => x.IsHealth).ToBindableReactiveProperty();
        IsLoginProcessing = applicationState.ObservePropertyChanged(x => x.IsLoginProcessing).ToBindableReactiveProperty();

        // LoginView lists SSO first (index 0), ID / Password second (index 1).
        SelectedLoginIndex = new BindableReactiveProperty<int>(userConfigService.UserConfig.LoginType == LoginType.Sso ? 0 : 1);

        // The API server address is only meant to be shown when the app runs in debug mode.
        ShowApiServer = App.Current.DebugMode;
        ApiServer = apiSettings.BaseAddress;

        // Turning AutoLogin on forces KeepLoginInfo on. Turning it off leaves KeepLoginInfo as it
        // is.
        AutoLogin.Subscribe(value =>
        {
            if (value) KeepLoginInfo.Value = true;
        });
        // KeepLoginInfo can be edited only while AutoLogin is off and no login is running, so the
        // user cannot clear it while AutoLogin is on.
        IsKeepLoginInfoEnabled = AutoLogin
            .CombineLatest(IsLoginProcessing, (autoLogin, isProcessing) => !autoLogin && !isProcessing)
            .ToBindableReactiveProperty();

        // Login can run only when the health flag is set, no login is in progress, and all three
        // fields match their regexes.
        LoginCommand = IsHealth.CombineLatest(IsLoginProcessing, IsCompanyValid, IsLoginIdValid, IsPasswordValid,
            (isHealth, isProcessing, isCompanyValid, isLoginIdValid, isPasswordValid) =>
                isHealth && !isProcessing &&
                isCompanyValid && isLoginIdValid && isPasswordValid).ToReactiveCommand();
        // With Sequential, a second execution waits for the running one to finish rather than
        // overlapping it.
        LoginCommand.SubscribeAwait(async (_, ct) =>
        {
            try
            {
                // IsLoginProcessing feeds the CanExecute of all three commands. The finally block
                // resets it after a success, an early return or a caught exception.
                IsLoginProcessing.Value = true;

                var result = await authService.LoginAsync(Company.Value, LoginId.Value, Password.Value, ct);

                // Device statuses are fully handled by their dialogs, so a true result ends the
                // attempt here.
                if (await HandleLoginStatusAsync(result, ct)) return;

                switch (result.LoginStatus)
                {
                    case LoginStatus.Success:
                        await LoginAsync(Company.Value, LoginId.Value, result.DiskSize, result.MaxFolderDepth);
                        break;
                    case LoginStatus.TwoFactorRequired:
                        // The dialog returns whether the user confirmed, the chosen two-factor
                        // type and the entered code.
                        var (confirmed, twoFactorType, input) = await dialogService.ShowTwoFactorCodeInputDialogAsync(
                            LocalizeHelper.GetLocalizedString("UI_TwoFactor"),
                            LocalizeHelper.GetLocalizedString("UI_OK"),
                            LocalizeHelper.GetLocalizedString("UI_Cancel"));
                        if (confirmed && input is not null)
                        {
                            var twoFactorAuthResult = await authService.SendTwoFactorCodeAsync(
                                twoFactorType.GetValueOrDefault(), input, result.TotpToken);
                            // The logged-in ID comes from the two-factor result, not from the text
                            // box. Statuses that are neither device-related nor Success end
                            // silently.
                            if (!await HandleLoginStatusAsync(twoFactorAuthResult, ct) && twoFactorAuthResult.LoginStatus == LoginStatus.Success) await LoginAsync(Company.Value, twoFactorAuthResult.LoginId, twoFactorAuthResult.DiskSize, twoFactorAuthResult.MaxFolderDepth);
                        }
                        break;
                }
            }
            catch (AuthResult.LoginFailedException ex)
            {
                // The exception message is a resource key. The listed keys are shown with their
                // own localized text, and any other key shows the generic login-failed text.
                switch (ex.Message)
                {
                    case "Message_AccountNotInitialized"
                        or "Message_SingleSignOnFailed"
                        or "Message_TwoFactorAuthenticationRequired"
                        or "Message_DeviceApplicationInvalidInput"
                        or "Message_DeviceApplicationFailed":
                        await dialogService.ShowDialogAsync(LocalizeHelper.GetLocalizedString("UI_Login"),
                            LocalizeHelper.GetLocalizedString(ex.Message),
                            LocalizeHelper.GetLocalizedString("UI_OK"));
                        break;
                    default:
                        await dialogService.ShowDialogAsync(LocalizeHelper.GetLocalizedString("UI_Login"),
                            LocalizeHelper.GetLocalizedString("Message_LoginFailed"),
                            LocalizeHelper.GetLocalizedString("UI_OK"));
                        break;
                }
            }
            finally
            {
                IsLoginProcessing.Value = false;
            }
        }, awaitOperation: AwaitOperation.Sequential);

        // Single sign-on needs only a valid company. Login ID and password are not checked.
        OpenBrowserCommand = IsHealth.CombineLatest(IsLoginProcessing, IsCompanyValid,
            (isHealth, isProcessing, isCompanyValid) =>
                isHealth && !isProcessing && isCompanyValid
        ).ToReactiveCommand();
        OpenBrowserCommand.SubscribeAwait(async (_, _) =>
        {
            try
            {
                IsLoginProcessing.Value = true;
                // A fresh source per attempt means a cancellation from an earlier attempt does not
                // affect this one.
                _singleSignOnCancellationTokenSource = new CancellationTokenSource();

                // The same session ID goes into the browser URL and into WaitSingleSignOnAsync,
                // which ties the browser login to this wait.
                var sessionId = Guid.CreateVersion7().ToString();

                // The company is used as a host-name label. CompanyRegex keeps it to a valid
                // label: for example "acme-1" passes and "-acme" fails.
                await Launcher.LaunchUriAsync(new Uri($"https://{Company.Value}.storage-cloud.example/saml/login?sessionId={sessionId}"));
                // If the wait ends by throwing OperationCanceledException, the catch below shows
                // the cancelled message.
                var loginResult = await authService.WaitSingleSignOnAsync(sessionId, _singleSignOnCancellationTokenSource.Token);

                if (await HandleLoginStatusAsync(loginResult, _singleSignOnCancellationTokenSource.Token)) return;

                if (loginResult.LoginStatus == LoginStatus.Success)
                {
                    await LoginAsync(Company.Value, loginResult.LoginId, loginResult.DiskSize, loginResult.MaxFolderDepth);
                }
                else if (loginResult.LoginStatus == LoginStatus.SingleSignOnFailed)
                {
                    // The catch below does not list Message_SingleSignOnFailed, so this failure
                    // shows the generic Message_LoginFailed text.
                    throw new AuthResult.LoginFailedException("Message_SingleSignOnFailed");
                }
            }
            catch (OperationCanceledException)
            {
                // User explicitly cancelled
                await dialogService.ShowDialogAsync(LocalizeHelper.GetLocalizedString("UI_Login"),
                    LocalizeHelper.GetLocalizedString("Message_CancelSso"),
                    LocalizeHelper.GetLocalizedString("UI_OK"));
            }
            catch (AuthResult.LoginFailedException ex)
            {
                // This list differs from the password path: only these three keys get their own
                // text.
                switch (ex.Message)
                {
                    case "Message_AccountNotInitialized"
                        or "Message_DeviceApplicationInvalidInput"
                        or "Message_DeviceApplicationFailed":
                        await dialogService.ShowDialogAsync(LocalizeHelper.GetLocalizedString("UI_Login"),
                            LocalizeHelper.GetLocalizedString(ex.Message),
                            LocalizeHelper.GetLocalizedString("UI_OK"));
                        break;
                    default:
                        await dialogService.ShowDialogAsync(LocalizeHelper.GetLocalizedString("UI_Login"),
                            LocalizeHelper.GetLocalizedString("Message_LoginFailed"),
                            LocalizeHelper.GetLocalizedString("UI_OK"));
                        break;
                }
            }
            finally
            {
                IsLoginProcessing.Value = false;
            }
        }, awaitOperation: AwaitOperation.Sequential);

        // Cancelling is enabled only while a login is in progress.
        CancelSsoCommand = IsLoginProcessing.ToReactiveCommand();
        CancelSsoCommand.Subscribe(_ =>
        {
            // Before any single sign-on attempt the field is null, and the call does nothing.
            _singleSignOnCancellationTokenSource?.Cancel();
        });

        // Returns true when the status is device-related and its dialog has been shown, which
        // tells the caller to stop. Returns false for every other status.
        async Task<bool> HandleLoginStatusAsync(AuthResult loginResult, CancellationToken ct)
        {
            switch (loginResult.LoginStatus)
            {
                case LoginStatus.DeviceNotRegistered:
                    await ShowDeviceApplicationDialogAsync(loginResult.DeviceApplicationToken, LocalizeHelper.GetLocalizedString("Message_DeviceNotRegistered"), ct);
                    return true;
                case LoginStatus.DeviceRejected:
                    // A false result from the reapply/close dialog ends the flow. A true result
                    // goes on to the reapplication dialog.
                    if (!await dialogService.ShowDialogAsync(LocalizeHelper.GetLocalizedString("UI_DeviceRejected"),
                        GetRejectionReasonMessage(loginResult.RejectionReason),
                        LocalizeHelper.GetLocalizedString("UI_Reapply"),
                        LocalizeHelper.GetLocalizedString("UI_Close")))
                        return true;
                    await ShowDeviceApplicationDialogAsync(loginResult.DeviceApplicationToken, LocalizeHelper.GetLocalizedString("Message_DeviceReapply"), ct);
                    return true;
                case LoginStatus.DevicePending:
                    await dialogService.ShowDialogAsync(LocalizeHelper.GetLocalizedString("UI_DevicePending"),
                        LocalizeHelper.GetLocalizedString("Message_DevicePending"),
                        LocalizeHelper.GetLocalizedString("UI_OK"));
                    return true;
                case LoginStatus.DeviceStopped:
                    await dialogService.ShowDialogAsync(LocalizeHelper.GetLocalizedString("UI_DeviceStopped"),
                        LocalizeHelper.GetLocalizedString("Message_DeviceStopped"),
                        LocalizeHelper.GetLocalizedString("UI_OK"));
                    return true;
            }
            return false;
        }

        // Asks for an application ID and sends it with the server-issued token. It then stores the
        // returned device token and tells the user approval is pending.
        async Task ShowDeviceApplicationDialogAsync(string deviceApplicationToken, string prompt, CancellationToken ct)
        {
            var (result, applicationId) = await dialogService.ShowDeviceApplicationDialogAsync(prompt,
                LocalizeHelper.GetLocalizedString("UI_OK"),
                LocalizeHelper.GetLocalizedString("UI_Cancel"));
            // If the dialog is cancelled or returns no ID, nothing is sent and no token is saved.
            if (!result || applicationId is null) return;
            var deviceApplicationResult = await authService.SendDeviceApplicationAsync(deviceApplicationToken, applicationId, ct);
            tokenService.SaveDeviceToken(deviceApplicationResult.DeviceToken);
            await dialogService.ShowDialogAsync(LocalizeHelper.GetLocalizedString("UI_DevicePending"),
                LocalizeHelper.GetLocalizedString("Message_DevicePending"),
                LocalizeHelper.GetLocalizedString("UI_OK"));
        }

        // A null or blank reason gives only the base message. A reason such as "Lost" becomes the
        // message, a blank line, the reason label and then "Lost".
        static string GetRejectionReasonMessage(string? rejectionReason)
        {
            var message = LocalizeHelper.GetLocalizedString("Message_DeviceRejected");
            if (string.IsNullOrWhiteSpace(rejectionReason)) return message;
            return message + Environment.NewLine + Environment.NewLine + LocalizeHelper.GetLocalizedString("UI_RejectionReason") + Environment.NewLine + rejectionReason;
        }
    }

    /// <summary>
    /// Called only after a successful login. The state is marked logged in first, then the config
    /// is updated and saved, then the drive is mounted.
    /// </summary>
    private async Task LoginAsync(string company, string loginId, long diskSize, int maxFolderDepth)
    {
        _applicationState.LoggedIn(company, loginId);

        _userConfigService.UserConfig.DiskSize = diskSize;
        _userConfigService.UserConfig.MaxFolderDepth = maxFolderDepth;
        _userConfigService.UserConfig.AutoLogin = AutoLogin.Value;
        _userConfigService.UserConfig.KeepLoginInfo = KeepLoginInfo.Value;
        // Index 0 maps back to Sso, matching how the constructor turns LoginType into an index.
        _userConfigService.UserConfig.LoginType = SelectedLoginIndex.Value == 0 ? LoginType.Sso : LoginType.Basic;
        if (KeepLoginInfo.Value)
        {
            _userConfigService.UserConfig.Company = company;
            _userConfigService.UserConfig.LoginId = loginId;
        }
        else
        {
            // Clearing these makes the constructor start both fields empty next time, because of
            // its ?? "" fallback.
            _userConfigService.UserConfig.Company = null;
            _userConfigService.UserConfig.LoginId = null;
        }
        // The config is saved before mounting, so it is already stored even if mounting throws.
        _userConfigService.Save();

        await _applicationState.MountDriveAsync(diskSize, maxFolderDepth, false);

        if (_userConfigService.UserConfig.OpenExplorerOnMount)
        {
            // With UseShellExecute, Explorer opens the mounted drive letter.
            Process.Start(new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = _drive.DriveLetter,
                UseShellExecute = true
            });
        }
    }

    /// <summary>
    /// Matches 1 to 63 letters, digits or hyphens, with an alphanumeric first and last character.
    /// For example "a" passes and "ab-" fails.
    /// </summary>
    private static readonly Regex CompanyRegex = new("^[a-zA-Z0-9](?:[a-zA-Z0-9-]{0,61}[a-zA-Z0-9])?$");

    /// <summary>
    /// Requires one or more letters, digits, underscores, dots or hyphens, so an empty ID fails.
    /// </summary>
    private static readonly Regex LoginIdRegex = new("^[a-zA-Z0-9_.-]+$");

    /// <summary>
    /// Requires one or more ASCII letters, digits or the listed punctuation. An empty password,
    /// spaces and non-ASCII characters all fail.
    /// </summary>
    private static readonly Regex PasswordRegex = new("^[a-zA-Z0-9!\"\"#$%&'()*+,\\-./:;<=>?@[\\\\\\]^_`{|}~]+$");

    public BindableReactiveProperty<string> Company { get; }
    public BindableReactiveProperty<bool> IsCompanyValid { get; }

    public BindableReactiveProperty<string> LoginId { get; }
    public BindableReactiveProperty<bool> IsLoginIdValid { get; }

    public BindableReactiveProperty<string> Password { get; }
    public BindableReactiveProperty<bool> IsPasswordValid { get; }

    public BindableReactiveProperty<bool> KeepLoginInfo { get; }
    public BindableReactiveProperty<bool> AutoLogin { get; }

    public BindableReactiveProperty<bool> IsHealth { get; }
    public BindableReactiveProperty<bool> IsLoginProcessing { get; }
    public BindableReactiveProperty<bool> IsKeepLoginInfoEnabled { get; }

    public BindableReactiveProperty<int> SelectedLoginIndex { get; }
    
    public bool ShowApiServer { get; }
    public string ApiServer { get; }

    public ReactiveCommand<Unit> LoginCommand { get; }
    public ReactiveCommand<Unit> OpenBrowserCommand { get; }
    public ReactiveCommand<Unit> CancelSsoCommand { get; }

    /// <summary>
    /// Only the bag is disposed here.
    /// </summary>
    public void Dispose()
    {
        _disposable.Dispose();
    }
}
