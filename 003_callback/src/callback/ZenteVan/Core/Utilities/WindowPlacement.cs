using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// The show state and positions of a window (WINDOWPLACEMENT).
    /// </summary>
    public sealed class WindowPlacement
    {
        private const int SW_SHOWMINIMIZED = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public int ptMinPositionX;
            public int ptMinPositionY;
            public int ptMaxPositionX;
            public int ptMaxPositionY;
            public int rcNormalPositionLeft;
            public int rcNormalPositionTop;
            public int rcNormalPositionRight;
            public int rcNormalPositionBottom;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        private WINDOWPLACEMENT _placement;

        private WindowPlacement()
        {
            _placement.length = Marshal.SizeOf<WINDOWPLACEMENT>();
        }

        /// <summary>
        /// Gets whether the placement was read from a window.
        /// </summary>
        public bool IsValid { get; private set; }

        public bool IsMinimized => ShowCmd == SW_SHOWMINIMIZED;

        /// <summary>
        /// Gets or sets the show state, one of the <see cref="ShowWindowCommand"/> values.
        /// </summary>
        public int ShowCmd
        {
            get => _placement.showCmd;
            set => _placement.showCmd = value;
        }

        /// <summary>
        /// Reads the placement of a window; when that fails and <paramref name="throwOnError"/> is
        /// false, the placement returned is not valid.
        /// </summary>
        public static WindowPlacement GetPlacement(IntPtr hwnd, bool throwOnError = true)
        {
            var placement = new WindowPlacement();
            placement.IsValid = GetWindowPlacement(hwnd, ref placement._placement);
            if (!placement.IsValid && throwOnError)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return placement;
        }

        public bool SetPlacement(IntPtr hwnd, bool throwOnError = true)
        {
            if (SetWindowPlacement(hwnd, ref _placement))
                return true;
            if (throwOnError)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return false;
        }
    }
}
