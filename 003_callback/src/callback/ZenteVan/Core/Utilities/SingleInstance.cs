using System.Runtime.InteropServices;

namespace callback.ZenteVan.Core.Utilities;

/// <summary>
/// Supports ensuring that only a single instance of a Windows Forms or WPF application is run at a time.
/// </summary>
public sealed class SingleInstance {
    /// <summary>
    /// Initializes a new instance of the <see cref="SingleInstance"/> class.
    /// </summary>
    /// <param name="uniqueName">A unique name used for the instance's mutex and window messages.</param>
    public SingleInstance(string uniqueName) {
        if (uniqueName == null) {
            throw new ArgumentNullException("uniqueName");
        }

        // With initiallyOwned set to true, ownership is granted only if this call creates the
        // mutex. If another process already created it, this instance does not own it.
        Mutex = new Mutex(true, uniqueName);
        // RegisterWindowMessage returns the same ID for the same string in every process, so all
        // instances agree on Message.
        Message = RegisterWindowMessage("WM_" + uniqueName);
    }

    /// <summary>
    /// Gets the single instance mutex.
    /// </summary>
    public Mutex Mutex { get; }

    /// <summary>
    /// Gets the unique application message ID.
    /// </summary>
    public int Message { get; }

    /// <summary>
    /// Runs the provided action if this is the first instance of the application.
    /// </summary>
    /// <param name="action">The action to run.</param>
    public void RunFirstInstance(Action action) {
        RunFirstInstance(action, IntPtr.Zero, IntPtr.Zero);
    }

    /// <summary>
    /// Runs the provided action if this is the first instance of the application.
    /// </summary>
    /// <param name="action">The action to run.</param>
    /// <param name="wParam">The message's <c>wParam</c> if the application is not run.</param>
    /// <param name="lParam">The message's <c>lParam</c> if the application is not run.</param>
    public void RunFirstInstance(Action action, IntPtr wParam, IntPtr lParam) {
        if (action == null) {
            throw new ArgumentNullException("action");
        }

        // A false result means a running instance was signaled instead, and the action is skipped.
        if (WaitForMutex(wParam, lParam)) {
            try {
                action();
            }
            finally {
                if (_ownsMutex) {
                    ReleaseMutex();
                }
            }
        }
    }

    /// <summary>
    /// Activates the specified window.
    /// </summary>
    /// <param name="hwnd">The window's handle.</param>
    public static void ActivateWindow(IntPtr hwnd) {
        // A zero handle is ignored and never reaches the native calls.
        if (hwnd == IntPtr.Zero) {
            return;
        }

        SetForegroundWindow(hwnd);
        WindowsUtilities.ActivateModalWindow(hwnd);
    }

    /// <summary>
    /// Handles processing window messages.
    /// </summary>
    /// <param name="hwnd">The window's handle.</param>
    /// <param name="message">The message.</param>
    /// <param name="wParam">Message parameter.</param>
    /// <param name="lParam">Message parameter.</param>
    /// <param name="restorePlacement"><c>True</c> to restore the window placement.</param>
    /// <param name="activate"><c>True</c> to activate the window.</param>
    /// <param name="handled">Indcates that the message was handled.</param>
    /// <returns></returns>
    public IntPtr OnWndProc(IntPtr hwnd, int message, IntPtr wParam, IntPtr lParam, bool restorePlacement, bool activate, ref bool handled) {
        // Other messages leave handled untouched and still return zero.
        if (message == Message) {
            if (restorePlacement) {
                var placement = WindowPlacement.GetPlacement(hwnd, false);

                // Only a valid placement of a minimized window is changed, and it goes back to the
                // normal state. Maximized or normal windows keep their placement.
                if (placement.IsValid && placement.IsMinimized) {
                    placement.ShowCmd = (int)ShowWindowCommand.Normal;
                    placement.SetPlacement(hwnd);
                }
            }

            if (activate) {
                SetForegroundWindow(hwnd);
                WindowsUtilities.ActivateModalWindow(hwnd);
            }

            handled = true;
        }

        return IntPtr.Zero;
    }

    /// <summary>
    /// Releases the application mutex.
    /// </summary>
    public void ReleaseMutex() {
        Mutex.ReleaseMutex();
    }

    /// <summary>
    /// Waits for the mutex.
    /// </summary>
    /// <param name="wParam">The message's <c>wParam</c> if the application is not run.</param>
    /// <param name="lParam">The message's <c>lParam</c> if the application is not run.</param>
    /// <returns><c>True</c> if this is the first instance of the application.</returns>
    public bool WaitForMutex(IntPtr wParam, IntPtr lParam) {
        // The SingleInstanceForce command-line argument, which defaults to false, bypasses the
        // mutex check.
        return WaitForMutex(CommandLine.GetArgument<bool>("SingleInstanceForce", false), wParam, lParam);
    }

    /// <summary>
    /// Waits for the mutex.
    /// </summary>
    /// <param name="force">Force this instance?</param>
    /// <param name="wParam">The message's <c>wParam</c> if the application is not run.</param>
    /// <param name="lParam">The message's <c>lParam</c> if the application is not run.</param>
    /// <returns><c>True</c> if this is the first instance of the application.</returns>
    public bool WaitForMutex(bool force, IntPtr wParam, IntPtr lParam) {
        bool firstInstance = PrivateWaitForMutext(force);

        if (!firstInstance) {
            // This broadcasts to every top-level window. A running instance that routes messages
            // through OnWndProc recognizes Message and receives wParam and lParam unchanged.
            PostMessage((IntPtr)HWND_BROADCAST, Message, wParam, lParam);
        }

        return firstInstance;
    }

    private const int HWND_BROADCAST = 0xffff;

    private bool _ownsMutex;

    [DllImport("user32")]
    private static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

    [DllImport("user32", CharSet = CharSet.Unicode)]
    private static extern int RegisterWindowMessage(string message);

    [DllImport("user32")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    private bool PrivateWaitForMutext(bool force) {
        // Forcing returns true without waiting, so no message is posted.
        if (force) {
            _ownsMutex = false;
            return true;
        }

        try {
            // A zero timeout returns false at once if another process holds the mutex.
            return _ownsMutex = Mutex.WaitOne(TimeSpan.Zero, true);
        }
        catch (AbandonedMutexException) {
            return _ownsMutex = true;
        }
    }
}
