/*
 * Binds the proxy settings page to the proxy service's live configuration. Each editable property
 * is seeded from the config. Its subscription writes any changed value back, saves, and recomputes
 * NeedRestart by comparing the config with a clone taken at construction. ProxyModeViewModel and
 * ProxyAuthViewModel pair each enum value with a localized caption for the selection lists.
 */
using System.Linq;
using DriveV4;
using DriveV4.Core;
using R3;

namespace DriveV4.ViewModels;

[ViewModel]
public class ProxySettingsViewModel : IDisposable
{
    private DisposableBag _disposable;

    public ProxySettingsViewModel(IProxyService proxyService)
    {
        ProxyModes = ProxyModeViewModel.List;
        ProxyAuths = ProxyAuthViewModel.List;

        ProxyMode = new BindableReactiveProperty<ProxyModeViewModel>(ProxyModeViewModel.FromProxyMode(proxyService.ProxyConfig.ProxyMode));
        UseProxy = new BindableReactiveProperty<bool>(proxyService.ProxyConfig.ProxyMode != DriveV4.Core.ProxyMode.None);
        Host = new BindableReactiveProperty<string>(proxyService.ProxyConfig.Host ?? "");
        ProxyAuth = new BindableReactiveProperty<ProxyAuthViewModel>(ProxyAuthViewModel.FromProxyAuth(proxyService.ProxyConfig.ProxyAuth));
        UseAuth = new BindableReactiveProperty<bool>(proxyService.ProxyConfig.ProxyAuth != DriveV4.Core.ProxyAuth.None);
        UserId = new BindableReactiveProperty<string>(proxyService.ProxyConfig.UserId ?? "");
        Password = new BindableReactiveProperty<string>(proxyService.ProxyConfig.Password ?? "");
        NeedRestart = new BindableReactiveProperty<bool>();

        // The snapshot the config is compared with. NeedRestart stays true only while the live
        // config differs from it, so undoing every edit clears the flag again.
        var originalProxyConfig = proxyService.ProxyConfig.Clone();

        // A reactive property delivers its current value on subscribe, so each handler first runs
        // with the seeded value. The equality guard returns early whenever the config already
        // holds that value.
        ProxyMode.Subscribe(x =>
        {
            if (x == null) return;
            if (proxyService.ProxyConfig.ProxyMode == x.Mode) return;
            // Only Manual sets UseProxy to true, so choosing SystemWeb or None clears it.
            UseProxy.Value = x.Mode == DriveV4.Core.ProxyMode.Manual;
            proxyService.ProxyConfig.ProxyMode = x.Mode;
            proxyService.Save();
            // Example: switching None to Manual and then back to None leaves the config equal to
            // the snapshot, so NeedRestart goes true and then false.
            NeedRestart.Value = !proxyService.ProxyConfig.Equals(originalProxyConfig);
        });

        ProxyAuth.Subscribe(x =>
        {
            if (x == null) return;
            if (proxyService.ProxyConfig.ProxyAuth == x.Auth) return;
            // UseAuth is true for any authentication other than None.
            UseAuth.Value = x.Auth != DriveV4.Core.ProxyAuth.None;
            proxyService.ProxyConfig.ProxyAuth = x.Auth;
            proxyService.Save();
            NeedRestart.Value = !proxyService.ProxyConfig.Equals(originalProxyConfig);
        });

        Host.Subscribe(x =>
        {
            // The strings are compared as given. If the config held null, the seeded empty string
            // differs, so the first emission stores "" and saves.
            if (proxyService.ProxyConfig.Host == x) return;
            proxyService.ProxyConfig.Host = x;
            proxyService.Save();
            NeedRestart.Value = !proxyService.ProxyConfig.Equals(originalProxyConfig);
        });

        UserId.Subscribe(x =>
        {
            if (proxyService.ProxyConfig.UserId == x) return;
            proxyService.ProxyConfig.UserId = x;
            proxyService.Save();
            NeedRestart.Value = !proxyService.ProxyConfig.Equals(originalProxyConfig);
        });

        Password.Subscribe(x =>
        {
            if (proxyService.ProxyConfig.Password == x) return;
            proxyService.ProxyConfig.Password = x;
            proxyService.Save();
            NeedRestart.Value = !proxyService.ProxyConfig.Equals(originalProxyConfig);
        });
    }

    public ProxyModeViewModel[] ProxyModes { get; set; }

    public ProxyAuthViewModel[] ProxyAuths { get; set; }

    public BindableReactiveProperty<ProxyModeViewModel> ProxyMode { get; }

    public BindableReactiveProperty<ProxyAuthViewModel> ProxyAuth { get; }

    public BindableReactiveProperty<bool> UseProxy { get; }

    public BindableReactiveProperty<string> Host { get; }

    public BindableReactiveProperty<bool> UseAuth { get; }

    public BindableReactiveProperty<string> UserId { get; }

    public BindableReactiveProperty<string> Password { get; }

    public BindableReactiveProperty<bool> NeedRestart { get; }

    public void Dispose()
    {
        _disposable.Dispose();
    }
}

public record ProxyModeViewModel(ProxyMode Mode, string Caption)
{
    /// <summary>
    /// Expression-bodied, so every read builds a new array and reads the localized captions again.
    /// Records compare by Mode and Caption, so entries from different reads still match a selected
    /// item.
    /// </summary>
    public static ProxyModeViewModel[] List =>
    [
        new ProxyModeViewModel(ProxyMode.None,
            LocalizeHelper.GetLocalizedString("UI_ProxyMode_None")),
        new ProxyModeViewModel(ProxyMode.SystemWeb,
            LocalizeHelper.GetLocalizedString("UI_ProxyMode_SystemWeb")),
        new ProxyModeViewModel(ProxyMode.Manual,
            LocalizeHelper.GetLocalizedString("UI_ProxyMode_Manual"))
    ];

    public static ProxyModeViewModel FromProxyMode(ProxyMode mode)
    {
        // An unlisted enum value falls back to the first entry, so it shows as None.
        return List.FirstOrDefault(x => x.Mode == mode) ?? List[0];
    }
}

public record ProxyAuthViewModel(ProxyAuth Auth, string Caption)
{
    public static ProxyAuthViewModel[] List =>
    [
        new ProxyAuthViewModel(ProxyAuth.None,
            LocalizeHelper.GetLocalizedString("UI_ProxyAuth_None")),
        new ProxyAuthViewModel(ProxyAuth.Basic,
            LocalizeHelper.GetLocalizedString("UI_ProxyAuth_Basic"))
    ];

    public static ProxyAuthViewModel FromProxyAuth(ProxyAuth auth)
    {
        // As with proxy modes, an unlisted value falls back to None.
        return List.FirstOrDefault(x => x.Auth == auth) ?? List[0];
    }
}
