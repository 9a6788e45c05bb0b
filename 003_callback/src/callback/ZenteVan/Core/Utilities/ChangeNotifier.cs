/*
 * Watches shell change notifications by registering a hidden message-only window with the shell
 * and pumping its messages on a dedicated background STA thread. The constructor starts that
 * thread and blocks until registration has either succeeded or failed, rethrowing any failure on
 * the caller's thread. Each notification arrives as the custom message; its data is locked, raised
 * through Notify and then unlocked. Dispose posts WM_CLOSE to the window, whose handler
 * deregisters, destroys the window and ends the message loop, after which the thread unregisters
 * the window class.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// Listens to shell change notifications for an item (and, when recursive, what lies below
    /// it). The shell posts them to a hidden message-only window that runs on the notifier's own
    /// STA thread, where <see cref="Notify"/> is raised.
    /// </summary>
    public sealed class ChangeNotifier : IDisposable
    {
        private const int WM_CLOSE = 0x0010;
        private const int WM_USER = 0x0400;
        /// <summary>
        /// A window whose parent is HWND_MESSAGE is message-only: it is never shown and only
        /// receives messages sent or posted to it.
        /// </summary>
        private static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

        private delegate IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WNDCLASSEX
        {
            public int cbSize;
            public int style;
            public WndProc lpfnWndProc;
            public int cbClsExtra;
            public int cbWndExtra;
            public IntPtr hInstance;
            public IntPtr hIcon;
            public IntPtr hCursor;
            public IntPtr hbrBackground;
            public string lpszMenuName;
            public string lpszClassName;
            public IntPtr hIconSm;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SHChangeNotifyEntry
        {
            public IntPtr pidl;
            /// <summary>
            /// A bool field in a sequential struct marshals as a 4-byte Win32 BOOL by default.
            /// </summary>
            public bool fRecursive;
        }

        [DllImport("user32.dll", EntryPoint = "RegisterClassExW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern ushort RegisterClassEx(ref WNDCLASSEX lpwcx);

        [DllImport("user32.dll", EntryPoint = "UnregisterClassW", CharSet = CharSet.Unicode)]
        private static extern bool UnregisterClass(string lpClassName, IntPtr hInstance);

        [DllImport("user32.dll", EntryPoint = "CreateWindowExW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateWindowEx(int dwExStyle, string lpClassName, string lpWindowName, int dwStyle,
            int x, int y, int nWidth, int nHeight, IntPtr hWndParent, IntPtr hMenu, IntPtr hInstance, IntPtr lpParam);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "DefWindowProcW")]
        private static extern IntPtr DefWindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "GetMessageW")]
        private static extern int GetMessage(out MSG lpMsg, IntPtr hWnd, int wMsgFilterMin, int wMsgFilterMax);

        [DllImport("user32.dll")]
        private static extern bool TranslateMessage(ref MSG lpMsg);

        [DllImport("user32.dll", EntryPoint = "DispatchMessageW")]
        private static extern IntPtr DispatchMessage(ref MSG lpMsg);

        [DllImport("user32.dll", EntryPoint = "PostMessageW")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern void PostQuitMessage(int nExitCode);

        [DllImport("kernel32.dll", EntryPoint = "GetModuleHandleW", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("shell32.dll")]
        private static extern uint SHChangeNotifyRegister(IntPtr hwnd, SHCNRF fSources, SHCNE fEvents, int wMsg, int cEntries,
            [In] SHChangeNotifyEntry[] pshcne);

        /// <summary>
        /// A fresh GUID per instance lets several notifiers in one process each register their own
        /// class, since registering an existing class name fails.
        /// </summary>
        private readonly string _className = "ChangeNotifier_" + Guid.NewGuid().ToString("N");
        /// <summary>
        /// The delegate is held in a field so the garbage collector keeps it alive for as long as
        /// native code may call it as the window procedure.
        /// </summary>
        private readonly WndProc _wndProc;
        /// <summary>
        /// The absolute message number, e.g. an offset of 1 gives 0x0401.
        /// </summary>
        private readonly int _message;
        private readonly Thread _thread;
        /// <summary>
        /// Written by the worker thread, and swapped to zero by Dispose so that only the first call
        /// closes the window.
        /// </summary>
        private IntPtr _hwnd;
        private uint _registration;
        /// <summary>
        /// Written by the worker before it sets the started event and read by the constructor only
        /// after the wait, so the event orders the two.
        /// </summary>
        private Exception _startError;

        /// <summary>
        /// Starts listening.
        /// </summary>
        /// <param name="idList">The item to watch; null watches the whole namespace.</param>
        /// <param name="recursive">Whether changes below the item are reported too.</param>
        /// <param name="events">The events to report.</param>
        /// <param name="message">The notification message, as an offset from WM_USER.</param>
        /// <param name="sources">The kinds of notification sources to listen to.</param>
        public ChangeNotifier(ShellItemIdList idList, bool recursive, SHCNE events, int message, SHCNRF sources)
        {
            _wndProc = WindowProc;
            _message = WM_USER + message;
            using (var started = new ManualResetEventSlim())
            {
                // A background thread does not keep the process alive if the notifier is never
                // disposed.
                _thread = new Thread(() => Run(idList, recursive, events, sources, started))
                {
                    Name = nameof(ChangeNotifier),
                    IsBackground = true
                };
                // The apartment state can only be set before the thread starts.
                _thread.SetApartmentState(ApartmentState.STA);
                _thread.Start();
                // Returns on success and on failure alike, because Run sets the event on both
                // paths.
                started.Wait();
            }
            if (_startError != null)
                throw _startError;
        }

        /// <summary>
        /// Raised, on the notifier's thread, for each change notification.
        /// </summary>
        public event EventHandler<ChangeNotifyEventArgs> Notify;

        private void Run(ShellItemIdList idList, bool recursive, SHCNE events, SHCNRF sources, ManualResetEventSlim started)
        {
            // The module handle of the process executable, used both to register and to unregister
            // the class.
            var instance = GetModuleHandle(null);
            try
            {
                var windowClass = new WNDCLASSEX
                {
                    cbSize = Marshal.SizeOf<WNDCLASSEX>(),
                    lpfnWndProc = _wndProc,
                    hInstance = instance,
                    lpszClassName = _className
                };
                // RegisterClassEx returns a zero atom on failure.
                if (RegisterClassEx(ref windowClass) == 0)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                _hwnd = CreateWindowEx(0, _className, null, 0, 0, 0, 0, 0, HWND_MESSAGE, IntPtr.Zero, instance, IntPtr.Zero);
                if (_hwnd == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                // With no item id list the pidl stays zero, which asks for the whole namespace.
                var entry = new SHChangeNotifyEntry { fRecursive = recursive };
                if (idList != null)
                    entry.pidl = idList.CopyToPointer();
                try
                {
                    // New delivery hands over a lock handle read through SHChangeNotification_Lock.
                    _registration = SHChangeNotifyRegister(_hwnd, sources | SHCNRF.SHCNRF_NewDelivery, events, _message, 1, new[] { entry });
                }
                finally
                {
                    // The copied id list is freed whether or not registration succeeded; freeing a
                    // zero pointer does nothing.
                    Marshal.FreeCoTaskMem(entry.pidl);
                }
                if (_registration == 0)
                    throw new InvalidOperationException("The shell refused the change notification registration.");
            }
            catch (Exception e)
            {
                // Undoes whatever was created, then releases the waiting constructor so it can
                // rethrow; the thread then ends.
                _startError = e;
                if (_hwnd != IntPtr.Zero)
                    DestroyWindow(_hwnd);
                UnregisterClass(_className, instance);
                started.Set();
                return;
            }

            started.Set();
            // GetMessage returns 0 on WM_QUIT and -1 on error, so the loop ends on either.
            while (GetMessage(out var msg, IntPtr.Zero, 0, 0) > 0)
            {
                TranslateMessage(ref msg);
                DispatchMessage(ref msg);
            }
            // The window was already destroyed by the WM_CLOSE handler, so only the class remains
            // to be removed.
            UnregisterClass(_className, instance);
        }

        private IntPtr WindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            if (msg == _message)
            {
                // With new delivery, wParam carries the shared change handle and lParam the
                // sending process id, which the lock needs to read the event and its two item id
                // lists.
                var handle = ShellUtilities.ChangeNotificationLock(wParam, lParam.ToInt32(), out var idList1, out var idList2, out var @event);
                // A zero handle means nothing could be read, and the message is dropped without
                // raising Notify.
                if (handle != IntPtr.Zero)
                {
                    try
                    {
                        Notify?.Invoke(this, new ChangeNotifyEventArgs(@event, idList1, idList2));
                    }
                    finally
                    {
                        // Unlocking in finally keeps the shared memory from staying locked when a
                        // handler throws.
                        ShellUtilities.ChangeNotificationUnlock(handle);
                    }
                }
                return IntPtr.Zero;
            }

            if (msg == WM_CLOSE)
            {
                // Deregistering first stops further notifications before the window goes away; the
                // quit message then ends the message loop in Run.
                ShellUtilities.ChangeNotifyDeregister(_registration);
                DestroyWindow(hWnd);
                PostQuitMessage(0);
                return IntPtr.Zero;
            }

            return DefWindowProc(hWnd, msg, wParam, lParam);
        }

        /// <summary>
        /// Stops listening; waits for a notification being raised to finish, unless called from a
        /// Notify handler.
        /// </summary>
        public void Dispose()
        {
            // Only the caller that swaps out a nonzero handle goes on, so repeated or concurrent
            // calls post WM_CLOSE once.
            var hwnd = Interlocked.Exchange(ref _hwnd, IntPtr.Zero);
            if (hwnd == IntPtr.Zero)
                return;

            // Posting rather than destroying here lets the worker thread, which created the
            // window, destroy it itself.
            PostMessage(hwnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            // From a Notify handler the current thread is the worker, and joining itself would
            // never return; the close is then handled once the handler returns.
            if (Thread.CurrentThread != _thread)
                _thread.Join();
        }
    }
}
