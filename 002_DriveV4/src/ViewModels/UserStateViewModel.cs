/*
 * Supplies the signed-in domain and login ID, the API address shown in debug mode, and a logout
 * command. The domain and login ID follow `ApplicationState` property changes. The command is
 * enabled only while no mount is being processed. Before logging out, it asks for confirmation,
 * with a warning about unsent changes when the synchronizer still holds any. While the logout
 * runs, it sets `ApplicationState.Waiting`.
 */
using System.Diagnostics.CodeAnalysis;
using DriveV4.Core;
using DriveV4.Models;
using DriveV4.Services;
using R3;

namespace DriveV4.ViewModels;

[ViewModel]
public class UserStateViewModel : IDisposable
{
    private DisposableBag _disposable;

    public UserStateViewModel(ApplicationState applicationState, DialogService dialogService, IApiSettings apiSettings,
        INodeSynchronizer nodeSynchronizer)
    {
        ShowApiServer = App.Current.DebugMode;
        ApiServer = apiSettings.BaseAddress;

        CurrentDomain = 
            applicationState.ObservePropertyChanged(x => x.CurrentDomain)
            .ToBindableReactiveProperty()
            .AddTo(ref _disposable);
        
        CurrentLoginId = 
            applicationState.ObservePropertyChanged(x => x.CurrentLoginId)
            .ToBindableReactiveProperty()
            .AddTo(ref _disposable);


        // `ToReactiveCommand` on the negated flag makes the command unavailable while mounting is
        // in progress.
        Logout = applicationState
            .ObservePropertyChanged(x => x.IsMountProcessing)
            .Select(isMountProcessing => !isMountProcessing)
            .ToReactiveCommand();
        
        Logout.SubscribeAwait(async (_, ct) =>
        {
            // Counts pending changes at the moment the command runs, under the list lock.
            var pendingCount = CountPendingChanges(nodeSynchronizer);
            bool confirmed;
            if (pendingCount > 0)
            {
                // The message is filled with the pending count and the drive letter. Close is the
                // default button here, so the default choice keeps the pending changes by
                // cancelling.
                confirmed = await dialogService.ShowDialogAsync(
                    LocalizeHelper.GetLocalizedString("UI_Logout"),
                    string.Format(LocalizeHelper.GetLocalizedString("Message_LogoutWithPendingChanges"),
                        pendingCount, applicationState.DriveLetter),
                    LocalizeHelper.GetLocalizedString("UI_LogoutAfterSaving"),
                    LocalizeHelper.GetLocalizedString("UI_Cancel"),
                    Microsoft.UI.Xaml.Controls.ContentDialogButton.Close);
            }
            else
            {
                confirmed = await dialogService.ShowDialogAsync("ログアウト", "ログアウトしますか？", "OK", "キャンセル");
            }
            // Cancelling either dialog, or any result other than the primary button, leaves the
            // user signed in.
            if (!confirmed) return;

            try
            {
                applicationState.Waiting = true;
                await applicationState.LogoutAsync(ct);
            }
            finally
            {
                // Cleared in `finally`, so a failed or cancelled logout does not leave the app
                // waiting.
                applicationState.Waiting = false;
            }
        });
    }

    public BindableReactiveProperty<string?> CurrentDomain { get; }
    public BindableReactiveProperty<string?> CurrentLoginId { get; }
    public bool ShowApiServer { get; }

    public string ApiServer { get; }

    public ReactiveCommand<Unit> Logout { get; }

    /// <summary>
    /// Waiting, queued, uploading and failed requests count as unsaved; the list is locked on its
    /// SyncRoot because the synchronizer changes it from other threads.
    /// </summary>
    private static int CountPendingChanges(INodeSynchronizer nodeSynchronizer)
    {
        lock (nodeSynchronizer.UpstreamRequests.SyncRoot)
        {
            // Only these four statuses count. For example, a list of two queued requests and one
            // failed request gives 3.
            return nodeSynchronizer.UpstreamRequests.Count(x =>
                x.Status is UpstreamStatus.Waiting or UpstreamStatus.Queued
                    or UpstreamStatus.FileUploading or UpstreamStatus.Failed);
        }
    }

    public void Dispose() => _disposable.Dispose();
}
