/*
 * Declares shell32, shlwapi and Windows.Storage entry points and builds helpers on them. ToPIDL
 * copies an item ID list into owned COM memory. GetItemIconHandle goes from a shell item to its
 * parent folder and child ID. It maps that ID to a system image list index, then extracts an icon
 * from the chosen image list. The property store helpers read a single key into a disposable
 * PropVariant and either convert it or return it raw. Every lookup falls back to a default or
 * false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using callback.ZenteVan.Core;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsPropertySystem;
using WindowsShell = callback.ZenteVan.Core.WindowsShell;

namespace ShellN;

internal static class Extensions
{
    public static ComMemory ToPIDL(this IWithIdList idList)
    {
        // A null wrapper or a null ID list gives null, not an empty ComMemory.
        if (idList == null || idList.IdList == null) return null;
        var ci = idList.IdList.CopyToPointer(out var s);
        // The returned ComMemory owns the copied pointer and frees it on Dispose.
        return new ComMemory(ci, s);
    }

    public static readonly Guid SID_STopLevelBrowser = new("4c96be40-915c-11cf-99d3-00aa004ae837");

    /// <summary>
    /// Guid parameters marked LPStruct are passed as pointers to a GUID, which matches the
    /// REFIID/REFKNOWNFOLDERID arguments.
    /// </summary>
    [DllImport("Windows.Storage.dll", SetLastError = false)]
    public static extern HRESULT CreateStorageItemFromShellItem(
        IShellItem item,
        ref STORAGEITEM_FROM_SHELLITEM_CREATE_OPTIONS options,
        [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
        [MarshalAs(UnmanagedType.IInspectable)] out object ppv
    );

    [DllImport("shell32.dll", SetLastError = false)]
    public static extern HRESULT SHCreateItemInKnownFolder(
        [MarshalAs(UnmanagedType.LPStruct)] Guid kfid,
        WindowsShell.KNOWN_FOLDER_FLAG dwKFFlags,
        [MarshalAs(UnmanagedType.LPWStr)] string pszItem,
        [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
        [MarshalAs(UnmanagedType.IUnknown)] out object ppv
    );

    [DllImport("shell32.dll", SetLastError = false)]
    public static extern HRESULT SHCreateItemFromParsingName([MarshalAs(UnmanagedType.LPWStr)] string pszPath,
        IBindCtx pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
        [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

    [DllImport("shell32.dll", SetLastError = false)]
    public static extern HRESULT SHCreateItemFromIDList(IntPtr pidl,
        [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
        [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

    [DllImport("shell32.dll", SetLastError = false)]
    public static extern HRESULT SHGetItemFromDataObject(
        IDataObject pdtobj,
        WindowsShell.DATAOBJ_GET_ITEM_FLAGS dwFlags,
        [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
        [MarshalAs(UnmanagedType.IUnknown)] out object ppv
    );

    [DllImport("shell32.dll", SetLastError = false)]
    public static extern HRESULT SHGetIDListFromObject([MarshalAs(UnmanagedType.IUnknown)] object punk, out IntPtr ppidl);

    [DllImport("shell32.dll", SetLastError = false)]
    public static extern HRESULT SHGetImageList(
        WindowsShell.SHIL iImageList,
        [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
        [MarshalAs(UnmanagedType.IUnknown)] out object ppv
    );

    [DllImport("shell32.dll", SetLastError = false)]
    public static extern int SHMapPIDLToSystemImageListIndex(IShellFolder pshf, IntPtr pidl, out int piIndexSel);

    [DllImport("shell32.dll", SetLastError = false)]
    public static extern HRESULT SHOpenFolderAndSelectItems(
        IntPtr pidlFolder, int cidl, IntPtr[] apidl, WindowsShell.OFASI dwFlags
    );

    [DllImport("shell32.dll", SetLastError = false)]
    public static extern HRESULT SHCreateItemWithParent(
        IntPtr pidlParent,
        IShellFolder psfParent,
        IntPtr pidl,
        [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
        [MarshalAs(UnmanagedType.IUnknown)] out object ppv
    );

    [DllImport("shell32.dll", SetLastError = false)]
    public static extern bool ILIsEqual(IntPtr pidl1, IntPtr pidl2);

    /// <summary>
    /// The return value is marshaled as an IImageList interface rather than as a raw handle.
    /// </summary>
    [DllImport("shell32.dll", EntryPoint = "SHGetFileInfo", CharSet = CharSet.Unicode)]
    private static extern IImageList SHGetFileInfoAsImageList(
        string pszPath,
        int dwFileAttributes,
        ref SHFILEINFO psfi,
        int cbFileInfo,
        int uFlags);

    /// <summary>
    /// The last argument is a raw pointer, so IntPtr.Zero can be passed when the child ID is not
    /// wanted.
    /// </summary>
    [DllImport("shell32.dll", SetLastError = false)]
    public static extern HRESULT SHBindToParent(IntPtr pidl, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv, IntPtr ppidlLast);

    /// <summary>
    /// The BSTR result is marshaled to a managed string and released by the marshaler.
    /// </summary>
    [DllImport("shlwapi.dll", SetLastError = false)]
    public static extern HRESULT StrRetToBSTR(IntPtr pstr, IntPtr pidl, [MarshalAs(UnmanagedType.BStr)] out string pbstr);

    public static IImageList GetImageList(WindowsShell.SHIL shil)
    {
        // The HRESULT is ignored, and a failed call leaves result null, which the cast below
        // returns as null.
        SHGetImageList(shil, typeof(IImageList).GUID, out var result);

        return result as IImageList;
    }

    public static IntPtr GetItemIconHandle(IShellItem item, WindowsShell.SHIL shil)
    {
        if (item is not IParentAndItem pai) return IntPtr.Zero;
        IShellFolder parent;
        IntPtr itemId;
        try
        {
            // IntPtr.Zero skips the parent ID output. Both an error HRESULT and a thrown exception
            // end with IntPtr.Zero.
            if (pai.GetParentAndItem(IntPtr.Zero, out parent, out itemId).IsError) return IntPtr.Zero;
        }
        catch
        {
            return IntPtr.Zero;
        }

        var iindex = SHMapPIDLToSystemImageListIndex(parent, itemId, out var _);
        // The child ID is only needed for the index lookup, so it is freed right after.
        Marshal.FreeCoTaskMem(itemId);
        var iml = GetImageList(shil);
        if (iml == null) return IntPtr.Zero;
        // The returned HICON belongs to the caller, who must release it with DestroyIcon.
        iml.GetIcon(iindex, WindowsShell.ILD.ILD_NORMAL, out var icon);
        return icon;
    }

    public static IDictionary<PropertyKey, object> GetProperties(this IPropertyStore ps)
    {
        // Wraps the store in a dictionary keyed by PropertyKey.
        return new PropertyStoreDictionary(ps);
    }

    public static IDictionary<string, object> GetProperties(this INamedPropertyStore ps)
    {
        return new NamedPropertyStoreDictionary(ps);
    }

    public static T GetValue<T>(this IPropertyStore ps, PropertyKey pk, T defaultValue = default)
    {
        if (ps == null) return defaultValue;
        using var prop = new PropVariant();
        // The PropVariant is disposed at the end of the method, so the value is converted before
        // that happens.
        if (ps.GetValue(ref pk, prop).IsFalse) return defaultValue;
        // defaultValue is also passed to the converter along with the value.
        return Conversions.ChangeType(prop.Value, defaultValue);
    }

    public static bool TryGetValue<T>(this IPropertyStore ps, PropertyKey pk, out T value)
    {
        if (ps == null)
        {
            value = default;
            return false;
        }
        using var prop = new PropVariant();
        if (ps.GetValue(ref pk, prop).IsFalse)
        {
            value = default;
            return false;
        }
        // A failed conversion returns false, with value set by the converter.
        return Conversions.TryChangeType(prop.Value, out value);
    }

    public static object GetValue(this IPropertyStore ps, PropertyKey pk, object defaultValue = null)
    {
        if (ps == null) return defaultValue;
        using var prop = new PropVariant();
        if (ps.GetValue(ref pk, prop).IsFalse) return defaultValue;
        return Conversions.ChangeType(prop.Value, defaultValue);
    }

    public static bool TryGetValue(this IPropertyStore ps, PropertyKey pk, out object value)
    {
        if (ps == null)
        {
            value = null;
            return false;
        }
        using var prop = new PropVariant();
        if (ps.GetValue(ref pk, prop).IsFalse)
        {
            value = null;
            return false;
        }
        // No conversion is done here: the raw variant value is handed back as it is.
        value = prop.Value;
        return true;
    }
}

    /// <summary>
    /// With CharSet.Auto the strings are marshaled as Unicode on current Windows. The two buffers
    /// are fixed at 260 (MAX_PATH) and 80 characters, as in the native layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }
