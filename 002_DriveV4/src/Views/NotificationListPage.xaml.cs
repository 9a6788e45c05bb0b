/*
 * Notification list page whose view model comes from the app's service lookup before its XAML
 * loads.
 */
using DriveV4.ViewModels;

namespace DriveV4.Views;

public sealed partial class NotificationListPage : Microsoft.UI.Xaml.Controls.Page
{
    private NotificationListPageViewModel ViewModel { get; } = App.GetService<NotificationListPageViewModel>();

    public NotificationListPage()
    {
        InitializeComponent();
    }
}
