/*
 * Turns the node synchronizer's state streams into UI-bound properties for a sync progress
 * display. The view model must be built on the UI thread, because it captures that thread's
 * synchronization context and marshals every update onto it. It combines upload, delta-sync and
 * full-sync activity into busy flags and a status text. A MessagePipe subscription keeps the
 * full-sync totals and progress counters. Disposing releases the derived properties and the
 * subscription together.
 */
using System.Diagnostics.CodeAnalysis;
using DriveV4.Core;
using MessagePipe;
using R3;
using R3.Collections;

namespace DriveV4.ViewModels;

[ViewModel]
public class SyncNodeProgressViewModel : IDisposable
{
    private DisposableBag _disposable;

    public SyncNodeProgressViewModel(
        INodeSynchronizer nodeSynchronizer,
        IAsyncSubscriber<SyncAllNodesEvent> syncAllNodesEventSubscriber)
    {
        // Building the view model off the UI thread throws here instead of producing properties
        // that update on the wrong thread.
        var uiSynchronizationContext = SynchronizationContext.Current
            ?? throw new InvalidOperationException("UI synchronization context is not available.");

        TotalCount = new BindableReactiveProperty<int>();
        CurrentCount = new BindableReactiveProperty<int>();

        HasItems = nodeSynchronizer.HasActiveUpstreamRequests
            .ObserveOn(uiSynchronizationContext)
            .ToBindableReactiveProperty()
            .AddTo(ref _disposable);
        // `CombineLatest` emits only after all three sources have produced a value. After that,
        // any change recomputes the OR of the three.
        IsBusy = Observable.CombineLatest(
                HasItems, nodeSynchronizer.IsDownstreamRunning, nodeSynchronizer.IsSyncAllNodesRunning,
            (hasItems, downstream, all) => hasItems || downstream || all
            )
            .DistinctUntilChanged()
            .ObserveOn(uiSynchronizationContext)
            .ToBindableReactiveProperty()
            .AddTo(ref _disposable);
        IsSyncAll = nodeSynchronizer.IsSyncAllNodesRunning
            .ObserveOn(uiSynchronizationContext)
            .ToBindableReactiveProperty()
            .AddTo(ref _disposable);
        IsDownstream = nodeSynchronizer.IsDownstreamRunning
            .ObserveOn(uiSynchronizationContext)
            .ToBindableReactiveProperty()
            .AddTo(ref _disposable);
        // The status text has a fixed priority: uploading, then delta sync, then full sync. For
        // example, downstream true and all true with no items gives the delta-sync text. With all
        // three false, the text is null.
        BusyStatus = Observable.CombineLatest(
                HasItems, nodeSynchronizer.IsDownstreamRunning, nodeSynchronizer.IsSyncAllNodesRunning, 
            (hasItems, downstream, all) =>
            {
                if (hasItems) return LocalizeHelper.GetLocalizedString("UI_Uploading");
                if (downstream) return LocalizeHelper.GetLocalizedString("UI_DeltaSync");
                if (all) return LocalizeHelper.GetLocalizedString("UI_FullSync");
                return null;
            })
            .DistinctUntilChanged()
            .ObserveOn(uiSynchronizationContext)
            .ToBindableReactiveProperty<string?>()
            .AddTo(ref _disposable);

        syncAllNodesEventSubscriber.Subscribe((e, _) =>
        {
            try
            {
                // Ignores null payloads, which fail the type test.
                if (e is not SyncAllNodesEvent syncAllNodesEvent) return ValueTask.CompletedTask;

                // An event published on the UI thread is applied inline, so it never waits on a
                // posted callback.
                if (SynchronizationContext.Current == uiSynchronizationContext)
                {
                    ApplySyncAllNodesEvent(syncAllNodesEvent);
                    return ValueTask.CompletedTask;
                }

                // From other threads, the change is posted to the UI context. The returned task
                // completes only after it has been applied, so an awaiting publisher sees the
                // counters updated or receives the exception.
                var tcs = new TaskCompletionSource<object?>();
                uiSynchronizationContext.Post(state =>
                {
                    // The view model, the event and the completion source travel as the post state
                    // tuple and are unpacked here.
                    var (viewModel, syncAllNodesEvent, tcs) = ((SyncNodeProgressViewModel, SyncAllNodesEvent, TaskCompletionSource<object?>))state!;
                    try
                    {
                        viewModel.ApplySyncAllNodesEvent(syncAllNodesEvent);
                        tcs.SetResult(null);
                    }
                    catch (Exception exception)
                    {
                        tcs.SetException(exception);
                    }
                }, (this, syncAllNodesEvent, tcs));
                return new ValueTask(tcs.Task);
            }
            catch (Exception ex)
            {
                // An exception thrown on the inline path, such as an unknown event type, comes
                // back as a faulted `ValueTask` instead of being thrown to the publisher.
                return ValueTask.FromException(ex);
            }
        }).AddTo(ref _disposable);
    }

    private void ApplySyncAllNodesEvent(SyncAllNodesEvent syncAllNodesEvent)
    {
        switch (syncAllNodesEvent.EventType)
        {
            case SyncAllNodesEventType.Start:
                // A new full sync starts with both counters at zero.
                TotalCount.Value = 0;
                CurrentCount.Value = 0;
                break;

            case SyncAllNodesEventType.TotalCountEvent:
                TotalCount.Value = syncAllNodesEvent.Count;
                break;
            case SyncAllNodesEventType.TotalCountFixEvent:
                // The fix event overwrites the total in the same way as the first count.
                TotalCount.Value = syncAllNodesEvent.Count;
                break;

            case SyncAllNodesEventType.CurrentCountEvent:
                // Counts accumulate. For example, events of 100 and then 50 leave `CurrentCount`
                // at 150.
                CurrentCount.Value += syncAllNodesEvent.Count;
                break;

            case SyncAllNodesEventType.CurrentCountFull:
                // Forces the progress to complete, whatever increments arrived.
                CurrentCount.Value = TotalCount.Value;
                break;

            case SyncAllNodesEventType.Complete:
                break;
            
            default:
                // Reaches the caller through the task completion source or through the outer
                // catch.
                throw new ArgumentOutOfRangeException();
        }
    }

    public void Dispose() => _disposable.Dispose();

    public BindableReactiveProperty<int> TotalCount { get; }
    public BindableReactiveProperty<int> CurrentCount { get; }
    public BindableReactiveProperty<string?> BusyStatus { get; }
    public BindableReactiveProperty<bool> IsBusy { get; }
    public BindableReactiveProperty<bool> IsSyncAll { get; }
    public BindableReactiveProperty<bool> IsDownstream { get; }
    public BindableReactiveProperty<bool> HasItems { get; }
}
