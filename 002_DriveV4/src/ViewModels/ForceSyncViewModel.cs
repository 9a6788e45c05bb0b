/*
 * Holds the state for a forced sync screen: a busy flag and a sync command. Dispose releases the
 * shared disposable container.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using R3;
using SecureSambaDrive.Core.Contracts.Services;
using SecureSambaDrive.Core.Contracts.Stores;
using SecureSambaDrive.Core.Engine;

namespace DriveV4.ViewModels;

public sealed class ForceSyncViewModel : IDisposable
{
    readonly CompositeDisposable _disposable = new();

    public ReactiveCommand<Unit> SyncCommand { get; }

    /// <summary>
    /// Starts false, so a bound view begins in the idle state.
    /// </summary>
    public BindableReactiveProperty<bool> IsBusy { get; } = new(false);

    public void Dispose() => _disposable.Dispose();
}
