namespace callback.ZenteVan.Core.WindowsShell
{
    using System.Runtime.InteropServices;

    // Windows SDK coclasses (shobjidl_core.h, thumbcache.h) and result codes (winerror.h).
    // Creating one of these classes creates the COM object; the library then casts it to the
    // interface it needs.

    /// <summary>
    /// The shell's "New" menu (CLSID_NewMenu).
    /// </summary>
    [ComImport]
    [Guid("D969A300-E7FF-11d0-A93B-00A0C90F2719")]
    [ClassInterface(ClassInterfaceType.None)]
    internal class NewMenu
    {
    }

    /// <summary>
    /// The thumbnail cache (CLSID_LocalThumbnailCache).
    /// </summary>
    [ComImport]
    [Guid("50EF4544-AC9F-4A8E-B21B-8A26180DB13F")]
    [ClassInterface(ClassInterfaceType.None)]
    internal class LocalThumbnailCache
    {
    }

    /// <summary>
    /// The shell's file operation engine (CLSID_FileOperation).
    /// </summary>
    [ComImport]
    [Guid("3AD05575-8857-4850-9277-11B85BDB8E09")]
    [ClassInterface(ClassInterfaceType.None)]
    internal class FileOperationsClass
    {
    }

    /// <summary>
    /// HRESULT values (winerror.h) as integers.
    /// </summary>
    public static class HResults
    {
        public const int S_OK = 0;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
    }

    /// <summary>
    /// COM constants (winerror.h) as integers.
    /// </summary>
    public static class ComConstants
    {
        public const int S_OK = 0;
    }
}
