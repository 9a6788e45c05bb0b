/*
 * Hosts the shell's content frame, hands it to the navigation service and shows modal dialogs
 * requested through messages. Each incoming message is matched by type to a ContentDialog: a
 * two-factor code form, a plain text dialog, or a device application form. The chosen button and
 * any entered values are written back onto the message object, so a publisher that awaits the
 * publish can read them afterwards. Dispose ends the subscription and disposes the view model.
 */
using MessagePipe;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DriveV4.Core;
using DriveV4.Services;
using DriveV4.ViewModels;

namespace DriveV4.Views;

public sealed partial class ShellView : IDisposable {
    private readonly IDisposable _subscription;
    /// <summary>
    /// Resolved during field initialization, before the constructor body runs.
    /// </summary>
    private readonly IAsyncSubscriber<DialogMessageBase> _subscriber = App.GetService<IAsyncSubscriber<DialogMessageBase>>();

    private ShellViewModel ViewModel { get; } = App.GetService<ShellViewModel>();

    public ShellView() {
        InitializeComponent();
        // Must follow InitializeComponent, which creates ContentFrame.
        App.GetService<NavigationService>().SetFrame(ContentFrame);

        // Messages of any other type show nothing and leave Result unset.
        _subscription = _subscriber.Subscribe(async (x, _) => {
            if (x is TwoFactorCodeInputMessage twoFactor) {
                var viewNew = new TwoFactorInputView();
                var dialog = new ContentDialog {
                    XamlRoot = XamlRoot,
                    Style = Application.Current.Resources["DefaultContentDialogStyle"] as Style,
                    Title = twoFactor.Title,
                    PrimaryButtonText = twoFactor.PrimaryButtonText,
                    SecondaryButtonText = twoFactor.SecondaryButtonText,
                    CloseButtonText = twoFactor.CloseButtonText,
                    DefaultButton = ContentDialogButton.Primary,
                    Content = viewNew
                };
                // Values are read only after the dialog closes, so they reflect the user's final
                // input.
                var result = await dialog.ShowAsync();
                twoFactor.TwoFactorType = viewNew.TwoFactorType;
                // With TotpCode selected, InputResult gets the TOTP code; with any other type it
                // gets the recovery code.
                twoFactor.InputResult = viewNew.TwoFactorType == TwoFactorType.TotpCode ? viewNew.TotpCode : viewNew.RecoveryCode;
                twoFactor.Result = result;
            } else if (x is SimpleDialogMessage simpleDialogMessage) {
                // Content is used only when Message is null.
                var dialog = new ContentDialog {
                    XamlRoot = XamlRoot,
                    Style = Application.Current.Resources["DefaultContentDialogStyle"] as Style,
                    Title = simpleDialogMessage.Title,
                    PrimaryButtonText = simpleDialogMessage.PrimaryButtonText,
                    SecondaryButtonText = simpleDialogMessage.SecondaryButtonText,
                    CloseButtonText = simpleDialogMessage.CloseButtonText,
                    DefaultButton = simpleDialogMessage.DefaultButton,
                    Content = simpleDialogMessage.Message ?? simpleDialogMessage.Content
                };
                var result = await dialog.ShowAsync();
                x.Result = result;
            } else if (x is DeviceApplicationMessage deviceApplication) {
                var viewNew = new DeviceApplicationView();
                var dialog = new ContentDialog {
                    XamlRoot = XamlRoot,
                    Style = Application.Current.Resources["DefaultContentDialogStyle"] as Style,
                    Title = deviceApplication.Title,
                    PrimaryButtonText = deviceApplication.PrimaryButtonText,
                    SecondaryButtonText = deviceApplication.SecondaryButtonText,
                    CloseButtonText = deviceApplication.CloseButtonText,
                    DefaultButton = ContentDialogButton.Primary,
                    Content = viewNew
                };
                var result = await dialog.ShowAsync();
                // The text entered in the view is copied back for the publisher.
                deviceApplication.Message = viewNew.Message;
                deviceApplication.Result = result;
            }
        });
    }

    public void Dispose() {
        // Stops dialog handling before the view model is disposed.
        _subscription.Dispose();
        ViewModel.Dispose();
    }
}
