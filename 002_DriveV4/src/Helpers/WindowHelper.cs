using System.Runtime.InteropServices;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using WinRT.Interop;

namespace DriveV4;

/// <summary>
/// Window operations WinUI doesn't offer itself (Win32 through the window handle).
/// </summary>
public static class WindowHelper
{
    private const int SW_RESTORE = 9;
    private const int GWL_STYLE = -16;
    private const int WS_SYSMENU = 0x00080000;

    /// <summary>
    /// Shows the window (restoring it when minimized or hidden) and brings it to the front.
    /// Callable from any thread (a toast click arrives on a background thread): the call moves to the window's.
    /// </summary>
    public static void ShowWindow(Window window)
    {
        if (!window.DispatcherQueue.HasThreadAccess)
        {
            window.DispatcherQueue.TryEnqueue(() => ShowWindow(window));
            return;
        }
        var hwnd = WindowNative.GetWindowHandle(window);
        window.AppWindow.Show();
        NativeShowWindow(hwnd, SW_RESTORE);
        BringToForeground(window);
    }

    public static void BringToForeground(Window window)
    {
        var hwnd = WindowNative.GetWindowHandle(window);
        SetForegroundWindow(hwnd);
        window.Activate();
    }

    /// <summary>
    /// Takes the system menu (icon, minimize, maximize, close) off the title bar, e.g. for the splash.
    /// </summary>
    public static void SetWindowSysMenu(Window window)
    {
        var hwnd = WindowNative.GetWindowHandle(window);
        SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
    }

    /// <summary>
    /// Sizes the window to width x height (pixels) and centres it in the work area of its display.
    /// </summary>
    public static void MoveCenter(Window window, int width, int height)
    {
        var appWindow = window.AppWindow;
        var workArea = DisplayArea.GetFromWindowId(appWindow.Id, DisplayAreaFallback.Primary).WorkArea;
        appWindow.MoveAndResize(new Windows.Graphics.RectInt32(
            workArea.X + (workArea.Width - width) / 2,
            workArea.Y + (workArea.Height - height) / 2,
            width,
            height));
    }

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    private static extern bool NativeShowWindow(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll", EntryPoint = "GetWindowLongW")]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll", EntryPoint = "SetWindowLongW")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
}
