/*
 * Code-behind for a control that loads its XAML layout and takes its view model from the app's
 * service container.
 */
using DriveV4.ViewModels;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace DriveV4.Views;

public sealed partial class ForceSyncView : UserControl
{
    private ForceSyncViewModel ViewModel { get; } =App.GetService<ForceSyncViewModel>();

    public ForceSyncView()
    {
        this.InitializeComponent();
    }
}
