/*
 * Exposes sync state to the UI: whether uploads are pending, whether any sync is running, a
 * localized status text, and a command that starts a delta sync only while idle. The three status
 * sources are merged with CombineLatest, so nothing is emitted until each has produced a value.
 * The reactive properties are owned by the shared disposable bag.
 */
using DriveV4.Services;
using Microsoft.UI.Xaml;
using System;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;

using DriveV4.Core;

using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;

using ObservableCollections;

using R3;

using ZLogger;

namespace DriveV4.ViewModels;

[ViewModel]
public class DeltaSyncViewModel : IDisposable
{
    public BindableReactiveProperty<bool> IsBusy { get; }

    public ReactiveCommand<Unit> SyncCommand { get; }

    public BindableReactiveProperty<bool> HasItems { get; }

    public BindableReactiveProperty<string> BusyStatus { get; }

    DisposableBag _disposable;

    public void Dispose()
    {
        _disposable.Dispose();
    }

    public DeltaSyncViewModel(IFileSystem fileSystem, INodeSynchronizer nodeSynchronizer, DialogService dialogService)
    {
        // SynchronizationContext.Current is captured here, so the constructor has to run on the UI
        // thread for updates to reach bound controls there.
        HasItems = nodeSynchronizer.HasActiveUpstreamRequests
            .ObserveOn(SynchronizationContext.Current!)
            .ToBindableReactiveProperty(false)
            .AddTo(ref _disposable);

        IsBusy = HasItems
            .CombineLatest(nodeSynchronizer.IsDownstreamRunning, nodeSynchronizer.IsSyncAllNodesRunning, (hasItems, downstream, all) => hasItems || downstream || all)
            .DistinctUntilChanged()
            .ObserveOn(SynchronizationContext.Current!)
            .ToBindableReactiveProperty(false)
            .AddTo(ref _disposable);

        // The command's executability is IsBusy inverted, so it is disabled during any upload or
        // sync.
        SyncCommand = IsBusy.Select(x => !x).ToReactiveCommand<Unit>();

        // Sequential makes a further execution wait until the previous SyncDeltaNodesAsync call
        // has completed.
        SyncCommand.SubscribeAwait(async (_, _) =>
        {
            await fileSystem.SyncDeltaNodesAsync(default);
        }, AwaitOperation.Sequential);

        // Uploads outrank delta sync, which outranks full sync: with uploads pending and a full
        // sync running the text is the uploading string, and with all three false it is null.
        BusyStatus = HasItems.CombineLatest(nodeSynchronizer.IsDownstreamRunning, nodeSynchronizer.IsSyncAllNodesRunning, (hasItems, downstream, all) =>
        {
            if (hasItems)
            {
                return LocalizeHelper.GetLocalizedString("UI_Uploading");
            }
            
            if (downstream)
            {
                return LocalizeHelper.GetLocalizedString("UI_DeltaSync");
            }

            if (all)
            {
                return LocalizeHelper.GetLocalizedString("UI_FullSync");
            }

            return null;
        })
            .DistinctUntilChanged()
            .ObserveOn(SynchronizationContext.Current!)
            .ToBindableReactiveProperty()
            .AddTo(ref _disposable);
    }
}
