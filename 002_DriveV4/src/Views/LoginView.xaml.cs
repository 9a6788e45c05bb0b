/*
 * Login control whose Enter key runs the view model's login command, resolved through
 * App.GetService, when that command can execute.
 */
using Windows.System;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Controls;
using DriveV4.ViewModels;

namespace DriveV4.Views;

public sealed partial class LoginView : UserControl
{
    private LoginPanelViewModel ViewModel { get; } = App.GetService<LoginPanelViewModel>();

    public LoginView()
    {
        InitializeComponent();
    }

    private void UIElement_OnKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Checking CanExecute first stops Enter from starting a login while the command is
        // disabled.
        if (e.Key == VirtualKey.Enter && ViewModel.LoginCommand.CanExecute())
        {
            ViewModel.LoginCommand.Execute(R3.Unit.Default);
        }
    }
}
