/*
 * A WinUI user control that takes its view model from the app's service container and loads its
 * XAML layout.
 */
using DriveV4.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace DriveV4.Views;
/// <summary>
/// デルタ同期コントロール
/// </summary>
public sealed partial class DeltaSyncView : UserControl
{
    /// <summary>
    /// Set once per instance, before the constructor body calls InitializeComponent.
    /// </summary>
    private DeltaSyncViewModel ViewModel { get; } = App.GetService<DeltaSyncViewModel>();

    public DeltaSyncView()
    {
        InitializeComponent();
    }
}
