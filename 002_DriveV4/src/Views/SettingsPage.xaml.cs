/*
 * Settings page that gets its view model from the app's service container when constructed.
 */
using DriveV4.ViewModels;
using Microsoft.UI.Xaml.Controls;

namespace DriveV4.Views;

/// <summary>
///     Settings page
/// </summary>
public sealed partial class SettingsPage : Page
{
    /// <summary>
    /// Field initializers run before the constructor body, so this is set before
    /// InitializeComponent.
    /// </summary>
    public SettingsPageViewModel ViewModel { get; } = App.GetService<SettingsPageViewModel>();

    public SettingsPage()
    {
        InitializeComponent();
    }
}
