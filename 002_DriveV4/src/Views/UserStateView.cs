/*
 * Code-behind for a user control that resolves its UserStateViewModel from the application's
 * service container; the property initializer runs before InitializeComponent, so the view model
 * exists when the XAML bindings are set up.
 */
using System.Runtime.InteropServices.WindowsRuntime;
using DriveV4.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

using Windows.Foundation;
using Windows.Foundation.Collections;


namespace DriveV4.Views;

public sealed partial class UserStateView : Microsoft.UI.Xaml.Controls.UserControl
{
    UserStateViewModel ViewModel { get; } = App.GetService<UserStateViewModel>();

    public UserStateView()
    {
        this.InitializeComponent();
    }
}
