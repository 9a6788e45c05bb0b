using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using callback.ZenteVan.Core.WindowsShell;
using ShellN;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// Window and process helpers over user32.
    /// </summary>
    public static class WindowsUtilities
    {
        private static readonly Lazy<Version> _kernelVersion = new Lazy<Version>(GetKernelVersion, true);

        [DllImport("user32.dll")]
        private static extern IntPtr GetParent(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetClassNameW", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern IntPtr GetLastActivePopup(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsWindowEnabled(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

        [DllImport("user32.dll", EntryPoint = "SetPropW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool SetProp(IntPtr hWnd, string lpString, IntPtr hData);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SWP uFlags);

        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetFocus();

        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// Gets the version of the Windows kernel (ntoskrnl.exe, with its build revision), or null
        /// when not on Windows.
        /// </summary>
        public static Version KernelVersion => _kernelVersion.Value;

        private static Version GetKernelVersion()
        {
            if (!OperatingSystem.IsWindows())
                return null;

            try
            {
                var info = FileVersionInfo.GetVersionInfo(Path.Combine(Environment.SystemDirectory, "ntoskrnl.exe"));
                return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
            }
            catch (FileNotFoundException)
            {
                return Environment.OSVersion.Version;
            }
        }

        /// <summary>
        /// Gets whether the process runs the Windows Explorer executable; null when the process is
        /// null or its executable cannot be read.
        /// </summary>
        public static bool? IsWindowsExplorer(Process process)
        {
            if (process == null)
                return null;

            try
            {
                var explorer = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");
                return string.Equals(process.MainModule?.FileName, explorer, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception e) when (e is System.ComponentModel.Win32Exception || e is InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets whether <paramref name="parent"/> is the parent or owner of
        /// <paramref name="hwnd"/>, directly or further up.
        /// </summary>
        public static bool IsParentWindow(IntPtr parent, IntPtr hwnd)
        {
            if (parent == IntPtr.Zero || hwnd == IntPtr.Zero)
                return false;

            return hwnd.EnumerateParentWindows().Contains(parent);
        }

        /// <summary>
        /// Enumerates the parent (or, for a top-level window, owner) of the window, then its
        /// parent, up to the last one.
        /// </summary>
        public static IEnumerable<IntPtr> EnumerateParentWindows(this IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero)
                yield break;

            for (var current = GetParent(hwnd); current != IntPtr.Zero; current = GetParent(current))
            {
                yield return current;
            }
        }

        /// <summary>
        /// Gets the class name of the window, for example "CabinetWClass" for an Explorer window;
        /// null when the window is not valid.
        /// </summary>
        public static string GetWindowClass(this IntPtr hwnd)
        {
            var sb = new StringBuilder(256);
            return GetClassName(hwnd, sb, sb.Capacity) > 0 ? sb.ToString() : null;
        }

        /// <summary>
        /// Gets the id of the process that created the window; 0 when the window is not valid.
        /// </summary>
        public static int GetWindowProcessId(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero)
                return 0;

            GetWindowThreadProcessId(hwnd, out var processId);
            return processId;
        }

        /// <summary>
        /// Brings forward the modal window (for example a dialog box) that the window is waiting
        /// on, if any.
        /// </summary>
        public static void ActivateModalWindow(IntPtr hwnd)
        {
            if (hwnd == IntPtr.Zero)
                return;

            var popup = GetLastActivePopup(hwnd);
            if (popup != IntPtr.Zero && popup != hwnd && IsWindowEnabled(popup))
            {
                SetForegroundWindow(popup);
            }
        }

        /// <summary>
        /// Runs the function on its own STA thread, so shell UI it shows (menus, dialogs) does not
        /// depend on the caller's thread.
        /// </summary>
        public static Task<T> DoModelessAsync<T>(Func<T> func)
        {
            return TaskUtilities.StartSTAThreadTask(func);
        }
    }
}
