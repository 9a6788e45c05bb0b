/*
 * Gives the splash window the same live view of the shared splash status text as the splash page,
 * kept current until Dispose releases it.
 */
using System;
using R3;
using DriveV4.Core;
using DriveV4.Models;

namespace DriveV4.ViewModels;

[ViewModel]
public class SplashWindowViewModel : IDisposable
{
    private DisposableBag _disposableBag;

    public BindableReactiveProperty<string> StatusText { get; }

    public SplashWindowViewModel(ApplicationState applicationState)
    {
        StatusText = applicationState.ObservePropertyChanged(x => x.SplashStatusText).ToBindableReactiveProperty().AddTo(ref _disposableBag);
    }

    public void Dispose()
    {
        _disposableBag.Dispose();
    }
}
