using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

namespace ShellN
{
    // Windows SDK COM interfaces, coclasses and structures (shobjidl_core.h, exdisp.h,
    // oleacc.h, shtypes.h, windef.h, objidl.h). Each interface lists only the methods the library
    // calls; the slots before them are kept by _VtblGap placeholders so the vtable layout matches
    // the SDK.

    /// <summary>
    /// The tree control of the navigation pane.
    /// </summary>
    [ComImport]
    [Guid("028212A3-B627-47e9-8856-C14265554E4F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface INameSpaceTreeControl
    {
        /// <summary>Initialize, TreeAdvise.</summary>
        void _VtblGap1_2();

        [PreserveSig]
        HRESULT TreeUnadvise(int dwCookie);

        /// <summary>AppendRoot, InsertRoot, RemoveRoot, RemoveAllRoots.</summary>
        void _VtblGap2_4();

        [PreserveSig]
        HRESULT GetRootItems(out IShellItemArray ppsiaRootItems);

        [PreserveSig]
        HRESULT SetItemState(IShellItem psi, NSTCITEMSTATE nstcisMask, NSTCITEMSTATE nstcisFlags);

        [PreserveSig]
        HRESULT GetItemState(IShellItem psi, NSTCITEMSTATE nstcisMask, out NSTCITEMSTATE pnstcisFlags);

        [PreserveSig]
        HRESULT GetSelectedItems(out IShellItemArray psiaItems);

        [PreserveSig]
        HRESULT GetItemCustomState(IShellItem psi, out int piStateNumber);

        [PreserveSig]
        HRESULT SetItemCustomState(IShellItem psi, int iStateNumber);

        [PreserveSig]
        HRESULT EnsureItemVisible(IShellItem psi);

        [PreserveSig]
        HRESULT SetTheme([MarshalAs(UnmanagedType.LPWStr)] string pszTheme);

        [PreserveSig]
        HRESULT GetNextItem(IShellItem psi, NSTCGNI nstcgi, out IShellItem ppsiNext);

        [PreserveSig]
        HRESULT HitTest(ref POINT ppt, out IShellItem ppsiOut);

        [PreserveSig]
        HRESULT GetItemRect(IShellItem psi, out RECT prect);

        [PreserveSig]
        HRESULT CollapseAll();
    }

    /// <summary>
    /// The web browser object of a shell window. Its methods follow the 25 of IWebBrowser; Quit is
    /// the first method of IWebBrowserApp.
    /// </summary>
    [ComImport]
    [Guid("D30C1661-CDAF-11d0-8A3E-00C04FC9E26E")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    internal interface IWebBrowser2
    {
        /// <summary>The IWebBrowser methods, GoBack to get_Busy.</summary>
        void _VtblGap1_25();

        [PreserveSig]
        HRESULT Quit();
    }

    /// <summary>
    /// The service id under which a shell window gives out its IWebBrowser2.
    /// </summary>
    [ComImport]
    [Guid("0002DF05-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    internal interface IWebBrowserApp
    {
    }

    /// <summary>
    /// Info tip handler; the library only needs its interface id.
    /// </summary>
    [ComImport]
    [Guid("00021500-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IQueryInfo
    {
    }

    /// <summary>
    /// Sets the accessible name of a shell control.
    /// </summary>
    [ComImport]
    [Guid("95A391C5-9ED4-4c28-8401-AB9E06719E11")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IAccessibleObject
    {
        [PreserveSig]
        HRESULT SetAccessibleName([MarshalAs(UnmanagedType.LPWStr)] string pszName);
    }

    /// <summary>
    /// The common file open dialog (CLSID_FileOpenDialog).
    /// </summary>
    [ComImport]
    [Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7")]
    [ClassInterface(ClassInterfaceType.None)]
    internal class FileOpenDialog
    {
    }

    /// <summary>
    /// A size in pixels (SIZE).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct tagSIZE
    {
        public int cx;
        public int cy;
    }

    /// <summary>
    /// STRRET as laid out in a 64-bit process: the union of a string pointer, an offset and a
    /// MAX_PATH byte buffer starts at offset 8.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 272)]
    public struct STRRET_64
    {
        [FieldOffset(0)]
        public int uType;
        [FieldOffset(8)]
        public IntPtr pOleStr;
        [FieldOffset(8)]
        public int uOffset;
    }

    /// <summary>
    /// STRRET as laid out in a 32-bit process: the union starts at offset 4.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 264)]
    public struct STRRET_32
    {
        [FieldOffset(0)]
        public int uType;
        [FieldOffset(4)]
        public IntPtr pOleStr;
        [FieldOffset(4)]
        public int uOffset;
    }

    /// <summary>
    /// Destination context of a marshaling request (MSHCTX).
    /// </summary>
    public enum MSHCTX
    {
    }

    /// <summary>
    /// Why an interface is marshaled (MSHLFLAGS).
    /// </summary>
    [Flags]
    public enum MSHLFLAGS
    {
    }

    /// <summary>
    /// Storage item creation options (STORAGEITEM_FROM_SHELLITEM_CREATE_OPTIONS).
    /// </summary>
    [Flags]
    public enum STORAGEITEM_FROM_SHELLITEM_CREATE_OPTIONS
    {
    }
}
