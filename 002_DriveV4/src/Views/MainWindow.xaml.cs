/*
 * Sets up the main window: it sets a window icon where title bar customization is supported, then
 * sizes the window to the view model's Size value and centers it in the work area of its display,
 * or of the primary display as a fallback.
 */
using DriveV4.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using WinRT.Interop;

namespace DriveV4.Views;

public sealed partial class MainWindow : Window
{
    private MainWindowViewModel ViewModel { get; } = App.GetService<MainWindowViewModel>();

    public MainWindow()
    {
        InitializeComponent();

        if (AppWindowTitleBar.IsCustomizationSupported())
        {
            //https://learn.microsoft.com/ja-jp/windows/apps/develop/title-bar?tabs=wasdk
            var appWindow = AppWindow.GetFromWindowId(Win32Interop.GetWindowIdFromWindow(WindowNative.GetWindowHandle(this)));
            appWindow.SetIcon("Assets\\icon.ico");
        }

        MoveCenter();
    }

    private void MoveCenter()
    {
        var displayArea = DisplayArea.GetFromWindowId(Win32Interop.GetWindowIdFromWindow(WindowNative.GetWindowHandle(this)), DisplayAreaFallback.Primary);
        var workArea = displayArea.WorkArea;

        // Example: a work area at X 0 with width 1920 and a window width of 1200 gives x = 0 + 720
        // / 2 = 360.
        int x = workArea.X + (workArea.Width - ViewModel.Size.Value.Width) / 2;
        int y = workArea.Y + (workArea.Height - ViewModel.Size.Value.Height) / 2;

        AppWindow.MoveAndResize(new Windows.Graphics.RectInt32(x, y, ViewModel.Size.Value.Width, ViewModel.Size.Value.Height));
    }
}
