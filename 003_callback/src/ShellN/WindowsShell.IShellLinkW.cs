/*
 * Declares the COM interface for reading and writing shell shortcut properties, with members in
 * native vtable order, so they must not be reordered. Getters fill a caller-supplied StringBuilder
 * whose size is passed as cch. Setters take plain strings marshaled as wide-character pointers.
 * Each call returns its HRESULT instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using callback.ZenteVan.Core.WindowsShell;

namespace ShellN
{
    [ComImport]
    [Guid("000214f9-0000-0000-c000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IShellLinkW
    {
        /// <summary>
        /// pszFile is a StringBuilder, so the path written by the shell is seen by the caller;
        /// cch gives the buffer size in characters.
        /// </summary>
        [PreserveSig]
        HRESULT GetPath([MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, ref WIN32_FIND_DATA pfd,
            uint fFlags);

        /// <summary>
        /// ppidl receives a native item ID list that the caller owns and must free with the COM
        /// task allocator.
        /// </summary>
        [PreserveSig] HRESULT GetIDList(out IntPtr ppidl);

        [PreserveSig] HRESULT SetIDList(IntPtr pidl);

        /// <summary>
        /// cch must not exceed the builder's capacity: for new StringBuilder(260), pass 260 so the
        /// shell writes within the buffer.
        /// </summary>
        [PreserveSig] HRESULT GetDescription([MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cch);

        [PreserveSig] HRESULT SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);

        [PreserveSig] HRESULT GetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);

        [PreserveSig] HRESULT SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);

        [PreserveSig] HRESULT GetArguments([MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);

        [PreserveSig] HRESULT SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);

        /// <summary>
        /// The hotkey holds the virtual-key code in the low byte and the modifier flags in the high
        /// byte.
        /// </summary>
        [PreserveSig] HRESULT GetHotkey(out ushort pwHotkey);

        [PreserveSig] HRESULT SetHotkey(ushort wHotkey);

        [PreserveSig] HRESULT GetShowCmd(out SW piShowCmd);

        [PreserveSig] HRESULT
            SetShowCmd(SW iShowCmd);

        [PreserveSig]
        HRESULT GetIconLocation([MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cch, out int piIcon);

        [PreserveSig]
        HRESULT SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);

        [PreserveSig]
        HRESULT SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, uint dwReserved);

        /// <summary>
        /// hwnd is the parent for any UI that Resolve shows while it looks for a moved target; the
        /// SLR flags decide whether that UI appears.
        /// </summary>
        [PreserveSig] HRESULT Resolve(IntPtr hwnd, SLR fFlags);

        [PreserveSig] HRESULT SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
    }
}
