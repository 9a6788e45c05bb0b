using DriveV4.Core;
using DriveV4.Models;
using System;
using System.IO.Compression;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

using R3;

using ZLogger;

namespace DriveV4.ViewModels;

[ViewModel]
public class DashboardPageViewModel : IDisposable
{
    public BindableReactiveProperty<bool> IsLoggedIn { get; }

    DisposableBag disposable;

    public void Dispose()
    {
        disposable.Dispose();
    }

    public DashboardPageViewModel(ApplicationState applicationState)
    {
        // pushCurrentValueOnSubscribe pushes the current login state at once; the false seed only covers the
        // moment before that first value arrives.
        IsLoggedIn
            = applicationState.ObservePropertyChanged(x => x.IsLoggedIn, pushCurrentValueOnSubscribe: true)
                .ToBindableReactiveProperty(false)
                .AddTo(ref disposable);
    }
}
