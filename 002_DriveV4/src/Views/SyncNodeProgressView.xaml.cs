/*
 * WinUI control that fetches its progress view model from App.GetService and builds its
 * XAML-declared content.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using DriveV4.ViewModels;

namespace DriveV4.Views;

public sealed partial class SyncNodeProgressView : UserControl
{
    /// <summary>
    /// The initializer runs before the constructor body, so this is set before InitializeComponent.
    /// </summary>
    private SyncNodeProgressViewModel ViewModel { get; } = App.GetService<SyncNodeProgressViewModel>();

    public SyncNodeProgressView()
    {
        InitializeComponent();
    }
}
