/*
 * Sequential interop struct laid out as a window message: a handle, a message id, two
 * pointer-sized parameters, a time, and the point split into x and y ints.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace callback.ZenteVan.Core.Utilities
{
    [StructLayout(LayoutKind.Sequential), Serializable]
    public struct MSG
    {
        [SecurityCritical]
        public IntPtr hwnd;
        [SecurityCritical]
        public int message;
        [SecurityCritical]
        public IntPtr wParam;
        [SecurityCritical]
        public IntPtr lParam;
        [SecurityCritical]
        public int time;
        /// <summary>
        /// Two separate int fields give the same sequential memory layout as a nested point struct
        /// would.
        /// </summary>
        [SecurityCritical]
        public int pt_x;
        [SecurityCritical]
        public int pt_y;
    }
}
