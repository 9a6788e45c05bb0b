/*
 * Drives the app shell. The navigation menu is a filtered view over the shared menu list, and its
 * filter is rebuilt from login state, developer mode and whether notifications exist whenever any
 * of these changes. Selecting an item stores it as the current page and navigates by its tag with
 * any % suffix removed. Login changes reset the selection to the first item, and developer-mode
 * changes jump to the fourth. The constructor needs a synchronization context.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.UI.Xaml.Controls;
using ObservableCollections;
using R3;
using DriveV4.Core;
using DriveV4.Services;
using DriveV4.Views;
using DriveV4.Models;

namespace DriveV4.ViewModels;

[ViewModel]
public class ShellViewModel : IDisposable
{
    private DisposableBag _disposableBag;

    public NotifyCollectionChangedSynchronizedViewList<NavigationViewItem> MenuItems { get; }
    public BindableReactiveProperty<NavigationViewItem> CurrentPage { get; }
    public BindableReactiveProperty<bool> Waiting { get; }
    public BindableReactiveProperty<string> WaitingText { get; }
    public BindableReactiveProperty<bool> IsDeltaSyncHalted { get; }
    public ReactiveCommand<Unit> ResyncCommand { get; }

    public ShellViewModel(NavigationService navigationService, ApplicationState applicationState, NotificationService notificationService, INodeSynchronizer nodeSynchronizer, ResyncService resyncService)
    {
        // The identity view leaves the shared list intact and only its filter changes, so indexes
        // into applicationState.MenuItems below refer to the unfiltered list.
        var view = applicationState.MenuItems.CreateView(x => x).AddTo(ref _disposableBag);
        view.AttachFilter(BuildMenuItemFilter(applicationState.IsLoggedIn, applicationState.DeveloperMode, notificationService.NotificationMessages.Count > 0));
        MenuItems = view.ToNotifyCollectionChanged().AddTo(ref _disposableBag);

        CurrentPage = applicationState.ObservePropertyChanged(x => x.CurrentPage).ToBindableReactiveProperty().AddTo(ref _disposableBag);
        CurrentPage.Subscribe(x =>
        {
            if (x == null) return;

            applicationState.CurrentPage = x;

            // Tags are a page name followed by optional markers; for example, Notifications%login
            // loses everything from the first % onward and becomes Notifications. A tag that
            // matches no case navigates nowhere.
            var tag = System.Text.RegularExpressions.Regex.Replace(x.Tag.ToString() ?? "", @"%.*$", "");
            switch (tag)
            {
                case "Dashboard":
                    navigationService.Navigate<DashboardPage>();
                    break;
                case "Uploads":
                    navigationService.Navigate<UpdateNodesPage>();
                    break;
                case "Notifications":
                    navigationService.Navigate<NotificationListPage>();
                    break;
                case "Settings":
                    navigationService.Navigate<SettingsPage>();
                    break;
                case "DeveloperTools":
                    navigationService.Navigate<DeveloperToolsPage>();
                    break;
            }
        });

        applicationState.ObservePropertyChanged(x => x.IsLoggedIn, pushCurrentValueOnSubscribe: true).Subscribe(x =>
        {
            // Menu items hidden by a login change could be the current page, so selection resets
            // to the first item. The current value is pushed too, so at start the first item (the
            // dashboard, which shows the login form when logged out) is selected.
            view.AttachFilter(BuildMenuItemFilter(x, applicationState.DeveloperMode, notificationService.NotificationMessages.Count > 0));
            CurrentPage.Value = applicationState.MenuItems[0];
        });

        // Not pushed on subscribe, so construction keeps the selection made by the login handler;
        // only a later toggle jumps to the fourth item of the full list.
        applicationState.ObservePropertyChanged(x => x.DeveloperMode, pushCurrentValueOnSubscribe: false).Subscribe(x =>
        {
            view.AttachFilter(BuildMenuItemFilter(applicationState.IsLoggedIn, x, notificationService.NotificationMessages.Count > 0));
            CurrentPage.Value = applicationState.MenuItems[3];
        }).AddTo(ref _disposableBag);

        // Fires at once with the current count and then on each change, so the notifications entry
        // appears with the first message and hides again at zero.
        notificationService.NotificationMessages.ObserveCountChanged(notifyCurrentCount: true).Subscribe(x =>
        {
            view.AttachFilter(BuildMenuItemFilter(applicationState.IsLoggedIn, applicationState.DeveloperMode, x > 0));
        }).AddTo(ref _disposableBag);

        Waiting = applicationState.ObservePropertyChanged(x => x.Waiting).ToBindableReactiveProperty().AddTo(ref _disposableBag);
        WaitingText = applicationState.ObservePropertyChanged(x => x.WaitingText).ToBindableReactiveProperty().AddTo(ref _disposableBag);

        // Captured so the halted flag below is delivered on the UI thread; building this object on
        // a thread without a context throws.
        var context = SynchronizationContext.Current ?? throw new InvalidOperationException("UI synchronization context is not available.");
        // CombineLatest emits only after both sources have produced a value, and the result is
        // true only while sync is halted and the user is logged in. Repeated values are dropped.
        IsDeltaSyncHalted = nodeSynchronizer.IsDeltaSyncHalted
            .CombineLatest(applicationState.ObservePropertyChanged(x => x.IsLoggedIn), static (halted, loggedIn) => halted && loggedIn)
            .DistinctUntilChanged()
            .ObserveOn(context)
            .ToBindableReactiveProperty()
            .AddTo(ref _disposableBag);

        ResyncCommand = new ReactiveCommand<Unit>().AddTo(ref _disposableBag);
        ResyncCommand.SubscribeAwait(async (_, _) => await resyncService.ResyncAsync()).AddTo(ref _disposableBag);
    }

    public void Dispose()
    {
        _disposableBag.Dispose();
    }

    private Func<NavigationViewItem, bool> BuildMenuItemFilter(bool isLoggedIn, bool developer, bool notificationExists)
    {
        return item =>
        {
            var tag = item.Tag?.ToString() ?? string.Empty;
            // An item is hidden by a marker in its tag: %login items need a login, %dev items need
            // developer mode, and the exact tag Notifications%login also needs at least one
            // message.
            if (!isLoggedIn && tag.Contains("%login")) return false;
            if (!developer && tag.Contains("%dev")) return false;
            if (!notificationExists && tag == "Notifications%login") return false;
            return true;
        };
    }
}
