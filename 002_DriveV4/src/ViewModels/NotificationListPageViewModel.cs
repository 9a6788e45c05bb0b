/*
 * Exposes the notification service's message collection to the view as a change-notifying list,
 * and adds that list to a disposable bag so that Dispose releases it.
 */
using DriveV4.Core;
using DriveV4.Services;
using ObservableCollections;
using R3;

namespace DriveV4.ViewModels;

[ViewModel]
public class NotificationListPageViewModel : IDisposable
{
    private DisposableBag _disposable;

    public NotificationListPageViewModel(NotificationService notificationService)
    {
        Notifications = notificationService.NotificationMessages.ToNotifyCollectionChanged().AddTo(ref _disposable);
    }

    public NotifyCollectionChangedSynchronizedViewList<NotificationMessage> Notifications { get; private set; }

    public void Dispose()
    {
        _disposable.Dispose();
    }
}
