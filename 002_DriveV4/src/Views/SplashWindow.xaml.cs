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
        // The start-up update dialogs show on the splash page, so the main window that
        // InitializeNotification shows must not cover it while the splash lives.
        if (AppWindow.Presenter is Microsoft.UI.Windowing.OverlappedPresenter presenter) presenter.IsAlwaysOnTop = true;
    }

    public void Dispose()
    {
        // The page holds its own dialog subscription, so the window must dispose it explicitly.
        SplashPage.Dispose();
        ViewModel.Dispose();
    }
}
