/*
 * Page code-behind whose view model comes from the app's service container before
 * InitializeComponent runs.
 */
namespace DriveV4.Views;

using DriveV4.ViewModels;
using Microsoft.UI.Xaml.Controls;

public sealed partial class DeveloperToolsPage : Page {
    public DeveloperToolsPageViewModel ViewModel { get; } = App.GetService<DeveloperToolsPageViewModel>();

    public DeveloperToolsPage() {
        this.InitializeComponent();
    }
}
