/*
 * Backs the settings page. Each option is a bindable property seeded from user config or
 * application state, and each change is written back to the config, with Save called only when the
 * value differs from what is stored. Start-at-logon also creates or removes the user's Run
 * registry entry, and verbose logging is passed on to the log filter. Languages are shown by
 * display name but stored by key. The update check runs as a command that is disabled while a
 * check is in flight, and Dispose releases everything added to the bag.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Microsoft.UI.Xaml;
using R3;
using DriveV4.Core;
using DriveV4.Services;
using DriveV4.Models;

namespace DriveV4.ViewModels;

[ViewModel]
public class SettingsPageViewModel : IDisposable
{
    private DisposableBag _disposableBag;

    public string VersionString { get; }

    public BindableReactiveProperty<string> HealthText { get; } = new();

    public string[] Languages { get; }
    public BindableReactiveProperty<bool> IsHealth { get; }
    public BindableReactiveProperty<bool> StartAtWindowsLogon { get; }
    public BindableReactiveProperty<bool> OpenWindowOnStartup { get; }
    public BindableReactiveProperty<bool> OpenExplorerOnMount { get; }
    public BindableReactiveProperty<bool> AutoProtectOfficeFiles { get; }
    public BindableReactiveProperty<bool> LogVerbose { get; }
    public BindableReactiveProperty<string> Language { get; }
    public BindableReactiveProperty<bool> IsLanguageChanged { get; }
    public BindableReactiveProperty<bool> IsCheckUpdating { get; }
    public BindableReactiveProperty<bool> IsLoggedIn { get; }

    public ReactiveCommand<Unit> ToggleDeveloperMode { get; }
    public ReactiveCommand<Unit> CheckUpdateCommand { get; }

    public bool DebugMode { get; }

    public SettingsPageViewModel(
        IUserConfigService userConfigService,
        LogFilterService logFilterService,
        ApplicationState applicationState,
        DialogService dialogService)
    {
        DebugMode = App.Current.DebugMode;
        VersionString = App.Current.VersionString;

        IsHealth = applicationState.ObservePropertyChanged(x => x.IsHealth).ToBindableReactiveProperty().AddTo(ref _disposableBag);
        // Maps the health flag to one of two fixed status texts. The bindable property pushes its
        // current value on subscribe, so the text is already set during construction.
        IsHealth.Subscribe(value =>
        {
            HealthText.Value = value ? "オンライン" : "オフライン";
        });

        StartAtWindowsLogon = userConfigService.UserConfig.ObservePropertyChanged(x => x.StartAtWindowsLogon).ToBindableReactiveProperty().AddTo(ref _disposableBag);
        // This runs once at construction with the loaded value and again on each toggle, so the
        // HKCU Run entry is rewritten to match the config every time this view model is built. If
        // the key cannot be opened, the config is left untouched.
        StartAtWindowsLogon.Subscribe(value =>
        {
            using var registryKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            if (registryKey == null) return;

            if (value)
            {
                var exePath = Path.Combine(AppContext.BaseDirectory, "SecureSambaDrive.exe");
                registryKey.SetValue(App.ApplicationName, exePath);
            }
            else
            {
                // Passing false makes deletion a no-op when the value is absent, so turning off an
                // entry that is already missing does not throw.
                registryKey.DeleteValue(App.ApplicationName, false);
            }

            // Comparing before assigning keeps the initial push from saving: at construction the
            // value equals the config, so changed is false and Save is skipped. The same pattern
            // repeats for the options below.
            var changed = userConfigService.UserConfig.StartAtWindowsLogon != value;
            userConfigService.UserConfig.StartAtWindowsLogon = value;
            if (changed)
            {
                userConfigService.Save();
            }
        });

        OpenWindowOnStartup = userConfigService.UserConfig.ObservePropertyChanged(x => x.OpenWindowOnStartup).ToBindableReactiveProperty().AddTo(ref _disposableBag);
        OpenWindowOnStartup.Subscribe(value =>
        {
            var changed = userConfigService.UserConfig.OpenWindowOnStartup != value;
            userConfigService.UserConfig.OpenWindowOnStartup = value;
            if (changed)
            {
                userConfigService.Save();
            }
        });

        OpenExplorerOnMount = userConfigService.UserConfig.ObservePropertyChanged(x => x.OpenExplorerOnMount).ToBindableReactiveProperty().AddTo(ref _disposableBag);
        OpenExplorerOnMount.Subscribe(value =>
        {
            var changed = userConfigService.UserConfig.OpenExplorerOnMount != value;
            userConfigService.UserConfig.OpenExplorerOnMount = value;
            if (changed)
            {
                userConfigService.Save();
            }
        });

        AutoProtectOfficeFiles = userConfigService.UserConfig.ObservePropertyChanged(x => x.AutoProtectOfficeFiles).ToBindableReactiveProperty().AddTo(ref _disposableBag);
        AutoProtectOfficeFiles.Subscribe(value =>
        {
            var changed = userConfigService.UserConfig.AutoProtectOfficeFiles != value;
            userConfigService.UserConfig.AutoProtectOfficeFiles = value;
            if (changed)
            {
                userConfigService.Save();
            }
        });

        LogVerbose = userConfigService.UserConfig.ObservePropertyChanged(x => x.LogVerbose).ToBindableReactiveProperty().AddTo(ref _disposableBag);
        LogVerbose.Subscribe(value =>
        {
            var changed = userConfigService.UserConfig.LogVerbose != value;
            userConfigService.UserConfig.LogVerbose = value;
            if (changed)
            {
                userConfigService.Save();
                // The filter is updated only on a real change, so at construction it keeps
                // whatever verbosity it already had.
                logFilterService.LogVerbose = value;
            }
        });

        ToggleDeveloperMode = new ReactiveCommand<Unit>().AddTo(ref _disposableBag);
        // Each execution flips the shared developer flag, which the shell view model watches to
        // show or hide developer menu items.
        ToggleDeveloperMode.Subscribe(_ => applicationState.DeveloperMode = !applicationState.DeveloperMode);

        IsLanguageChanged = new BindableReactiveProperty<bool>(false);
        // Languages holds display names, while the config stores the matching key; the two are
        // mapped by lookups in applicationState.Languages.
        Languages = applicationState.Languages.Select(x => x.Value).ToArray();
        // If the saved key matches no entry, the lookup yields a default pair with a null Value
        // and ja-JP is used instead. SingleOrDefault throws if two entries share the key.
        Language = new BindableReactiveProperty<string>(applicationState.Languages.SingleOrDefault(x => x.Key == userConfigService.UserConfig.Language).Value ?? "ja-JP");
        Language.Subscribe(x =>
        {
            var language = applicationState.Languages.SingleOrDefault(y => y.Value == x);
            if (language.Value == null) return;

            if (userConfigService.UserConfig.Language != language.Key)
            {
                userConfigService.UserConfig.Language = language.Key;
                userConfigService.Save();
                // Set only here and never cleared in this class, so it stays true for the life of
                // this object after the first saved language change.
                IsLanguageChanged.Value = true;
            }
        });

        // The command can run only while no check is running.
        IsCheckUpdating = new BindableReactiveProperty<bool>(false);
        CheckUpdateCommand = IsCheckUpdating.Select(x => !x).ToReactiveCommand().AddTo(ref _disposableBag);
        CheckUpdateCommand.SubscribeAwait(async (_, _) =>
        {
            // Setting this makes the command's can-execute false, blocking a second check until
            // the finally block clears it, even if the check throws.
            IsCheckUpdating.Value = true;
            try
            {
                var answer = await App.Current.CheckUpdateAsync(applicationState, userConfigService);
                if (answer == UpdateAnswer.None)
                {
                    await dialogService.ShowDialogAsync("更新プログラム", "アップデートはありませんでした。", "OK");
                }
            }
            finally
            {
                IsCheckUpdating.Value = false;
            }
        });

        IsLoggedIn = applicationState.ObservePropertyChanged(x => x.IsLoggedIn).ToBindableReactiveProperty().AddTo(ref _disposableBag);
    }

    public void Dispose()
    {
        _disposableBag.Dispose();
    }
}
