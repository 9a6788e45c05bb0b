/*
 * WinUI control code-behind that gets its view model from App.GetService and loads its
 * XAML-defined layout.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

using R3;

using DriveV4.ViewModels;
using DriveV4.Views;

namespace DriveV4.Views;

public sealed partial class ProxySettingsView : UserControl
{
    /// <summary>
    /// Property initializers run before the constructor body, so this is already set when
    /// InitializeComponent executes.
    /// </summary>
    private ProxySettingsViewModel ViewModel { get; } = App.GetService<ProxySettingsViewModel>();

    public ProxySettingsView()
    {
        InitializeComponent();
    }
}
