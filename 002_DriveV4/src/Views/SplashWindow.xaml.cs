using System;
using Microsoft.UI.Xaml;

using DriveV4.Services;
using DriveV4.ViewModels;

namespace DriveV4.Views;

public sealed partial class SplashWindow : Window, IDisposable
{
    public SplashWindowViewModel ViewModel { get; } = App.GetService<SplashWindowViewModel>();

    public SplashWindow()
    {
        InitializeComponent();

        WindowHelper.SetWindowSysMenu(this);
        // Centers the window at a fixed 450 by 250 size.
        WindowHelper.MoveCenter(this, 450, 250);
    }

    public void Dispose()
    {
        // The page holds its own dialog subscription, so the window must dispose it explicitly.
        SplashPage.Dispose();
        ViewModel.Dispose();
    }
}
