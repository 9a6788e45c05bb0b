/*
 * Shows each published dialog message as a ContentDialog on this page and writes the user's choice
 * back into that message's Result. Dispose ends the subscription and disposes the view model.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using DriveV4.Services;
using DriveV4.ViewModels;

using MessagePipe;
using R3;

namespace DriveV4.Views;

public sealed partial class SplashPage : Page, IDisposable
{
    public SplashPageViewModel ViewModel { get; } = App.GetService<SplashPageViewModel>();
    private readonly IAsyncSubscriber<SimpleDialogMessage> _subscriber = App.GetService<IAsyncSubscriber<SimpleDialogMessage>>();
    private readonly IDisposable _subscription;

    public SplashPage()
    {
        InitializeComponent();
        // The handler awaits ShowAsync, so a publisher that awaits the publish can read Result
        // once the dialog closes.
        _subscription = _subscriber.Subscribe(async (x, _) =>
        {
            // Taking this page's XamlRoot places the dialog over the splash page, and Message wins
            // over Content whenever it is not null.
            var dialog = new ContentDialog
            {
                XamlRoot = this.XamlRoot,
                Style = Application.Current.Resources["DefaultContentDialogStyle"] as Style,
                Title = x.Title,
                PrimaryButtonText = x.PrimaryButtonText,
                SecondaryButtonText = x.SecondaryButtonText,
                CloseButtonText = x.CloseButtonText,
                DefaultButton = ContentDialogButton.Primary,
                Content = x.Message ?? x.Content,
            };
            x.Result = await dialog.ShowAsync();
        });
    }

    public void Dispose()
    {
        _subscription.Dispose();
        ViewModel.Dispose();
    }
}
