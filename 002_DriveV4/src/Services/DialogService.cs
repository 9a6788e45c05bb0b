/*
 * Shows modal dialogs by publishing message objects through MessagePipe and reading the answer
 * back from the same object once the awaited publish returns. The subscribers that display the
 * dialog are expected to write the user's choice, and any typed input, into the message before
 * their handlers finish. Simple confirmation dialogs follow the `DialogsOnSplash` switch to pick a
 * publisher. The two-factor and device dialogs always go through the general publisher. The
 * message classes at the end carry both the request and the reply.
 */
using DriveV4.Core;
using MessagePipe;
using Microsoft.UI.Xaml.Controls;

namespace DriveV4.Services;

public class DialogService
{
    IAsyncPublisher<DialogMessageBase> dm;
    IAsyncPublisher<SimpleDialogMessage> splash;
    public DialogService(IAsyncPublisher<DialogMessageBase> publisher, IAsyncPublisher<SimpleDialogMessage> splashPublisher)
    {
        dm = publisher;
        splash = splashPublisher;
    }

    /// <summary>
    /// Set by App while the start-up update check runs under the splash: simple dialogs then go to
    /// SplashPage's subscriber, the others stay with ShellView.
    /// </summary>
    public bool DialogsOnSplash { get; set; }

    /// <summary>
    /// Sends simple dialogs to the splash-only publisher when `DialogsOnSplash` is true and to the
    /// general publisher otherwise. Other message kinds never pass through here.
    /// </summary>
    private ValueTask PublishSimpleAsync(SimpleDialogMessage dialogMessage)
        => DialogsOnSplash ? splash.PublishAsync(dialogMessage) : dm.PublishAsync(dialogMessage);

    public async Task<bool> ShowDialogAsync(string title, string message, string primaryButtonText)
    {
        var dialogMessage = new SimpleDialogMessage()
        {
            Title = title,
            Message = message,
            PrimaryButtonText = primaryButtonText
        };
        
        await PublishSimpleAsync(dialogMessage);

        // The result is read only after the publish has been awaited. If no subscriber sets
        // `Result`, it keeps its default of `None`, so the method returns false.
        return dialogMessage.Result == ContentDialogResult.Primary;
    }
    
    public async Task<bool> ShowDialogAsync(string title, string message, string primaryButtonText, string closeButtonText)
    {
        // Delegates to the full overload with `Primary` as the default button.
        return await ShowDialogAsync(title, message, primaryButtonText, closeButtonText, ContentDialogButton.Primary);
    }

    public async Task<bool> ShowDialogAsync(string title, string message, string primaryButtonText,
        string closeButtonText, ContentDialogButton defaultButton)
    {
        var dialogMessage = new SimpleDialogMessage()
        {
            Title = title,
            Message = message,
            PrimaryButtonText = primaryButtonText,
            CloseButtonText = closeButtonText,
            DefaultButton = defaultButton
        };
        
        await PublishSimpleAsync(dialogMessage);
        
        return dialogMessage.Result == ContentDialogResult.Primary;
    }

    
    public async Task<(bool, TwoFactorType?, string?)> ShowTwoFactorCodeInputDialogAsync(string title,
        string primaryButtonText, string closeButtonText)
    {
        var dialogMessage = new TwoFactorCodeInputMessage()
        {
            Title = title,
            PrimaryButtonText = primaryButtonText,
            CloseButtonText = closeButtonText
        };
        
        // This publish uses the general publisher directly, so it is not affected by
        // `DialogsOnSplash`.
        await dm.PublishAsync(dialogMessage);
        
        // The factor type and the typed code are returned only when the primary button was chosen.
        // Any other result, including no subscriber at all, gives `(false, null, null)`.
        return dialogMessage.Result == ContentDialogResult.Primary
            ? (true, dialogMessage.TwoFactorType, dialogMessage.InputResult)
            : (false, null, null);
    }

    
    public async Task<(bool, string?)> ShowDeviceApplicationDialogAsync(string title, string primaryButtonText, string closeButtonText)
    {
        var dialogMessage = new DeviceApplicationMessage()
        {
            Title = title, 
            PrimaryButtonText = primaryButtonText,
            CloseButtonText = closeButtonText
        };
        
        await dm.PublishAsync(dialogMessage);
        
        // On a primary result, `Message` is handed back as the user's answer. Otherwise the string
        // is null.
        return dialogMessage.Result == ContentDialogResult.Primary 
            ? (true, (string)dialogMessage.Message) : (false, null);
    }
}


public abstract class DialogMessageBase
{
    public string Title { get; set; }
    public string? PrimaryButtonText { get; set; }
    public string? SecondaryButtonText { get; set; }
    public string? CloseButtonText { get; set; }
    
    /// <summary>
    /// Messages that never set a default button get `Primary`.
    /// </summary>
    public ContentDialogButton DefaultButton { get; set; } = ContentDialogButton.Primary;
    public object? Content { get; set; }
    /// <summary>
    /// Written by the displaying subscriber and read by `DialogService` after the publish
    /// completes.
    /// </summary>
    public ContentDialogResult Result { get; set; }
}

public class SimpleDialogMessage : DialogMessageBase
{
    public string Message { get; set; }
}

public class TwoFactorCodeInputMessage : DialogMessageBase
{
    public TwoFactorType TwoFactorType { get; set; }
    public string? InputResult { get; set; }
}

public class DeviceApplicationMessage : DialogMessageBase
{
    public string Message { get; set; }
}
