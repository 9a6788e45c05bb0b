/*
 * Mirrors the native drop-description struct used with drag images: an image type plus two inline
 * Unicode text buffers, each MAX_PATH characters long.
 */
using System.Runtime.InteropServices;

using ShellN;

namespace callback.ZenteVan.Core.WindowsShell
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DROPDESCRIPTION
    {
        public DROPIMAGETYPE type;
        /// <summary>
        /// The character count includes the terminator, so longer text is cut to MAX_PATH minus one
        /// characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Shlobj.MAX_PATH)]
        public string szMessage;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Shlobj.MAX_PATH)]
        public string szInsert;

        public override string ToString() => $"{type} '{szMessage}' '{szInsert}'";
    }
}
