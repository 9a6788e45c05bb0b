/*
 * Exposes the synchronizer's pending upload requests and its suspension state to the UI. The
 * request list is mirrored onto the UI thread by `UiThreadListMirror`, built from the constants
 * below. It is exposed as an `ObservableCollection`. Each suspension value, where null means not
 * suspended, is turned into a flag, a title and a message. Each of these is filtered for changes
 * before it is posted to the captured UI context.
 */
using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;
using DriveV4.Core;
using DriveV4.Services;
using R3;

namespace DriveV4.ViewModels;

[ViewModel]
public class UpdateNodesPageViewModel : IDisposable
{
    private const int UpdatedNodesMaxChangesPerRefresh = 500;

    private static readonly TimeSpan UpdatedNodesRefreshInterval = TimeSpan.FromMilliseconds(500);

    private DisposableBag _disposable;

    public UpdateNodesPageViewModel(INodeSynchronizer nodeSynchronizer, TimeProvider timeProvider)
    {
        var uiSynchronizationContext =
            SynchronizationContext.Current
            ?? throw new InvalidOperationException("UI synchronization context is not available.");

        // Takes the synchronizer's list, the UI context, the time provider, the 500 ms interval
        // and the 500-change limit. It is disposed with the view model.
        var updatedNodes = new UiThreadListMirror<UpstreamRequest>(
            nodeSynchronizer.UpstreamRequests, uiSynchronizationContext, timeProvider,
            UpdatedNodesRefreshInterval, UpdatedNodesMaxChangesPerRefresh).AddTo(ref _disposable);

        UpdatedNodes = updatedNodes.Items;

        RetryCommand = new ReactiveCommand<Unit>();
        RetryCommand.Subscribe(_ =>
        {
            nodeSynchronizer.Retry();
        });

        IsSuspended = nodeSynchronizer.Suspension
            .Select(x => x != null)
            .DistinctUntilChanged()
            .ObserveOn(uiSynchronizationContext)
            .ToBindableReactiveProperty()
            .AddTo(ref _disposable);

        SuspensionTitle = nodeSynchronizer.Suspension
            .Select(x => x == null ? string.Empty : SyncSuspensionText.Title(x))
            .DistinctUntilChanged()
            .ObserveOn(uiSynchronizationContext)
            .ToBindableReactiveProperty(string.Empty)
            .AddTo(ref _disposable);
        SuspensionMessage = nodeSynchronizer.Suspension
            .Select(x => x == null ? string.Empty : SyncSuspensionText.Message(x))
            .DistinctUntilChanged()
            .ObserveOn(uiSynchronizationContext)
            .ToBindableReactiveProperty(string.Empty)
            .AddTo(ref _disposable);
    }

    public ObservableCollection<UpstreamRequest> UpdatedNodes { get; }
    public ReactiveCommand<Unit> RetryCommand { get; }
    public BindableReactiveProperty<bool> IsSuspended { get; }
    public BindableReactiveProperty<string> SuspensionTitle { get; }
    public BindableReactiveProperty<string> SuspensionMessage { get; }

    public void Dispose() => _disposable.Dispose();
}
