/*
 * Turns the node synchronizer's pending upstream requests and running sync flags into bindable UI
 * state and lets the user start a resync. Pending-request count drives HasItems, which combines
 * with the downstream and full-sync flags into IsBusy and a localized BusyStatus text. The derived
 * properties share one bag that Dispose releases.
 */
using System;
using System.Threading;
using DriveV4.Core;
using DriveV4.Services;
using ObservableCollections;
using ObservableCollections.R3;
using R3;

namespace DriveV4.ViewModels;

[ViewModel]
public class ForceSyncViewModel : IDisposable
{
    private DisposableBag _disposable;

    public ForceSyncViewModel(INodeSynchronizer nodeSynchronizer, ResyncService resyncService)
    {
        // Change notifications for the wrapped request list are dispatched through the
        // synchronization context current when the view model is constructed.
        ObservableCollections.NotifyCollectionChangedSynchronizedViewList<UpstreamRequest> upstreamRequests = ObservableCollectionExtensions.ToNotifyCollectionChanged(nodeSynchronizer.UpstreamRequests, SynchronizationContextCollectionEventDispatcher.Current);

        HasItems = upstreamRequests
            .ObservePropertyChanged(x => x.Count)
            .Select(count => count > 0)
            .ToBindableReactiveProperty()
            .AddTo(ref _disposable);

        // True whenever any of the three activities is active; DistinctUntilChanged drops repeats
        // before updates are marshalled to the constructing context.
        IsBusy = HasItems
            .CombineLatest(nodeSynchronizer.IsDownstreamRunning, nodeSynchronizer.IsSyncAllNodesRunning, (hasItems, downstream, all) => hasItems | downstream | all)
            .DistinctUntilChanged()
            .ObserveOn(SynchronizationContext.Current)
            .ToBindableReactiveProperty()
            .AddTo(ref _disposable);

        // Executable only while IsBusy is false.
        SyncCommand = IsBusy.Select(x => !x).ToReactiveCommand();
        SyncCommand.SubscribeAwait(async (_, _) => await resyncService.ResyncAsync(false));

        BusyStatus = HasItems
            .CombineLatest(nodeSynchronizer.IsDownstreamRunning, nodeSynchronizer.IsSyncAllNodesRunning, (hasItems, downstream, all) =>
            {
                // Uploading outranks delta sync, which outranks full sync; with downstream and
                // full both true, the delta text is shown.
                if (hasItems)
                    return LocalizeHelper.GetLocalizedString("UI_Uploading");

                if (downstream)
                    return LocalizeHelper.GetLocalizedString("UI_DeltaSync");

                if (all)
                    return LocalizeHelper.GetLocalizedString("UI_FullSync");

                return null;
            })
            .DistinctUntilChanged()
            .ObserveOn(SynchronizationContext.Current)
            .ToBindableReactiveProperty()
            .AddTo(ref _disposable);
    }

    public BindableReactiveProperty<bool> IsBusy { get; }
    public ReactiveCommand<Unit> SyncCommand { get; }
    public BindableReactiveProperty<bool> HasItems { get; }
    public BindableReactiveProperty<string?> BusyStatus { get; }
    public void Dispose() => _disposable.Dispose();
}
