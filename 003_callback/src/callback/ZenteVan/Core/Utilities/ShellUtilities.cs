/*
 * Wraps Windows Shell, COM, shlwapi and user32 calls in static helpers for shell item ids, display
 * names, icons, context and New menus, change notifications, view-state bags, data objects and
 * bind contexts. The native imports and COM interfaces declared here are called by the public
 * methods. Those methods convert between ShellItemIdList and native pidls, copy each
 * shell-allocated pidl or string into managed form and free the native memory, usually in a
 * finally block. Many methods take a throwOnError flag that chooses between exceptions and
 * returned HRESULTs or null results. Name lookups can move to a separate STA thread, menus are
 * read by letting a handler fill a fresh menu and walking it recursively, and a thread-safe
 * per-extension cache of kind names is shared state filled on demand.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using callback.ZenteVan.Core.Ipc;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Utilities
{
    using ShellN;

    public static partial class ShellUtilities
    {
        /// <summary>
        /// Cache from file extension to its kind names, compared case-insensitively, so ".JPG" and
        /// ".jpg" share one entry. GetKinds only adds to it, so a registry change made after an
        /// extension's first lookup is not seen through this cache.
        /// </summary>
        private static readonly ConcurrentDictionary<String, List<String>> _kinds =
            new ConcurrentDictionary<String, List<String>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// HRESULT values used with the interop calls below. They are negative as Int32 because the
        /// failure bit is the sign bit, hence the unchecked casts. S_FALSE is a success code, so
        /// code that tests hr &lt; 0 lets it through, while code that compares with S_OK treats it
        /// as failure.
        /// </summary>
        public const Int32 E_CANCELLED = unchecked((Int32)0x800704C7);
        public const Int32 E_ALREADY_EXISTS = unchecked((Int32)0x800700B7);
        public const Int32 E_FILE_NOT_FOUND = unchecked((Int32)0x80070002);
        public const Int32 E_PATH_NOT_FOUND = unchecked((Int32)0x80070003);
        public const Int32 E_ACCESSDENIED = unchecked((Int32)0x80070005);
        public const Int32 STG_E_ACCESSDENIED = unchecked((Int32)0x80030005);
        public const Int32 E_OUTOFMEMORY = unchecked((Int32)0x8007000E);
        public const Int32 ERROR_MORE_DATA = unchecked((Int32)0x800700EA);
        public const Int32 ERROR_RETRY = unchecked((Int32)0x800704D5);
        public const Int32 E_NOTFOUND = unchecked((Int32)0x80070490);
        public const Int32 E_NOINTERFACE = unchecked((Int32)0x80004002);
        public const Int32 E_INVALIDARG = unchecked((Int32)0x80070057);
        public const Int32 E_FAIL = unchecked((Int32)0x80004005);
        public const Int32 E_NOTIMPL = unchecked((Int32)0x80004001);
        public const Int32 ERROR_NOT_SUPPORTED = unchecked((Int32)0x80070032);
        public const Int32 E_PENDING = unchecked((Int32)0x8000000A);
        public const Int32 S_FALSE = unchecked((Int32)0x00000001);
        public const Int32 S_OK = unchecked((Int32)0x00000000);

        public static Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        public static Guid IID_IDispatch = new Guid("00020400-0000-0000-C000-000000000046");
        public static Guid IID_IInspectable = new Guid("AF86E2E0-B12D-4c6a-9C5A-D7AA65101E90");

        /// <summary>
        /// Bind handler ids passed to BindToHandler: EnumItems in EnumerateItems, SFUIObject in
        /// TryGetIconLocation and DataObject in CreateDataObject.
        /// </summary>
        internal static readonly Guid BHID_PropertyStore = new Guid("0384e1a4-1523-439c-a4c8-ab911052f586");
        internal static readonly Guid BHID_SFUIObject = new Guid("3981e225-f559-11d3-8e3a-00c04f6837d5"); 
        internal static readonly Guid BHID_EnumItems = new Guid("94f60519-2850-4924-aa5a-d15e84868039"); 
        internal static readonly Guid BHID_DataObject = new Guid("b8c0bd9f-ed24-455c-83e6-d5390c4fe8c4"); 
        internal static readonly Guid BHID_AssociationArray = new Guid("bea9ef17-82f1-4f60-9284-4f8db75c3be9");
        /// <summary>
        /// Default property sheet class that OpenPropertySheet passes when the caller gives no
        /// CLSID.
        /// </summary>
        internal static readonly Guid CLSID_ShellFileDefExt = new Guid("21b22460-3aea-1069-a2dc-08002b30309d");

        /// <summary>
        /// Flags for IContextMenu.GetCommandString; GetCommandString asks for the wide verb first
        /// and falls back to the ANSI form.
        /// </summary>
        internal const Int32 GCS_VERBW = 0x00000004;
        internal const Int32 GCS_VERBA = 0x00000000;

        /// <summary>
        /// Returns the HRESULT instead of throwing; CreateInstance decides whether a failure
        /// becomes an exception.
        /// </summary>
        [DllImport("ole32", CharSet = CharSet.Unicode)]
        private static extern Int32 CoCreateInstance([MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, [MarshalAs(UnmanagedType.IUnknown)] Object pUnkOuter, CLSCTX dwClsContext, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out Object obj);

        [DllImport("ole32")]
        private static extern Int32 CoAllowSetForegroundWindow([MarshalAs(UnmanagedType.IUnknown)] Object pUnk, IntPtr lpvReserved);

        [DllImport("ole32")]
        private static extern Int32 OleInitialize(IntPtr pvReserved);

        /// <summary>
        /// Plain case-insensitive comparison that ShellStringCompare uses when logical sorting is
        /// turned off by policy.
        /// </summary>
        [DllImport("shlwapi", CharSet = CharSet.Unicode)]
        private static extern Int32 StrCmpIW(String string1, String string2);

        /// <summary>
        /// Natural ordering in which runs of digits compare by numeric value, so "file2" sorts
        /// before "file10".
        /// </summary>
        [DllImport("shlwapi", CharSet = CharSet.Unicode)]
        private static extern Int32 StrCmpLogicalW(String string1, String string2);

        /// <summary>
        /// NoStrCmpLogical queries a single restriction value with it; a non-zero result means that
        /// restriction is set.
        /// </summary>
        [DllImport("shell32")]
        private static extern Int32 SHRestricted(Int32 handle);

        /// <summary>
        /// Public so callers can free the icon handles they receive from GetIconHandle,
        /// GetIconHandleFromSystemImageList and ExtractIcon, which belong to the caller.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Unicode)]
        public static extern Boolean DestroyIcon(IntPtr handle);

        [DllImport("shell32", CharSet = CharSet.Unicode)]
        private static extern Boolean SHOpenPropSheet(String pszCaption, IntPtr[] ahkeys, Int32 ckeys, [MarshalAs(UnmanagedType.LPStruct)] Guid pclsidDefault, IDataObject pdtobj, IShellBrowser psb, String pStartPage);

        /// <summary>
        /// ppszType is a raw pointer so it can be IntPtr.Zero when the type string is not wanted,
        /// or a pointer-sized buffer that receives a string pointer.
        /// </summary>
        [DllImport("shlwapi")]
        private static extern Int32 AssocGetPerceivedType([MarshalAs(UnmanagedType.LPWStr)] String pszExt, out PERCEIVED ptype, out PERCEIVEDFLAG pflag, IntPtr ppszType);

        /// <summary>
        /// Three SHChangeNotify overloads accept item arguments as raw pointers, id-list bytes or
        /// Unicode paths. The SHCNF flag that each ChangeNotify wrapper passes must match the form
        /// it hands over.
        /// </summary>
        [DllImport("shell32")]
        private static extern void SHChangeNotify(SHCNE wEventId, SHCNF uFlags, IntPtr dwItem1, IntPtr dwItem2);

        [DllImport("shell32")]
        internal static extern IntPtr ILClone(IntPtr pidl);

        [DllImport("shell32")]
        private static extern void SHChangeNotify(SHCNE wEventId, SHCNF uFlags, Byte[] dwItem1, Byte[] dwItem2);

        [DllImport("shell32")]
        private static extern void SHChangeNotify(SHCNE wEventId, SHCNF uFlags, [MarshalAs(UnmanagedType.LPWStr)] String dwItem1, [MarshalAs(UnmanagedType.LPWStr)] String dwItem2);

        [DllImport("shlwapi")]
        private static extern HRESULT SHGetViewStatePropertyBag(IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] String pszBagName, SHGVSPB dwFlags, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out PropertySystem.IPropertyBag bag);

        /// <summary>
        /// Imported by ordinal rather than by name.
        /// </summary>
        [DllImport("shlwapi", EntryPoint = "#616")]
        private static extern HRESULT SHClearViewStatePropertyBag(IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] String pszBagName);

        [DllImport("shell32", CharSet = CharSet.Unicode)]
        private static extern HRESULT SHGetNameFromIDList(IntPtr pidl, SIGDN sigdnName, out IntPtr ppszName);

        [DllImport("shell32", CharSet = CharSet.Unicode)]
        internal static extern HRESULT SHCreateItemFromParsingName(String path, IBindCtx pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IShellItem ppv);

        [DllImport("shell32", CharSet = CharSet.Unicode)]
        internal static extern HRESULT SHCreateItemFromIDList(IntPtr pidl, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IShellItem ppv);

        /// <summary>
        /// Byte[] overload, so callers can pass ShellItemIdList.Data directly instead of a native
        /// pidl.
        /// </summary>
        [DllImport("shell32", CharSet = CharSet.Unicode)]
        internal static extern HRESULT SHCreateItemFromIDList(Byte[] pidl, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IShellItem ppv);

        [DllImport("shlwapi", CharSet = CharSet.Unicode)]
        internal static extern HRESULT SHLoadIndirectString(String pszSource, StringBuilder pszOutBuf, Int32 cchOutBuf, IntPtr ppvReserved);

        /// <summary>
        /// The pidl returned in ppidl is allocated by the shell; the callers in this class copy it
        /// and then free it with FreeCoTaskMem.
        /// </summary>
        [DllImport("shell32", CharSet = CharSet.Unicode)]
        internal static extern HRESULT SHParseDisplayName(String pszName, IBindCtx pbc, out IntPtr ppidl, SFGAO sfgaoIn, out SFGAO psfgaoOut);

        [DllImport("shell32")]
        private static extern HRESULT SHGetFolderLocation(IntPtr hwnd, CSIDL csidl, IntPtr hToken, Int32 dwReserved, out IntPtr ppidl);

        /// <summary>
        /// Takes an array of native pidls; CreateDataObject builds that array from its input and
        /// frees any copies it made itself.
        /// </summary>
        [DllImport("shell32")]
        internal static extern HRESULT SHCreateShellItemArrayFromIDLists(Int32 cidl, IntPtr[] rgpidl, out IShellItemArray array);

        [DllImport("shlwapi", CharSet = CharSet.Unicode)]
        private static extern Int64 StrFormatByteSizeW(Int64 qdw, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszBuf, Int32 cchBuf);

        /// <summary>
        /// Both menu-reading paths create an empty menu with this call and destroy it in a finally
        /// block once the items have been copied out.
        /// </summary>
        [DllImport("user32", SetLastError = true)]
        internal static extern IntPtr CreateMenu();

        [DllImport("user32", SetLastError = true)]
        internal static extern IntPtr CreatePopupMenu();

        [DllImport("user32", SetLastError = true)]
        internal static extern Int32 TrackPopupMenu(IntPtr hMenu, TPM uFlags, Int32 x, Int32 y, Int32 nReserved, IntPtr hWnd, IntPtr prcRect);

        [DllImport("user32")]
        internal static extern Boolean DestroyMenu(IntPtr hMenu);

        [DllImport("user32")]
        internal static extern Int32 GetMenuItemCount(IntPtr hMenu);

        [DllImport("user32")]
        internal static extern IntPtr GetSubMenu(IntPtr hMenu, Int32 nPos);

        /// <summary>
        /// Called twice for each string item: first to learn the text length in cch, then again
        /// with a buffer sized from that length.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern Boolean GetMenuItemInfo(IntPtr hMenu, Int32 uItem, Boolean fByPosition, ref MENUITEMINFO pmii);

        /// <summary>
        /// Edits pszIconFile in place by cutting off the ",index" suffix and returns the index;
        /// ParseIconLocationPath depends on that in-place edit.
        /// </summary>
        [DllImport("shlwapi", CharSet = CharSet.Unicode)]
        private static extern Int32 PathParseIconLocation(String pszIconFile);

        [DllImport("shell32", CharSet = CharSet.Unicode)]
        private static extern Int32 AssocCreateForClasses(ASSOCIATIONELEMENT[] rgClasses, Int32 cClasses, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IQueryAssociations ppv);

        /// <summary>
        /// For the flags used here a zero return means failure, which is how GetIconHandle and
        /// GetIconLocationFromExtension test the result.
        /// </summary>
        [DllImport("shell32", CharSet = CharSet.Unicode)]
        internal static extern IntPtr SHGetFileInfo(String pszPath, FileAttributes dwFileAttributes, ref SHFILEINFO psfi, Int32 cbSizeFileInfo, SHGFI uFlags);

        /// <summary>
        /// GetApartmentState maps a null unk, as left when the thread has no COM context, to
        /// ApartmentState.Unknown.
        /// </summary>
        [DllImport("ole32")]
        private static extern Int32 CoGetObjectContext([In][MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out Object unk);

        [DllImport("ole32")]
        private static extern HRESULT CreateBindCtx(Int32 reserved, out IBindCtx ppbc);

        /// <summary>
        /// Returns a null stream instead of an HRESULT when it cannot allocate; CreateMemoryStream
        /// turns that into OutOfMemoryException or a null result.
        /// </summary>
        [DllImport("shlwapi")]
        private static extern IStream SHCreateMemStream(IntPtr pInit, Int32 cbInit);

        [DllImport("shell32")]
        private static extern Int32 ILGetSize(IntPtr pidl);

        /// <summary>
        /// Returns a registration id, zero on failure; the id is later passed to
        /// ChangeNotifyDeregister.
        /// </summary>
        [DllImport("shell32")]
        private static extern UInt32 SHChangeNotifyRegister(IntPtr hwnd, SHCNRF fSources, SHCNE fEvents, Int32 wMsg, Int32 cEntries, SHChangeNotifyEntry[] pshcne);

        [DllImport("shell32")]
        private static extern Boolean SHChangeNotifyDeregister(UInt32 ulID);

        /// <summary>
        /// The lock handle must be released with SHChangeNotification_Unlock, and the pidl array it
        /// exposes is read while the lock is held.
        /// </summary>
        [DllImport("shell32")]
        private static extern IntPtr SHChangeNotification_Lock(IntPtr hChange, Int32 dwProcId, out IntPtr pppidl, out SHCNE plEvent);

        [DllImport("shell32")]
        private static extern Boolean SHChangeNotification_Unlock(IntPtr hLock);

        /// <summary>
        /// Only the large icon is requested; the small-icon pointer is passed as zero.
        /// </summary>
        [DllImport("shell32", CharSet = CharSet.Unicode)]
        private static extern HRESULT SHDefExtractIcon(String pszIconFile, Int32 iIndex, GILIN uFlags, out IntPtr phiconLarge, IntPtr phiconSmall, Int32 nIconSize);

        /// <summary>
        /// With index -1 the return value is the number of icons in the file rather than an icon
        /// handle, which ExtractIconsCount relies on.
        /// </summary>
        [DllImport("shell32", CharSet = CharSet.Unicode)]
        private static extern IntPtr ExtractIcon(IntPtr handle, String pszExeFileName, Int32 index);

        /// <summary>
        /// Obtained from a shell item through BHID_SFUIObject in TryGetIconLocation; within this
        /// file only GetIconLocation is called on it.
        /// </summary>
        [ComImportAttribute]
        [GuidAttribute("000214FA-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IExtractIconW
        {
            [PreserveSig]
            HRESULT GetIconLocation(GILIN uFlags, StringBuilder pszIconFile, Int32 cchMax, out Int32 piIndex, out GILOUT pwFlags);

            [PreserveSig]
            HRESULT Extract(String pszFile, Int32 nIconIndex, out IntPtr phiconLarge, out IntPtr phiconSmall, Int32 nIconSize);
        }

        /// <summary>
        /// _VtblGap1_1 reserves the single vtable slot before GetParentAndItem, so the call reaches
        /// the right method. The pidls it returns are native, and ExtractMenu frees both of them.
        /// </summary>
        [ComImportAttribute]
        [GuidAttribute("B3A4B685-B685-4805-99D9-5DEAD2873236")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IParentAndItem
        {
            void _VtblGap1_1();

            [PreserveSig]
            HRESULT GetParentAndItem(out IntPtr ppidlParent, out IShellFolder ppsf, out IntPtr ppidlChild);
        }

        [ComImportAttribute]
        [GuidAttribute("0000010C-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPersist
        {
            [PreserveSig]
            HRESULT GetClassID(out Guid pClassID);
        }

        /// <summary>
        /// GetClassID is declared again because an interop interface's vtable begins with the
        /// methods listed in that interface itself. Without the repeat, SetIDList and GetIDList
        /// would sit one slot too early. GetIDList returns a pidl that the caller frees.
        /// </summary>
        [ComImportAttribute]
        [GuidAttribute("1079ACFC-29BD-11D3-8E0D-00C04F6837D5")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPersistIDList : IPersist
        {
            [PreserveSig]
            HRESULT GetClassID(out Guid pClassID);

            [PreserveSig]
            HRESULT SetIDList(Byte[] pidl);

            [PreserveSig]
            HRESULT GetIDList(out IntPtr ppidl);
        }

        /// <summary>
        /// PreserveSig on every method makes failures come back as Int32 results instead of
        /// exceptions.
        /// </summary>
        [ComImportAttribute]
        [GuidAttribute("C46CA590-3C3F-11D2-BEE6-0000F805CA57")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IQueryAssociations
        {
            [PreserveSig]
            Int32 Init(ASSOCF flags, [MarshalAs(UnmanagedType.LPWStr)] String pszAssoc, IntPtr hkProgid, IntPtr hwnd);
            [PreserveSig]
            Int32 GetString(ASSOCF flags, ASSOCSTR str, [MarshalAs(UnmanagedType.LPWStr)] String pszExtra, IntPtr pszOut, ref Int32 pcchOut);
            [PreserveSig]
            Int32 GetKey(ASSOCF flags, ASSOCKEY key, [MarshalAs(UnmanagedType.LPWStr)] String pszExtra, out IntPtr phkeyOut);
            [PreserveSig]
            Int32 GetData(ASSOCF flags, ASSOCDATA data, [MarshalAs(UnmanagedType.LPWStr)] String pszExtra, IntPtr pvOut, ref Int32 pcbOut);
            [PreserveSig]
            Int32 GetEnum(ASSOCF flags, ASSOCENUM assocenum, [MarshalAs(UnmanagedType.LPWStr)] String pszExtra, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out Object ppvOut);
        }

        /// <summary>
        /// _VtblGap1_7 reserves the seven vtable slots that precede GetUIObjectOf, the only method
        /// this code calls on the folder.
        /// </summary>
        [ComImportAttribute]
        [GuidAttribute("000214E6-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellFolder
        {
            void _VtblGap1_7();

            [PreserveSig]
            HRESULT GetUIObjectOf(IntPtr hwndOwner, Int32 cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, IntPtr rgfReserved, [MarshalAs(UnmanagedType.IUnknown)] out Object ppv);
        }

        /// <summary>
        /// Methods are listed in vtable order and return HRESULTs. Several callers here ignore
        /// those results and test the out value for null instead.
        /// </summary>
        [ComImportAttribute]
        [GuidAttribute("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IShellItem
        {
            [PreserveSig]
            HRESULT BindToHandler(IBindCtx pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid bhid, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out Object ppv);

            [PreserveSig]
            HRESULT GetParent(out IShellItem ppsi);

            [PreserveSig]
            HRESULT GetDisplayName(SIGDN sigdn, out IntPtr ppszName);

            [PreserveSig]
            HRESULT GetAttributes(SFGAO sfgaoMask, out SFGAO psfgaoAttribs);

            [PreserveSig]
            HRESULT Compare(IShellItem psi, SICHINT hint, out Int32 piOrder);
        }

        [ComImportAttribute]
        [GuidAttribute("70629033-E363-4A28-A567-0DB78006E6D7")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IEnumShellItems
        {
            /// <summary>
            /// The single out parameter only fits a request for one item; both EnumerateItems
            /// overloads ask for one item and stop when pceltFetched is not 1.
            /// </summary>
            [PreserveSig]
            HRESULT Next(Int32 celt, out IShellItem rgelt, out Int32 pceltFetched);

            [PreserveSig]
            HRESULT Skip(Int32 celt);

            [PreserveSig]
            HRESULT Reset();

            [PreserveSig]
            HRESULT Clone(out IEnumShellItems ppenum);
        }
        /// <summary>
        /// Redeclares the first five IBindCtx methods in vtable order, with bind options passed as
        /// raw pointers, so the larger BIND_OPTS2 and BIND_OPTS3 structures can be sent. The
        /// SetBindOptions and GetBindOptions extensions cast an IBindCtx to this interface.
        /// </summary>
        [ComImportAttribute]
        [GuidAttribute("0000000E-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IBindCtxRaw
        {
            void RegisterObjectBound(Object punk);
            void RevokeObjectBound(Object punk);
            void ReleaseBoundObjects();

            [PreserveSig]
            HRESULT SetBindOptions(IntPtr pbindopts);

            [PreserveSig]
            HRESULT GetBindOptions(IntPtr pbindopts);
        }
        /// <summary>
        /// Apartment kinds reported by IComThreadingInfo. GetApartmentState maps STA and MAINSTA to
        /// STA and MTA to MTA; NA, CURRENT and any other value map to Unknown.
        /// </summary>
        private enum APTTYPE
        {
            APTTYPE_CURRENT = -1,
            APTTYPE_STA = 0,
            APTTYPE_MTA = 1,
            APTTYPE_NA = 2,
            APTTYPE_MAINSTA = 3
        }

        /// <summary>
        /// Obtained through CoGetObjectContext; GetApartmentState calls only
        /// GetCurrentApartmentType.
        /// </summary>
        [ComImport]
        [Guid("000001ce-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IComThreadingInfo
        {
            [PreserveSig]
            Int32 GetCurrentApartmentType(out APTTYPE pAptType);

            [PreserveSig]
            Int32 GetCurrentThreadType(out UInt32 pThreadType);

            [PreserveSig]
            Int32 GetCurrentLogicalThreadId(out Guid pguidLogicalThreadId);

            [PreserveSig]
            Int32 SetCurrentLogicalThreadId([In()][MarshalAs(UnmanagedType.LPStruct)] Guid rguid);
        }
        /// <summary>
        /// Native layout of one watch entry for SHChangeNotifyRegister; fRecursive is marshaled as
        /// a four-byte BOOL.
        /// </summary>
        private struct SHChangeNotifyEntry
        {
            public IntPtr pidl;

            [MarshalAs(UnmanagedType.Bool)]
            public Boolean fRecursive;
        }

        /// <summary>
        /// Uses T's interface GUID as the requested IID. With throwOnError false, a failed creation
        /// and an object that does not cast to T both yield default(T) instead of an exception.
        /// </summary>
        public static T CreateInstance<T>(Guid clsid, CLSCTX context = CLSCTX.CLSCTX_ALL, Boolean throwOnError = true)
        {
            Object obj = ShellUtilities.CreateInstance(clsid, typeof(T).GUID, context, throwOnError);
            if (obj != null)
            {
                if (throwOnError)
                {
                    return (T)obj;
                }
                else
                {

                    try { return (T)obj; } catch { }
                }
            }
            return default(T);
        }

        /// <summary>
        /// Failure is a negative HRESULT. With throwOnError false the method returns whatever
        /// CoCreateInstance left in obj, which is null when creation failed, so callers must check
        /// the result.
        /// </summary>
        public static Object CreateInstance(Guid clsid, Guid iid, CLSCTX context = CLSCTX.CLSCTX_ALL, Boolean throwOnError = true)
        {
            Int32 hr;
            Object obj;
            hr = ShellUtilities.CoCreateInstance(clsid, null, context, iid, out obj);
            if (hr < 0 && throwOnError)
            {
                System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(hr);
            }
            return obj;
        }

        /// <summary>
        /// Reads the semicolon-separated kind names for an extension from the KindMap key under
        /// HKEY_LOCAL_MACHINE and caches the resulting list.
        /// </summary>
        public static IList<String> GetKinds(String extension)
        {
            if (extension == null) throw new ArgumentNullException("extension");

            // The argument is normalized through IOUtilities.PathGetExtension before the lookup,
            // so the cache key is what that call returns, not the raw argument.
            extension = IOUtilities.PathGetExtension(extension);
            List<String> list;
            if (!_kinds.TryGetValue(extension, out list))
            {
                // Starts empty, so when the KindMap key is missing the empty list is cached and
                // the registry is not opened again for this extension.
                list = new List<String>();
                using (RegistryKey kindmapKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\KindMap", false))
                {
                    if (kindmapKey != null)
                    {
                        list = Conversions.SplitToList(kindmapKey.GetValue(extension, null) as String, ';');
                    }
                }
                // AddOrUpdate keeps a list that another thread stored first, through (k, old) =>
                // old, and returns the stored list, so concurrent callers end up sharing one list
                // instance.
                list = _kinds.AddOrUpdate(extension, list, (k, old) => old);
            }
            return list;
        }

        public static PERCEIVED GetPerceivedType(String extension)
        {
            PERCEIVEDFLAG flags;
            return ShellUtilities.GetPerceivedType(extension, out flags);
        }

        /// <summary>
        /// The HRESULT is ignored, so a failed lookup returns whatever the native call wrote into
        /// type and flags.
        /// </summary>
        public static PERCEIVED GetPerceivedType(String extension, out PERCEIVEDFLAG flags)
        {
            PERCEIVED type;
            ShellUtilities.AssocGetPerceivedType(extension, out type, out flags, IntPtr.Zero);
            return type;
        }

        public static PERCEIVED GetPerceivedType(String extension, out String typeString)
        {
            PERCEIVEDFLAG flags;
            return ShellUtilities.GetPerceivedType(extension, out flags, out typeString);
        }

        /// <summary>
        /// Passes a pointer-sized native buffer as ppszType. The API writes a string pointer into
        /// it, which is read back and converted; a zero pointer gives a null typeString.
        /// </summary>
        public static PERCEIVED GetPerceivedType(String extension, out PERCEIVEDFLAG flags, out String typeString)
        {
            PERCEIVED type;
            using (ComMemory data = new ComMemory(IntPtr.Size))
            {
                ShellUtilities.AssocGetPerceivedType(extension, out type, out flags, data.Pointer);
                IntPtr pszType = Marshal.ReadIntPtr(data.Pointer);
                typeString = pszType != IntPtr.Zero ? Marshal.PtrToStringUni(pszType) : null;
            }
            return type;
        }

        public static ShellItemIdList GetIdList(String path, IBindCtx bindContext = null, Boolean throwOnError = true)
        {
            SFGAO flags = SFGAO.SFGAO_NONE;
            return ShellUtilities.GetIdList(path, ref flags, bindContext, throwOnError);
        }

        /// <summary>
        /// flags carries the requested SFGAO bits in and the bits obtained out. On any result other
        /// than S_OK, flags is reset to SFGAO_NONE and null is returned.
        /// </summary>
        public static ShellItemIdList GetIdList(String path, ref SFGAO flags, IBindCtx bindContext = null, Boolean throwOnError = true)
        {
            if (path == null) throw new ArgumentNullException("path");

            SFGAO sfgaoIn = flags;
            IntPtr ptr;
            SFGAO sfgaoOut;
            if (ShellUtilities.SHParseDisplayName(path, bindContext, out ptr, sfgaoIn, out sfgaoOut).ThrowOnError(throwOnError) != HRESULT.S_OK)
            {
                flags = SFGAO.SFGAO_NONE;
                return null;
            }

            flags = sfgaoOut;
            try
            {
                // FromPointer builds the managed id list from the native pidl, and the finally
                // block frees the shell-allocated pidl whether or not that succeeds.
                return ShellItemIdList.FromPointer(ptr, Int32.MaxValue, false);
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptr);
            }
        }

        /// <summary>
        /// Enumerates the children of a parsed path through the item's BHID_EnumItems handler. As
        /// an iterator, nothing in the body runs, including the null check, until enumeration
        /// starts.
        /// </summary>
        public static IEnumerable<ShellItemIdList> EnumerateItems(String path, Boolean throwOnError = true)
        {
            if (path == null) throw new ArgumentNullException("path");

            IShellItem item;
            if (ShellUtilities.SHCreateItemFromParsingName(path, null, typeof(IShellItem).GUID, out item).ThrowOnError(throwOnError) != HRESULT.S_OK)
            {
                yield break;
            }

            Object o;
            if (item.BindToHandler(null, BHID_EnumItems, typeof(IEnumShellItems).GUID, out o).ThrowOnError(throwOnError) != HRESULT.S_OK)
            {
                yield break;
            }

            IEnumShellItems items = (IEnumShellItems)o;
            for (; ; )
            {
                IShellItem child;
                Int32 celtFetched;
                // Next's HRESULT is ignored; the loop ends as soon as fewer than one item is
                // fetched, which covers both the end of the list and an error.
                items.Next(1, out child, out celtFetched);
                if (celtFetched != 1) break;

                // The child's COM reference is released only when the consumer asks for the next
                // element, because yield return suspends the method here.
                yield return ShellUtilities.GetIdList(child);
                Marshal.ReleaseComObject(child);
                child = null;
            }
        }

        /// <summary>
        /// Same enumeration as the path overload, starting from an id list. The empty terminator
        /// list is rejected because it names no item.
        /// </summary>
        public static IEnumerable<ShellItemIdList> EnumerateItems(ShellItemIdList idList, Boolean throwOnError = true)
        {
            if (idList == null) throw new ArgumentNullException("idList");
            if (idList.IsTerminator) throw new ArgumentException(null, "idList");

            Int32 hr;
            IShellItem item;
            hr = ShellUtilities.SHCreateItemFromIDList(idList.Data, typeof(IShellItem).GUID, out item).ThrowOnError(throwOnError);
            if (hr != HRESULT.S_OK)
            {
                yield break;
            }

            Object o;
            // E_NOTFOUND from BindToHandler is treated as an item without children even when
            // throwOnError is true; any other failure becomes a Win32Exception carrying the
            // HRESULT.
            hr = item.BindToHandler(null, BHID_EnumItems, typeof(IEnumShellItems).GUID, out o).Value;
            if (hr != HRESULT.S_OK)
            {
                if (throwOnError && hr != ShellUtilities.E_NOTFOUND)
                {
                    throw new Win32Exception(hr);
                }
                yield break;
            }

            IEnumShellItems items = (IEnumShellItems)o;
            for (; ; )
            {
                IShellItem child;
                Int32 celtFetched;
                items.Next(1, out child, out celtFetched);
                if (celtFetched != 1) break;

                yield return ShellUtilities.GetIdList(child);
                Marshal.ReleaseComObject(child);
                child = null;
            }
        }

        /// <summary>
        /// Returns the desktop-absolute parsing name. For id lists holding known-folder ids, or
        /// when the calling thread is not in an STA (Unknown included), the work runs on a separate
        /// STA thread and this thread blocks on .Result until it ends.
        /// </summary>
        public static String GetPath(ShellItemIdList idList)
        {
            if (idList == null || idList.IsTerminator) return null;

            // HACK: avoid problems with IShellItem.GetDisplayName crash if it is about idlist contains defined defined known folders
            // https://stackoverflow.com/questions/10699396/why-is-shgetnamefromidlist-giving-me-an-access-violation-with-sigdn-desktopabsol
            // https://stackoverflow.com/questions/7417325/why-does-getdisplayname-with-sigdn-filesyspath-not-work-for-the-entire-network
            if (idList.ContainsKnownId || ShellUtilities.GetApartmentState() != ApartmentState.STA)
            {
                return TaskUtilities.StartSTAThreadTask(() => GetPathDangerous(idList)).Result;
            }

            return GetPathDangerous(idList);
        }

        /// <summary>
        /// Runs the lookup on the current thread without any apartment check. Failures are detected
        /// only through null outputs, and the shell string is freed after it has been copied.
        /// </summary>
        internal static String GetPathDangerous(ShellItemIdList idList)
        {
            IShellItem item;
            SHCreateItemFromIDList(idList.Data, typeof(IShellItem).GUID, out item);
            if (item == null) return null;

            IntPtr ptr;
            item.GetDisplayName(SIGDN.SIGDN_DESKTOPABSOLUTEPARSING, out ptr);
            if (ptr == IntPtr.Zero) return null;

            String s = Marshal.PtrToStringUni(ptr);
            Marshal.FreeCoTaskMem(ptr);
            return s;
        }

        /// <summary>
        /// Same thread handling as GetPath, but returns null for items that are not part of the
        /// file system.
        /// </summary>
        public static String GetFileSystemPath(ShellItemIdList idList)
        {
            if (idList == null || idList.IsTerminator) return null;

            // HACK: avoid problems with IShellItem.GetDisplayName crash if it is about idlist contains defined defined known folders
            // https://stackoverflow.com/questions/10699396/why-is-shgetnamefromidlist-giving-me-an-access-violation-with-sigdn-desktopabsol
            // https://stackoverflow.com/questions/7417325/why-does-getdisplayname-with-sigdn-filesyspath-not-work-for-the-entire-network
            if (idList.ContainsKnownId || ShellUtilities.GetApartmentState() != ApartmentState.STA)
            {
                return TaskUtilities.StartSTAThreadTask(() => GetFileSystemPathDangerous(idList)).Result;
            }

            return GetFileSystemPathDangerous(idList);
        }

        /// <summary>
        /// Asks only for SFGAO_FILESYSTEM; an item without that bit returns null before any path is
        /// requested.
        /// </summary>
        internal static String GetFileSystemPathDangerous(ShellItemIdList idList)
        {
            IShellItem item;
            SHCreateItemFromIDList(idList.Data, typeof(IShellItem).GUID, out item);
            if (item == null) return null;

            SFGAO atributes;
            item.GetAttributes(SFGAO.SFGAO_FILESYSTEM, out atributes);
            if (!atributes.HasFlag(SFGAO.SFGAO_FILESYSTEM)) return null;

            IntPtr ptr;
            item.GetDisplayName(SIGDN.SIGDN_FILESYSPATH, out ptr);
            if (ptr == IntPtr.Zero) return null;

            String s = Marshal.PtrToStringUni(ptr);
            Marshal.FreeCoTaskMem(ptr);
            return s;
        }

        /// <summary>
        /// Same thread handling as GetPath, with the kind of name chosen by designName.
        /// </summary>
        public static String GetName(ShellItemIdList idList, SIGDN designName)
        {
            if (idList == null || idList.IsTerminator) return null;

            // HACK: avoid problems with IShellItem.GetDisplayName crash if it is about idlist contains defined defined known folders
            // https://stackoverflow.com/questions/10699396/why-is-shgetnamefromidlist-giving-me-an-access-violation-with-sigdn-desktopabsol
            // https://stackoverflow.com/questions/7417325/why-does-getdisplayname-with-sigdn-filesyspath-not-work-for-the-entire-network
            if (idList.ContainsKnownId || ShellUtilities.GetApartmentState() != ApartmentState.STA)
            {
                return TaskUtilities.StartSTAThreadTask(() => GetNameDangerous(idList, designName)).Result;
            }

            return GetNameDangerous(idList, designName);
        }

        /// <summary>
        /// Calls SHGetNameFromIDList on a native copy of the list; the finally block frees that
        /// copy on every path, including the fallback below.
        /// </summary>
        internal static String GetNameDangerous(ShellItemIdList idList, SIGDN designName)
        {
            Int32 size;
            IntPtr ptr = idList.CopyToPointer(out size);
            try
            {
                IntPtr namePtr;
                Int32 errorCode = ShellUtilities.SHGetNameFromIDList(ptr, designName, out namePtr).Value;
                if (errorCode != HRESULT.S_OK)
                {
                    // On failure the result is the parent's name followed by the error code, found
                    // by recursing upward through GetName. Example: a child failing with
                    // 0x80070002 under a parent named C:\Data gives C:\Data\<hr:0x80070002>. When
                    // the parent yields null, concatenation treats it as empty, so the text starts
                    // with a backslash.
                    return ShellUtilities.GetName(idList.Parent, designName) + @"\" + "<hr:0x" + errorCode.ToString("X8") + ">";
                }

                String s = Marshal.PtrToStringUni(namePtr);
                Marshal.FreeCoTaskMem(namePtr);
                return s;
            }
            finally
            {
                Marshal.FreeCoTaskMem(ptr);
            }
        }

        /// <summary>
        /// Delegates to the default IPC server instance with no target and no options.
        /// </summary>
        public static void RefreshShellViews()
        {
            IpcServer.Default.RefreshShellViews(null, RefreshViewsOptions.None);
        }

        public static void ResetThumbnails()
        {
            ShellUtilities.ResetThumbnails(true);
        }

        public static void ResetThumbnails(Boolean waitForCompletion)
        {
            IpcServer.Default.ResetShellThumbnail(waitForCompletion, null);
        }

        /// <summary>
        /// Maps file attributes to matching SFGAO bits; attributes without a counterpart here, such
        /// as Archive, are dropped. Example: Directory | Hidden gives SFGAO_FOLDER |
        /// SFGAO_FILESYSANCESTOR | SFGAO_HIDDEN, and Offline maps to SFGAO_ISSLOW.
        /// </summary>
        public static SFGAO FromAttributes(FileAttributes attributes)
        {
            SFGAO sfgao = SFGAO.SFGAO_NONE;
            if (attributes.HasFlag(FileAttributes.Directory))
            {
                sfgao |= SFGAO.SFGAO_FILESYSANCESTOR;
                sfgao |= SFGAO.SFGAO_FOLDER;
            }
            if (attributes.HasFlag(FileAttributes.ReadOnly))
            {
                sfgao |= SFGAO.SFGAO_READONLY;
            }
            if (attributes.HasFlag(FileAttributes.Hidden))
            {
                sfgao |= SFGAO.SFGAO_HIDDEN;
            }
            if (attributes.HasFlag(FileAttributes.System))
            {
                sfgao |= SFGAO.SFGAO_SYSTEM;
            }
            if (attributes.HasFlag(FileAttributes.Compressed))
            {
                sfgao |= SFGAO.SFGAO_COMPRESSED;
            }
            if (attributes.HasFlag(FileAttributes.Encrypted))
            {
                sfgao |= SFGAO.SFGAO_ENCRYPTED;
            }
            if (attributes.HasFlag(FileAttributes.Offline))
            {
                sfgao |= SFGAO.SFGAO_ISSLOW;
            }
            return sfgao;
        }

        /// <summary>
        /// Returns IntPtr.Zero when no image list is available for shil. GetIcon's HRESULT is
        /// ignored, so the handle is whatever it wrote; the icon belongs to the caller.
        /// </summary>
        public static IntPtr GetIconHandleFromSystemImageList(Int32 index, SHIL shil, ILD flags = ILD.ILD_NORMAL)
        {
            IImageList imageList = ShellN.Extensions.GetImageList(shil);
            if (imageList == null) return IntPtr.Zero;

            IntPtr handle;
            imageList.GetIcon(index, flags, out handle);
            return handle;
        }

        /// <summary>
        /// The bits of mode are reused directly as SHGFI flags. SHGFI_USEFILEATTRIBUTES makes the
        /// shell judge the path by its name and FileAttributes.Normal, so the file need not exist.
        /// The caller frees the returned icon with DestroyIcon.
        /// </summary>
        public static IntPtr GetIconHandle(String path, IconMode mode = IconMode.Default)
        {
            if (path == null) throw new ArgumentNullException("path");

            SHGFI flags = (SHGFI)mode;
            flags |= SHGFI.SHGFI_ICON | SHGFI.SHGFI_USEFILEATTRIBUTES;

            SHFILEINFO fileInfo = new SHFILEINFO();
            IntPtr hSuccess = ShellUtilities.SHGetFileInfo(path, FileAttributes.Normal, ref fileInfo, System.Runtime.InteropServices.Marshal.SizeOf<SHFILEINFO>(), flags);
            if (hSuccess == IntPtr.Zero) return IntPtr.Zero;
            return fileInfo.hIcon;
        }

        public static Boolean GetIconLocationFromExtension(String path, out String iconLocationPath, out Int32 index)
        {
            return ShellUtilities.GetIconLocationFromExtension(path, IconMode.Default, out iconLocationPath, out index);
        }

        /// <summary>
        /// Returns "*" with the image index instead of a file path when SHGFI_SYSICONINDEX came in
        /// through mode or the shell gave no icon file name. Otherwise it returns the icon file and
        /// index from SHFILEINFO.
        /// </summary>
        public static Boolean GetIconLocationFromExtension(String path, IconMode mode, out String iconLocationPath, out Int32 index)
        {
            if (path == null) throw new ArgumentNullException("path");

            iconLocationPath = null;
            index = 0;
            SHGFI flags = (SHGFI)mode;
            flags |= SHGFI.SHGFI_ICONLOCATION | SHGFI.SHGFI_USEFILEATTRIBUTES;

            SHFILEINFO fileInfo = new SHFILEINFO();
            IntPtr hSuccess = ShellUtilities.SHGetFileInfo(path, FileAttributes.Normal, ref fileInfo, System.Runtime.InteropServices.Marshal.SizeOf<SHFILEINFO>(), flags);
            if (hSuccess == IntPtr.Zero) return false;

            if (flags.HasFlag(SHGFI.SHGFI_SYSICONINDEX) || String.IsNullOrWhiteSpace(fileInfo.szDisplayName))
            {
                iconLocationPath = "*";
                index = fileInfo.iIcon;
                return true;
            }

            iconLocationPath = fileInfo.szDisplayName;
            index = fileInfo.iIcon;
            return true;
        }

        /// <summary>
        /// Uses GIL_FORSHELL and no bind context, and discards the output flags.
        /// </summary>
        public static Boolean GetIconLocation(String path, out String iconLocationPath, out Int32 index)
        {
            GILOUT outFlags;
            return ShellUtilities.GetIconLocation(path, null, GILIN.GIL_FORSHELL, out iconLocationPath, out index, out outFlags);
        }

        /// <summary>
        /// Calls TryGetIconLocation with throwOnError false and turns its HRESULT into a Boolean,
        /// so failures give false rather than exceptions.
        /// </summary>
        public static Boolean GetIconLocation(String path, IBindCtx bindContext, GILIN inFlags, out String iconLocationPath, out Int32 index, out GILOUT outFlags)
        {
            if (path == null) throw new ArgumentNullException("path");

            return ShellUtilities.TryGetIconLocation(path, bindContext, inFlags, false, out iconLocationPath, out index, out outFlags) == HRESULT.S_OK;
        }

        /// <summary>
        /// Parses the path into a shell item, binds its UI object as IExtractIconW and asks it for
        /// the icon location in a 256-character buffer. A failing step returns its HRESULT with
        /// location still null, unless throwOnError makes it throw.
        /// </summary>
        internal static Int32 TryGetIconLocation(String path, IBindCtx ctx, GILIN inFlags, Boolean throwOnError, out String location, out Int32 index, out GILOUT outFlags)
        {
            index = 0;
            outFlags = GILOUT.GIL_NONE;
            location = null;

            Int32 hr;
            IShellItem item;
            hr = ShellUtilities.SHCreateItemFromParsingName(path, ctx, typeof(IShellItem).GUID, out item).ThrowOnError(throwOnError);
            if (hr != HRESULT.S_OK) return hr;

            Object o;
            hr = item.BindToHandler(null, BHID_SFUIObject, typeof(IExtractIconW).GUID, out o).ThrowOnError(throwOnError);
            if (hr != HRESULT.S_OK) return hr;

            IExtractIconW extractIcon = (IExtractIconW)o;
            StringBuilder sb = new StringBuilder(256);
            hr = extractIcon.GetIconLocation(inFlags, sb, sb.Capacity, out index, out outFlags).ThrowOnError(throwOnError);
            if (hr != HRESULT.S_OK) return hr;

            String tmp = sb.ToString();
            // Index 0 with an empty file name, or any index-0 result when ctx carries file-system
            // bind data, becomes the "*" marker that GetIconLocationFromExtension also uses.
            if (index == 0)
            {
                if (String.IsNullOrWhiteSpace(tmp) || HasFileSysBindData(ctx))
                {
                    location = "*";
                    return HRESULT.S_OK;
                }
            }

            location = sb.ToString();
            return HRESULT.S_OK;
        }

        /// <summary>
        /// A null id list becomes a zero pidl; otherwise WithPointer supplies a native pointer to
        /// the lambda, which calls the pidl overload.
        /// </summary>
        public static Object GetViewStatePropertyBagValue(IWithIdList idList, String bagName, String valueName, SHGVSPB flags = SHGVSPB.SHGVSPB_NONE)
        {
            if (bagName == null) throw new ArgumentNullException("bagName");

            if (idList == null) return ShellUtilities.GetViewStatePropertyBagValue(IntPtr.Zero, bagName, valueName, flags);
            return idList.WithPointer(ptr => ShellUtilities.GetViewStatePropertyBagValue(ptr, bagName, valueName, flags));
        }

        /// <summary>
        /// Returns null when the bag cannot be obtained. The HRESULTs of both the bag lookup and
        /// Read are ignored, so the result is whatever Read placed in value.
        /// </summary>
        public static Object GetViewStatePropertyBagValue(IntPtr pidl, String bagName, String valueName, SHGVSPB flags = SHGVSPB.SHGVSPB_NONE)
        {
            if (bagName == null) throw new ArgumentNullException("bagName");
            if (valueName == null) throw new ArgumentNullException("valueName");

            PropertySystem.IPropertyBag bag;
            ShellUtilities.SHGetViewStatePropertyBag(pidl, bagName, flags, typeof(PropertySystem.IPropertyBag).GUID, out bag);
            if (bag == null) return null;

            Object value;
            bag.Read(valueName, out value, IntPtr.Zero);
            return value;
        }

        /// <summary>
        /// bagName and valueName are checked by the pidl overload this delegates to.
        /// </summary>
        public static Int32 SetViewStatePropertyBagValue(IWithIdList idList, String bagName, String valueName, Object value, SHGVSPB flags = SHGVSPB.SHGVSPB_NONE, Boolean throwOnError = true)
        {
            if (idList == null) return ShellUtilities.SetViewStatePropertyBagValue(IntPtr.Zero, bagName, valueName, value, flags, throwOnError);
            return idList.WithPointer(ptr => ShellUtilities.SetViewStatePropertyBagValue(ptr, bagName, valueName, value, flags, throwOnError));
        }

        /// <summary>
        /// Checks the thread's managed apartment setting, whereas GetApartmentState asks COM for
        /// the apartment.
        /// </summary>
        internal static void CheckSTAThread()
        {
            if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
            {
                throw new ZenteVanCoreException("SHB0037: This method is supported only if the current thread apartment state is STA.");
            }
        }

        /// <summary>
        /// The STA check runs only when throwOnError is true, so a non-throwing call from another
        /// apartment goes ahead and relies on the HRESULTs. value is copied into a local because
        /// Write takes it by ref.
        /// </summary>
        public static Int32 SetViewStatePropertyBagValue(IntPtr pidl, String bagName, String valueName, Object value, SHGVSPB flags = SHGVSPB.SHGVSPB_NONE, Boolean throwOnError = true)
        {
            if (bagName == null) throw new ArgumentNullException("bagName");
            if (valueName == null) throw new ArgumentNullException("valueName");

            if (throwOnError) ShellUtilities.CheckSTAThread();
            Int32 hr;
            PropertySystem.IPropertyBag bag;
            hr = ShellUtilities.SHGetViewStatePropertyBag(pidl, bagName, flags, typeof(PropertySystem.IPropertyBag).GUID, out bag).ThrowOnError(throwOnError);
            if (hr != HRESULT.S_OK) return hr;

            Object writeValue = value;
            return bag.Write(valueName, ref writeValue).ThrowOnError(throwOnError);
        }

        public static Int32 ClearViewStatePropertyBag(IWithIdList idList, String bagName, Boolean throwOnError = true)
        {
            if (bagName == null) throw new ArgumentNullException("bagName");

            if (idList == null) return ShellUtilities.ClearViewStatePropertyBag(IntPtr.Zero, bagName, throwOnError);
            return idList.WithPointer(ptr => ShellUtilities.ClearViewStatePropertyBag(ptr, bagName, throwOnError));
        }

        /// <summary>
        /// Follows the same STA rule as SetViewStatePropertyBagValue and returns the HRESULT of the
        /// ordinal-imported clear function.
        /// </summary>
        public static Int32 ClearViewStatePropertyBag(IntPtr pidl, String bagName, Boolean throwOnError = true)
        {
            if (bagName == null) throw new ArgumentNullException("bagName");

            if (throwOnError) ShellUtilities.CheckSTAThread();
            return SHClearViewStatePropertyBag(pidl, bagName).ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Broadcasts an event with no items; SHCNF_IDLIST is given although both item pointers are
        /// zero.
        /// </summary>
        public static void ChangeNotifyAllEvents()
        {
            ShellUtilities.SHChangeNotify(SHCNE.SHCNE_ALLEVENTS, SHCNF.SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        }

        public static void ChangeNotifyAssocChanged()
        {
            ShellUtilities.SHChangeNotify(SHCNE.SHCNE_ASSOCCHANGED, SHCNF.SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
        }

        public static void ChangeNotify(SHCNE id, SHCNF flags)
        {
            ShellUtilities.SHChangeNotify(id, flags, IntPtr.Zero, IntPtr.Zero);
        }

        public static void ChangeNotify(SHCNE id, SHCNF flags, ShellItemIdList item)
        {
            ShellUtilities.ChangeNotify(id, flags, item, null);
        }

        /// <summary>
        /// Forces SHCNF_IDLIST because the items are sent as id-list bytes; a null ShellItemIdList
        /// becomes a null array.
        /// </summary>
        public static void ChangeNotify(SHCNE id, SHCNF flags, ShellItemIdList item1, ShellItemIdList item2)
        {
            ShellUtilities.SHChangeNotify(id, flags | SHCNF.SHCNF_IDLIST, item1 != null ? item1.Data : null, item2 != null ? item2.Data : null);
        }

        /// <summary>
        /// Forces SHCNF_PATHW so the shell reads the arguments as Unicode path strings.
        /// </summary>
        public static void ChangeNotify(SHCNE id, SHCNF flags, String item)
        {
            ShellUtilities.SHChangeNotify(id, flags | SHCNF.SHCNF_PATHW, item, null);
        }

        public static void ChangeNotify(SHCNE id, SHCNF flags, String item1, String item2)
        {
            ShellUtilities.SHChangeNotify(id, flags | SHCNF.SHCNF_PATHW, item1, item2);
        }

        /// <summary>
        /// The IntPtr overloads pass flags through unchanged, so the caller must include the SHCNF
        /// type that matches what the pointers hold.
        /// </summary>
        public static void ChangeNotify(SHCNE id, SHCNF flags, IntPtr item)
        {
            ShellUtilities.SHChangeNotify(id, flags, item, IntPtr.Zero);
        }

        public static void ChangeNotify(SHCNE id, SHCNF flags, IntPtr item1, IntPtr item2)
        {
            ShellUtilities.SHChangeNotify(id, flags, item1, item2);
        }

        /// <summary>
        /// Forces SHCNF_DWORD and passes the integers as pointer-sized values.
        /// </summary>
        public static void ChangeNotify(SHCNE id, SHCNF flags, Int32 item)
        {
            ShellUtilities.SHChangeNotify(id, flags | SHCNF.SHCNF_DWORD, new IntPtr(item), IntPtr.Zero);
        }

        public static void ChangeNotify(SHCNE id, SHCNF flags, Int32 item1, Int32 item2)
        {
            ShellUtilities.SHChangeNotify(id, flags | SHCNF.SHCNF_DWORD, new IntPtr(item1), new IntPtr(item2));
        }

        /// <summary>
        /// Resolves a CSIDL with no owner window and no token. The shell's pidl is freed after
        /// being copied, and null is returned when the call does not give S_OK.
        /// </summary>
        public static ShellItemIdList GetFolderLocation(CSIDL csidl, Boolean throwOnError = true)
        {
            IntPtr ptr;
            if (ShellUtilities.SHGetFolderLocation(IntPtr.Zero, csidl, IntPtr.Zero, 0, out  ptr).ThrowOnError(throwOnError) != HRESULT.S_OK)
            {
                return null;
            }

            try
            {
                return ShellItemIdList.FromPointer(ptr, Int32.MaxValue, false);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(ptr);
            }
        }

        /// <summary>
        /// Formats into a 64-character buffer and reads the text back regardless of the native
        /// return value. The wording depends on the locale; for example, 1536 bytes gives something
        /// like 1.50 KB.
        /// </summary>
        public static String FormatByteSize(Int64 size)
        {
            StringBuilder sb = new StringBuilder(64);
            ShellUtilities.StrFormatByteSizeW(size, sb, sb.Capacity);
            return sb.ToString();
        }

        /// <summary>
        /// Uses the temp directory as the target folder.
        /// </summary>
        public static ShellMenuItemList ExtractNewMenu(Boolean includeNewMenuItem, Boolean includeBitmaps = false)
        {
            return ShellUtilities.ExtractNewMenu(Path.GetTempPath(), includeNewMenuItem, includeBitmaps);
        }

        public static ShellMenuItemList ExtractNewMenu(String path, Boolean includeNewMenuItem, Boolean includeBitmaps = false)
        {
            if (path == null) throw new ArgumentNullException("path");

            // SFGAO_FILESYSTEM is requested while parsing, so a path outside the file system gets
            // an empty read-only list without creating the menu handler. The private overload is
            // then told to skip its own check.
            SFGAO attributes = SFGAO.SFGAO_FILESYSTEM;
            ShellItemIdList idList = ShellUtilities.GetIdList(path, ref attributes);
            if (!attributes.HasFlag(SFGAO.SFGAO_FILESYSTEM)) return new ShellMenuItemList() { IsReadOnly = true };

            return ShellUtilities.ExtractNewMenu(idList, includeNewMenuItem, includeBitmaps, false);
        }

        /// <summary>
        /// Keeps the original exception as the inner exception.
        /// </summary>
        internal static void ThrowNotSTA(Exception e)
        {
            throw new ZenteVanCoreException("SHB0022: Thread must be STA to be able to execute this code.", e);
        }

        public static ShellMenuItemList ExtractNewMenu(ShellItemIdList idList, Boolean includeNewMenuItem, Boolean includeBitmaps = false)
        {
            return ShellUtilities.ExtractNewMenu(idList, includeNewMenuItem, includeBitmaps, true);
        }

        /// <summary>
        /// Creates the New menu handler, initializes it with the folder, lets it fill a fresh menu
        /// and copies the result into a read-only ShellMenuItemList.
        /// </summary>
        private static ShellMenuItemList ExtractNewMenu(ShellItemIdList idList, Boolean includeNewMenuItem, Boolean includeBitmaps, Boolean checkFileSystem)
        {
            if (idList == null) throw new ArgumentNullException("idList");
            if (idList.IsTerminator) throw new ArgumentException(null, "idList");

            if (checkFileSystem)
            {
                IShellItem shellItem;
                ShellUtilities.SHCreateItemFromIDList(idList.Data, typeof(IShellItem).GUID, out shellItem);
                // If the shell item cannot be created, the file-system check is skipped and
                // extraction goes ahead.
                if (shellItem != null)
                {
                    SFGAO atributes;
                    shellItem.GetAttributes(SFGAO.SFGAO_FILESYSTEM, out atributes);
                    Marshal.ReleaseComObject(shellItem);
                    if (!atributes.HasFlag(SFGAO.SFGAO_FILESYSTEM)) return new ShellMenuItemList() { IsReadOnly = true };
                }
            }

            IShellExtInit newMenu = null;
            try
            {
                // A failed cast of the new COM object is treated as the thread not being STA and
                // rethrown through ThrowNotSTA.
                newMenu = (IShellExtInit)new NewMenu();
            }
            catch (InvalidCastException e)
            {
                ThrowNotSTA(e);
            }
            // Native copy of the folder pidl for Initialize; the finally block frees it after the
            // menu has been read.
            IntPtr pidlPtr = idList.CopyToPointer();
            newMenu.Initialize(pidlPtr, null, IntPtr.Zero).ThrowOnError();

            IntPtr hMenu = ShellUtilities.CreateMenu();
            try
            {
                IContextMenu2 contextMenu = (IContextMenu2)newMenu;
                // Command ids 0 through 0x7FFF are given to the handler; GetCommandString rejects
                // ids outside that range.
                contextMenu.QueryContextMenu(hMenu, 0, 0, 0x7FFF, CMF.CMF_NORMAL).ThrowOnError();
                // The handler's entry is inserted at position 0 with its submenu under it.
                // WM_INITMENUPOPUP is sent through HandleMenuMsg so the handler fills that submenu
                // before it is read.
                IntPtr hSubMenu = ShellUtilities.GetSubMenu(hMenu, 0);
                contextMenu.HandleMenuMsg(ShellN.Constants.WM_INITMENUPOPUP, hSubMenu, IntPtr.Zero).ThrowOnError();
                // includeNewMenuItem picks the outer menu, which keeps the New entry with its
                // items nested under it, or only the submenu's items.
                return ShellUtilities.ExtractMenu(includeNewMenuItem ? hMenu : hSubMenu, includeBitmaps, contextMenu);
            }
            finally
            {
                ShellUtilities.DestroyMenu(hMenu);
                Marshal.FreeCoTaskMem(pidlPtr);
            }
        }

        /// <summary>
        /// Builds a tree: top-level items go into the returned list and the others into their
        /// parent's Items. Children are reported before their parent, so each parent's Items list
        /// is complete before the parent itself is placed.
        /// </summary>
        public static IReadOnlyList<ShellMenuItem> ExtractMenu(String path, Boolean throwOnError = true)
        {
            if (path == null) throw new ArgumentNullException("path");

            List<ShellMenuItem> list = new List<ShellMenuItem>();
            ShellUtilities.ExtractMenu(path,
                (parent, item) =>
                {
                    if (parent == null)
                    {
                        list.Add(item);
                    }
                    else
                    {
                        parent.Items.Add(item);
                    }
                }, throwOnError);
            return list;
        }

        /// <summary>
        /// Public callback form that hides the IContextMenu2 argument; returns the HRESULT from the
        /// private overload.
        /// </summary>
        public static Int32 ExtractMenu(String path, Action<ShellMenuItem, ShellMenuItem> action, Boolean throwOnError = true)
        {
            if (path == null) throw new ArgumentNullException("path");
            if (action == null) throw new ArgumentNullException("action");

            return ShellUtilities.ExtractMenu(path, (parent, item, cm) => action(parent, item), throwOnError);
        }

        /// <summary>
        /// Parses the path, splits it into parent folder and child pidl through IParentAndItem,
        /// asks the folder for the child's context menu and walks the menu the handler fills.
        /// Before the menu exists, a failure returns its negative HRESULT when not throwing;
        /// S_FALSE counts as success.
        /// </summary>
        private static Int32 ExtractMenu(String path, Action<ShellMenuItem, ShellMenuItem, IContextMenu2> action, Boolean throwOnError)
        {
            Int32 hr;
            IShellItem shellItem;
            hr = ShellUtilities.SHCreateItemFromParsingName(path, null, typeof(IShellItem).GUID, out shellItem).ThrowOnError(throwOnError);
            if (hr < 0) return hr;

            IntPtr parentPidl;
            IntPtr pidl;
            IShellFolder shellFolder;
            Object o;
            // The cast to IParentAndItem is a COM QueryInterface and throws InvalidCastException
            // when the item lacks that interface, whatever throwOnError says.
            hr = ((IParentAndItem)shellItem).GetParentAndItem(out parentPidl, out shellFolder, out pidl).ThrowOnError(throwOnError);
            if (hr < 0) return hr;

            // The object is requested as IContextMenu and cast to IContextMenu2 below, another
            // QueryInterface that throws if the handler lacks it.
            hr = shellFolder.GetUIObjectOf(IntPtr.Zero, 1, new IntPtr[] { pidl }, typeof(IContextMenu).GUID, IntPtr.Zero, out o).ThrowOnError(throwOnError);
            if (hr < 0) return hr;

            IntPtr hMenu = ShellUtilities.CreateMenu();
            try
            {
                IContextMenu2 contextMenu = (IContextMenu2)o;
                contextMenu.QueryContextMenu(hMenu, 0, 0, 0x7FFF, CMF.CMF_NORMAL).ThrowOnError();

                ShellUtilities.ExtractMenu(path, contextMenu, hMenu, null, action);

                return HRESULT.S_OK;
            }
            finally
            {
                // Both pidls from GetParentAndItem belong to the caller and are freed here
                // together with the menu.
                ShellUtilities.DestroyMenu(hMenu);
                Marshal.FreeCoTaskMem(parentPidl);
                Marshal.FreeCoTaskMem(pidl);
            }
        }

        /// <summary>
        /// No owner window; errors throw.
        /// </summary>
        public static void InvokeMenuItem(String path, Func<ShellMenuItem, Boolean> predicate)
        {
            ShellUtilities.InvokeMenuItem(path, IntPtr.Zero, predicate);
        }

        /// <summary>
        /// Invokes every item the predicate accepts, not only the first. Items are walked
        /// depth-first with submenu items before their parent, and separators reach the predicate
        /// too.
        /// </summary>
        public static void InvokeMenuItem(String path, IntPtr hwnd, Func<ShellMenuItem, Boolean> predicate, Boolean throwOnError = true)
        {
            if (path == null) throw new ArgumentNullException("path");
            if (predicate == null) throw new ArgumentNullException("predicate");

            ShellUtilities.ExtractMenu(path,
                (parent, item, cm) =>
                {
                    if (predicate(item))
                    {
                        CMINVOKECOMMANDINFOEX invoke = new CMINVOKECOMMANDINFOEX();
                        invoke.cbSize = Marshal.SizeOf<CMINVOKECOMMANDINFOEX>(invoke);
                        invoke.hwnd = hwnd;
                        // The verb field carries the command id as a pointer-sized integer rather
                        // than a pointer to a verb string.
                        invoke.lpVerb = new IntPtr(ShellMenuItem.NormalizeId(item.Id));
                        cm.InvokeCommand(ref invoke).ThrowOnError(throwOnError);
                    }
                }, throwOnError);
        }

        /// <summary>
        /// Reads each item by position. For items that are not separators, the verb is looked up
        /// and any submenu is walked before action receives the item, so the callback sees children
        /// first.
        /// </summary>
        private static void ExtractMenu(String path, IContextMenu2 cm, IntPtr menuHandle, ShellMenuItem parent, Action<ShellMenuItem, ShellMenuItem, IContextMenu2> action)
        {
            Int32 count = ShellUtilities.GetMenuItemCount(menuHandle);
            for (Int32 i = 0; i < count; i++)
            {
                MENUITEMINFO item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(typeof(MENUITEMINFO));
                // With MIIM_STRING and a null dwTypeData, the first call reports only the text
                // length in cch.
                item.fMask = MIIM.MIIM_STATE | MIIM.MIIM_ID | MIIM.MIIM_SUBMENU | MIIM.MIIM_DATA | MIIM.MIIM_STRING | MIIM.MIIM_FTYPE;
                if (!ShellUtilities.GetMenuItemInfo(menuHandle, i, true, ref item)) throw new Win32Exception(Marshal.GetLastWin32Error());
                // fType 0 marks a plain string item. The buffer gets (cch + 1) * 2 characters and
                // cch grows by one to leave room for the terminator; for example "Paste" reports
                // cch 5, gets a 12-character buffer and is read again with cch 6.
                if (item.fType == 0)
                {
                    item.dwTypeData = new String('\0', (item.cch + 1) * 2);
                    item.cch++;
                    if (!ShellUtilities.GetMenuItemInfo(menuHandle, i, true, ref item)) throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                ShellMenuItem smi = new ShellMenuItem(null);
                smi.Text = item.dwTypeData;
                smi.Id = item.wID;
                smi.Type = item.fType;
                smi.State = item.fState;
                if (!smi.IsSeparator)
                {
                    smi.Verb = ShellUtilities.GetCommandString(cm, smi.Id);
                    if (item.hSubMenu != IntPtr.Zero)
                    {
                        ShellUtilities.ExtractMenu(path, cm, item.hSubMenu, smi, action);
                    }
                }

                action(parent, smi, cm);
            }
        }

        /// <summary>
        /// Returns the verb for a command id. It returns null when cm is null, when the id is
        /// outside the 0..0x7FFF range given to QueryContextMenu, or when neither string form is
        /// available.
        /// </summary>
        internal static String GetCommandString(IContextMenu2 cm, Int32 itemId)
        {
            if (cm == null || itemId > 0x7FFF || itemId < 0) return null;

            // 512 bytes hold the 256 UTF-16 characters allowed by the count passed to
            // GetCommandString.
            IntPtr buff = Marshal.AllocCoTaskMem(512);
            try
            {
                if (cm.GetCommandString(new IntPtr(ShellMenuItem.NormalizeId(itemId)), GCS_VERBW, IntPtr.Zero, buff, 256).IsSuccess)
                {
                    return Marshal.PtrToStringUni(buff);
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(buff);
            }

            // ANSI fallback: 256 bytes for 256 single-byte characters.
            buff = Marshal.AllocCoTaskMem(256);
            try
            {
                if (cm.GetCommandString(new IntPtr(ShellMenuItem.NormalizeId(itemId)), GCS_VERBA, IntPtr.Zero, buff, 256).IsSuccess)
                {
                    return Marshal.PtrToStringAnsi(buff);
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(buff);
            }

            return null;
        }

        /// <summary>
        /// Reads an existing menu handle with no context menu, so every item's Verb stays null.
        /// </summary>
        public static ShellMenuItemList ExtractMenu(IntPtr menuHandle, Boolean includeBitmaps)
        {
            if (menuHandle == IntPtr.Zero) throw new ArgumentException(null, "menuHandle");

            return ShellUtilities.ExtractMenu(menuHandle, includeBitmaps, null);
        }

        /// <summary>
        /// Builds a read-only list recursively. Each submenu is read first and its list attached to
        /// the item, and Index records the item's position in the current list.
        /// </summary>
        private static ShellMenuItemList ExtractMenu(IntPtr menuHandle, Boolean includeBitmaps, IContextMenu2 cm)
        {
            ShellMenuItemList items = new ShellMenuItemList();
            Int32 count = ShellUtilities.GetMenuItemCount(menuHandle);
            for (Int32 i = 0; i < count; i++)
            {
                MENUITEMINFO item = new MENUITEMINFO();
                item.cbSize = Marshal.SizeOf(typeof(MENUITEMINFO));
                item.fMask = MIIM.MIIM_STATE | MIIM.MIIM_ID | MIIM.MIIM_SUBMENU | MIIM.MIIM_DATA | MIIM.MIIM_STRING | MIIM.MIIM_BITMAP | MIIM.MIIM_FTYPE;
                if (!ShellUtilities.GetMenuItemInfo(menuHandle, i, true, ref item)) throw new Win32Exception(Marshal.GetLastWin32Error());
                if (item.fType == 0)
                {
                    item.dwTypeData = new String('\0', (item.cch + 1) * 2);
                    item.cch++;
                    if (!ShellUtilities.GetMenuItemInfo(menuHandle, i, true, ref item)) throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                ShellMenuItemList subItems;
                if (item.hSubMenu != IntPtr.Zero)
                {
                    subItems = ShellUtilities.ExtractMenu(item.hSubMenu, includeBitmaps, cm);
                }
                else
                {
                    subItems = null;
                }

                ShellMenuItem smi = new ShellMenuItem(null);
                smi.Items.AddRange(subItems);
                smi.Text = item.dwTypeData;
                smi.Id = item.wID;
                smi.Type = item.fType;
                smi.State = item.fState;
                smi.Index = items.Count;
                // When ShellMenuItem.IsBitmap rejects hbmpItem, the value is kept as an HBMMENU
                // code instead.
                if (!ShellMenuItem.IsBitmap(item.hbmpItem))
                {
                    smi.BitmapCode = (HBMMENU)(Int32)item.hbmpItem;
                }
                if (!smi.IsSeparator)
                {
                    smi.Verb = ShellUtilities.GetCommandString(cm, ShellMenuItem.NormalizeId(smi.Id));
                }

                // Each item's sub-list, including an empty one, is frozen before the item is
                // added, and the outer list is frozen after the loop.
                smi.Items.IsReadOnly = true;

                items.Add(smi);
            }
            items.IsReadOnly = true;
            return items;
        }

        /// <summary>
        /// Splits an icon location such as icons.dll,-4 into path and index. The copy exists
        /// because the native call edits its buffer in place: it writes a null where the comma was
        /// and returns -4, leaving icons.dll\0-4, which the cut at the last null reduces to
        /// icons.dll.
        /// </summary>
        public static Int32 ParseIconLocationPath(String location, out String path)
        {
            if (location == null) throw new ArgumentNullException("location");

            path = String.Copy(location);
            Int32 index = ShellUtilities.PathParseIconLocation(path);
            Int32 nullpos = path.LastIndexOf('\0');
            if (nullpos >= 0) path = path.Substring(0, nullpos);
            return index;
        }

        /// <summary>
        /// Gets the item's pidl through IPersistIDList, copies it into a managed id list and frees
        /// the native pidl; returns null when the item gives no pidl.
        /// </summary>
        internal static ShellItemIdList GetIdList(IShellItem item)
        {
            IntPtr pidl;
            ((IPersistIDList)item).GetIDList(out pidl);
            if (pidl == IntPtr.Zero) return null;

            ShellItemIdList list = ShellItemIdList.FromPointer(pidl, Int32.MaxValue, false);
            Marshal.FreeCoTaskMem(pidl);
            return list;
        }

        /// <summary>
        /// The shell string is copied and then freed; a missing name gives null.
        /// </summary>
        internal static String GetDisplayName(IShellItem item, SIGDN name)
        {
            IntPtr ptr;
            item.GetDisplayName(name, out ptr);
            if (ptr == IntPtr.Zero) return null;
            String s = Marshal.PtrToStringUni(ptr);
            Marshal.FreeCoTaskMem(ptr);
            return s;
        }

        public static void CoAllowSetForegroundWindow(Object obj)
        {
            ShellUtilities.CoAllowSetForegroundWindow(obj, IntPtr.Zero);
        }

        /// <summary>
        /// Returns the OleInitialize HRESULT unchanged.
        /// </summary>
        public static Int32 OleInitialize()
        {
            return ShellUtilities.OleInitialize(IntPtr.Zero);
        }

        public static IDataObject CreateDataObject(ShellItemIdList idList, Boolean throwOnError = true)
        {
            if (idList == null) throw new ArgumentNullException("idList");

            return ShellUtilities.CreateDataObject(new ShellItemIdList[] { idList }, throwOnError);
        }

        /// <summary>
        /// Each id list is copied to native memory, and the private overload frees those copies
        /// once the data object has been made.
        /// </summary>
        public static IDataObject CreateDataObject(IEnumerable<ShellItemIdList> idLists, Boolean throwOnError = true)
        {
            if (idLists == null) throw new ArgumentNullException("idLists");

            return ShellUtilities.CreateDataObject(idLists.Select(i => i.CopyToPointer()), true, throwOnError);
        }

        public static IDataObject CreateDataObject(String path, Boolean throwOnError = true)
        {
            if (path == null) throw new ArgumentNullException("path");

            return ShellUtilities.CreateDataObject(new String[] { path }, throwOnError);
        }

        /// <summary>
        /// When throwOnError is false, paths that cannot be parsed are skipped; if none resolve,
        /// the result is null.
        /// </summary>
        public static IDataObject CreateDataObject(IEnumerable<String> paths, Boolean throwOnError = true)
        {
            if (paths == null) throw new ArgumentNullException("paths");

            List<ShellItemIdList> list = new List<ShellItemIdList>();
            foreach (String path in paths)
            {
                ShellItemIdList idList = ShellUtilities.GetIdList(path, throwOnError: throwOnError);
                if (idList != null) list.Add(idList);
            }
            return ShellUtilities.CreateDataObject(list.Select(i => i.CopyToPointer()), true, throwOnError);
        }

        public static IDataObject CreateDataObject(IntPtr pidl, Boolean throwOnError = true)
        {
            if (pidl == IntPtr.Zero) throw new ArgumentException(null, "pidl");

            return ShellUtilities.CreateDataObject(new IntPtr[] { pidl }, throwOnError);
        }

        /// <summary>
        /// The caller keeps ownership of these pidls; this overload does not free them.
        /// </summary>
        public static IDataObject CreateDataObject(IEnumerable<IntPtr> pidls, Boolean throwOnError = true)
        {
            return ShellUtilities.CreateDataObject(pidls, false, throwOnError);
        }

        /// <summary>
        /// ToArray runs any deferred Select first, so the native copies are made before the try
        /// block whose finally frees them. An empty input returns null, and zero entries are
        /// skipped when freeing.
        /// </summary>
        private static IDataObject CreateDataObject(IEnumerable<IntPtr> pidls, Boolean freePidls, Boolean throwOnError)
        {
            if (pidls == null) throw new ArgumentNullException("pidls");

            IntPtr[] arr = pidls.ToArray();
            if (arr.Length == 0) return null;
            try
            {
                IShellItemArray shellItemArray;
                if (ShellUtilities.SHCreateShellItemArrayFromIDLists(arr.Length, arr, out shellItemArray).ThrowOnError(throwOnError) != HRESULT.S_OK)
                {
                    return null;
                }

                Object o;
                // The item array's BHID_DataObject handler yields the IDataObject; a result other
                // than S_OK returns null when not throwing.
                if (shellItemArray.BindToHandler(null, BHID_DataObject, typeof(IDataObject).GUID, out o).ThrowOnError(throwOnError) != HRESULT.S_OK)
                {
                    return null;
                }
                return (IDataObject)o;
            }
            finally
            {
                if (freePidls)
                {
                    foreach (IntPtr ptr in arr)
                    {
                        if (ptr != IntPtr.Zero) Marshal.FreeCoTaskMem(ptr);
                    }
                }
            }
        }

        public static Boolean OpenPropertySheet(String path, String caption = null, Boolean throwOnError = true)
        {
            if (path == null) throw new ArgumentNullException("path");

            return ShellUtilities.OpenPropertySheet(new String[] { path }, caption, throwOnError);
        }

        /// <summary>
        /// Builds one data object for all the paths and opens a single property sheet for it;
        /// returns false when no data object could be made.
        /// </summary>
        public static Boolean OpenPropertySheet(IEnumerable<String> paths, String caption = null, Boolean throwOnError = true)
        {
            if (paths == null) throw new ArgumentNullException("paths");

            IDataObject dataObject = ShellUtilities.CreateDataObject(paths, throwOnError);
            if (dataObject == null) return false;

            return ShellUtilities.OpenPropertySheet(dataObject, caption, null, (Guid?)null, null);
        }

        public static Boolean OpenPropertySheet(ShellItemIdList idList, String caption = null, Boolean throwOnError = true)
        {
            if (idList == null) throw new ArgumentNullException("idList");

            return ShellUtilities.OpenPropertySheet(new ShellItemIdList[] { idList }, caption, throwOnError);
        }

        public static Boolean OpenPropertySheet(IEnumerable<ShellItemIdList> idLists, String caption = null, Boolean throwOnError = true)
        {
            if (idLists == null) throw new ArgumentNullException("idLists");

            IDataObject dataObject = ShellUtilities.CreateDataObject(idLists, throwOnError);
            if (dataObject == null) return false;

            return ShellUtilities.OpenPropertySheet(dataObject, caption, null, (Guid?)null, null);
        }

        public static Boolean OpenPropertySheet(IntPtr pidl, String caption = null, Boolean throwOnError = true)
        {
            if (pidl == IntPtr.Zero) throw new ArgumentException(null, "pidl");

            return ShellUtilities.OpenPropertySheet(new IntPtr[] { pidl }, caption, throwOnError);
        }

        public static Boolean OpenPropertySheet(IEnumerable<IntPtr> pidls, String caption = null, Boolean throwOnError = true)
        {
            if (pidls == null) throw new ArgumentNullException("pidls");

            IDataObject dataObject = ShellUtilities.CreateDataObject(pidls, throwOnError);
            if (dataObject == null) return false;

            return ShellUtilities.OpenPropertySheet(dataObject, caption, null, (Guid?)null, null);
        }

        /// <summary>
        /// An empty key list is sent as null with a count of 0, and CLSID_ShellFileDefExt is used
        /// when defaultClsid is null. No browser is passed, and SHOpenPropSheet's result is
        /// returned as is.
        /// </summary>
        public static Boolean OpenPropertySheet(IDataObject dataObject, String caption = null, IEnumerable<IntPtr> registryKeysHandles = null, Guid? defaultClsid = null, String startPage = null)
        {
            if (dataObject == null) throw new ArgumentNullException("dataObject");

            IntPtr[] arr = null;
            if (registryKeysHandles != null)
            {
                arr = registryKeysHandles.ToArray();
                if (arr.Length == 0) arr = null;
            }

            if (defaultClsid != null)
            {
                return ShellUtilities.SHOpenPropSheet(caption, arr, arr?.Length ?? 0, defaultClsid.Value, dataObject, null, startPage);
            }
            return ShellUtilities.SHOpenPropSheet(caption, arr, arr?.Length ?? 0, ShellUtilities.CLSID_ShellFileDefExt, dataObject, null, startPage);
        }

        /// <summary>
        /// Only strings beginning with '@' are resolved; null, empty and other strings come back
        /// unchanged. The result is limited to bufferSize characters, and the HRESULT is not
        /// checked.
        /// </summary>
        public static String LoadIndirectString(String source, Int32 bufferSize = 1024)
        {
            if (String.IsNullOrEmpty(source) || source[0] != '@') return source;

            var sb = new StringBuilder(bufferSize);
            ShellUtilities.SHLoadIndirectString(source, sb, sb.Capacity, IntPtr.Zero);
            return sb.ToString();
        }

        /// <summary>
        /// Orders null before any string and two nulls as equal, then uses logical comparison, in
        /// which digits compare by value.
        /// </summary>
        public static Int32 StringCompareLogical(String string1, String string2)
        {
            if (string1 == null)
            {
                return string2 == null ? 0 : -1;
            }
            else if (string2 == null)
            {
                return 1;
            }

            return StrCmpLogicalW(string1, string2);
        }

        /// <summary>
        /// Same null rule as StringCompareLogical, but falls back to plain case-insensitive
        /// comparison when NoStrCmpLogical reports the restriction as set, so the sort order
        /// follows the policy.
        /// </summary>
        public static Int32 ShellStringCompare(String string1, String string2)
        {
            if (string1 == null)
            {
                return string2 == null ? 0 : -1;
            }
            else if (string2 == null)
            {
                return 1;
            }

            if (ShellUtilities.NoStrCmpLogical())
            {
                return ShellUtilities.StrCmpIW(string1, string2);
            }

            return ShellUtilities.StrCmpLogicalW(string1, string2);
        }

        /// <summary>
        /// The policy is queried on every call; nothing is cached.
        /// </summary>
        public static Boolean NoStrCmpLogical()
        {
            return ShellUtilities.SHRestricted(unchecked((Int32)0x4000007E)) != 0;
        }

        /// <summary>
        /// Asks COM for the calling thread's apartment through the object context instead of
        /// reading the managed thread setting. Any failure, and a neutral apartment, give
        /// ApartmentState.Unknown.
        /// </summary>
        public static ApartmentState GetApartmentState()
        {
            lock (new Object())
            {
                Object unk;
                ShellUtilities.CoGetObjectContext(typeof(IComThreadingInfo).GUID, out unk);
                if (unk == null) return ApartmentState.Unknown;

                IComThreadingInfo comThreading = unk as IComThreadingInfo;
                if (comThreading == null) return ApartmentState.Unknown;

                APTTYPE fType;
                Int32 hr = comThreading.GetCurrentApartmentType(out fType);
                if (hr < 0) return ApartmentState.Unknown;

                switch (fType)
                {
                    case APTTYPE.APTTYPE_MAINSTA:
                        return ApartmentState.STA;
                    case APTTYPE.APTTYPE_STA:
                        return ApartmentState.STA;
                    case APTTYPE.APTTYPE_MTA:
                        return ApartmentState.MTA;
                    default:
                        return ApartmentState.Unknown;
                }
            }
        }

        /// <summary>
        /// Converts FileMode, FileAccess and FileShare into STGM flags. Example: Create with Read
        /// access and FileShare.Read raises access to ReadWrite, giving DIRECT | CREATE | READWRITE
        /// | SHARE_DENY_WRITE.
        /// </summary>
        public static STGM GetStorageMode(FileMode mode, FileAccess access, FileShare share)
        {
            if (access == FileAccess.Read)
            {
                // Modes that create or change the file cannot work read-only, so Read is raised to
                // ReadWrite for them.
                if (mode == FileMode.Append || mode == FileMode.CreateNew || mode == FileMode.Create || mode == FileMode.Truncate || mode == FileMode.OpenOrCreate)
                {
                    access = FileAccess.ReadWrite;
                }
            }
            // The mode is always direct rather than transacted. OpenOrCreate is not mapped to
            // STGM_CREATE, which in storage terms replaces an existing object.
            STGM stgm = STGM.STGM_DIRECT;
            if (mode == FileMode.Create || mode == FileMode.CreateNew)
            {
                stgm |= STGM.STGM_CREATE;
            }
            if (access == FileAccess.Write)
            {
                stgm |= STGM.STGM_WRITE;
            }
            else if (access == FileAccess.ReadWrite)
            {
                stgm |= STGM.STGM_READWRITE;
            }

            // FileShare.None maps to exclusive access; otherwise each missing share right adds a
            // deny flag, so FileShare.Delete alone gives DENY_WRITE | DENY_READ.
            if (share == FileShare.None)
            {
                stgm |= STGM.STGM_SHARE_EXCLUSIVE;
            }
            else
            {
                if (!share.HasFlag(FileShare.Write))
                {
                    stgm |= STGM.STGM_SHARE_DENY_WRITE;
                }
                if (!share.HasFlag(FileShare.Read))
                {
                    stgm |= STGM.STGM_SHARE_DENY_READ;
                }
            }

            return stgm;
        }

        /// <summary>
        /// Describes a file that need not exist. It fills WIN32_FIND_DATA from the given values,
        /// leaving unset ones zero, and registers it as file-system bind data on a new bind
        /// context. Only the last path segment of name is kept as cFileName.
        /// </summary>
        public static IBindCtx CreateBindCtx(String name, STGM? mode = null, Int64? length = null, FileAttributes? attributes = null, DateTime? lastWriteTime = null, DateTime? creationTime = null, DateTime? lastAccessTime = null, Boolean throwOnError = true)
        {
            if (name == null) throw new ArgumentNullException("name");

            WIN32_FIND_DATA data = new WIN32_FIND_DATA();
            data.cFileName = System.IO.Path.GetFileName(name);
            if (length.HasValue)
            {
                // 64-bit values are split into two 32-bit halves; 5,000,000,000 bytes,
                // 0x12A05F200, gives high 1 and low 0x2A05F200.
                data.fileSizeHigh = (UInt32)(length.Value >> 32);
                data.fileSizeLow = (UInt32)(length.Value & 0xFFFFFFFF);
            }
            if (attributes.HasValue)
            {
                data.fileAttributes = attributes.Value;
            }
            if (lastWriteTime.HasValue)
            {
                // Times go through Conversions.ToPositiveFileTime and are then split the same way
                // as the size.
                Int64 filetime = Conversions.ToPositiveFileTime(lastWriteTime.Value);
                data.ftLastWriteTimeHigh = (UInt32)(filetime >> 32);
                data.ftLastWriteTimeLow = (UInt32)(filetime & 0xFFFFFFFF);
            }
            if (creationTime.HasValue)
            {
                Int64 filetime = Conversions.ToPositiveFileTime(creationTime.Value);
                data.ftCreationTimeHigh = (UInt32)(filetime >> 32);
                data.ftCreationTimeLow = (UInt32)(filetime & 0xFFFFFFFF);
            }
            if (lastAccessTime.HasValue)
            {
                Int64 filetime = Conversions.ToPositiveFileTime(lastAccessTime.Value);
                data.ftLastAccessTimeHigh = (UInt32)(filetime >> 32);
                data.ftLastAccessTimeLow = (UInt32)(filetime & 0xFFFFFFFF);
            }
            return ShellUtilities.CreateBindCtx(ref data, mode, throwOnError);
        }

        /// <summary>
        /// GetObjectParam throws when nothing is registered under the key, so any exception counts
        /// as absent.
        /// </summary>
        private static Boolean HasFileSysBindData(IBindCtx ctx)
        {
            if (ctx == null) return false;

            try
            {
                Object o;
                ctx.GetObjectParam("File System Bind Data", out o);
                return o != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The find data is set on a bind data object from the default IPC server and registered
        /// under the same key that HasFileSysBindData looks up. With throwOnError false, a
        /// registration failure is swallowed and the context is returned without it.
        /// </summary>
        private static IBindCtx CreateBindCtx(ref WIN32_FIND_DATA data, STGM? mode = null, Boolean throwOnError = true)
        {
            IFileSystemBindData2 fsbd = IpcServer.Default.CreateFileSystemBindData2();
            fsbd.SetFindData(ref data);

            IBindCtx ctx = ShellUtilities.CreateBindCtx(mode, throwOnError);
            if (ctx != null)
            {
                if (throwOnError)
                {
                    ctx.RegisterObjectParam("File System Bind Data", fsbd);
                }
                else
                {
                    try
                    {
                        ctx.RegisterObjectParam("File System Bind Data", fsbd);
                    }
                    catch
                    {
                    }
                }
            }

            return ctx;
        }

        /// <summary>
        /// The STGM flags come from GetStorageMode.
        /// </summary>
        public static IBindCtx CreateBindCtx(FileMode mode, FileAccess access, FileShare share, Boolean throwOnError = true)
        {
            return ShellUtilities.CreateBindCtx(ShellUtilities.GetStorageMode(mode, access, share), throwOnError);
        }

        /// <summary>
        /// grfMode is applied through BIND_OPTS only when mode has a value, with cbStruct telling
        /// the bind context which structure size it receives. Null is returned when the context
        /// cannot be created.
        /// </summary>
        public static IBindCtx CreateBindCtx(STGM? mode = null, Boolean throwOnError = true)
        {
            IBindCtx bindContext;
            if (ShellUtilities.CreateBindCtx(0, out bindContext).ThrowOnError(throwOnError) != HRESULT.S_OK)
            {
                return null;
            }

            if (mode != null)
            {
                BIND_OPTS options = new BIND_OPTS();
                options.cbStruct = System.Runtime.InteropServices.Marshal.SizeOf<BIND_OPTS>();
                options.grfMode = (Int32)mode.Value;
                if (throwOnError)
                {
                    bindContext.SetBindOptions(ref options);
                }
                else
                {
                    try
                    {
                        bindContext.SetBindOptions(ref options);
                    }
                    catch
                    {
                    }
                }
            }

            return bindContext;
        }

        /// <summary>
        /// Wraps the native memory stream in a managed Stream; a null native stream is taken to
        /// mean allocation failed.
        /// </summary>
        public static Stream CreateMemoryStream(Boolean throwOnError = true)
        {
            IStream stream = ShellUtilities.CreateNativeMemoryStream();
            if (stream == null)
            {
                if (throwOnError)
                {
                    throw new OutOfMemoryException();
                }
                return null;
            }
            return new StreamOnIStream(stream);
        }

        public static IStream CreateNativeMemoryStream()
        {
            return ShellUtilities.SHCreateMemStream(IntPtr.Zero, 0);
        }

        /// <summary>
        /// Sets site on sited while action runs and clears it in finally, even when action throws.
        /// When either object is null, or sited lacks IObjectWithSite, action simply runs.
        /// </summary>
        public static void WithSite(Object sited, Object site, Action action, Boolean throwOnError = true)
        {
            if (action == null) throw new ArgumentNullException("action");

            if (site == null || sited == null)
            {
                action();
                return;
            }

            IObjectWithSite objectWithSite = sited as IObjectWithSite;
            if (objectWithSite != null)
            {
                objectWithSite.SetSite(site).ThrowOnError(throwOnError);
            }
            try
            {
                action();
            }
            finally
            {
                if (objectWithSite != null)
                {
                    objectWithSite.SetSite(null).ThrowOnError(throwOnError);
                }
            }
        }

        /// <summary>
        /// Same site handling as the Action form, returning func's result.
        /// </summary>
        public static T WithSite<T>(Object sited, Object site, Func<T> func, Boolean throwOnError = true)
        {
            if (func == null) throw new ArgumentNullException("func");

            if (site == null || sited == null)
            {
                return func();
            }

            IObjectWithSite objectWithSite = sited as IObjectWithSite;
            if (objectWithSite != null)
            {
                objectWithSite.SetSite(site).ThrowOnError(throwOnError);
            }
            try
            {
                return func();
            }
            finally
            {
                if (objectWithSite != null)
                {
                    objectWithSite.SetSite(null).ThrowOnError(throwOnError);
                }
            }
        }

        /// <summary>
        /// Passes index -1 so the native return is the icon count instead of a handle.
        /// </summary>
        public static Int32 ExtractIconsCount(String iconFilePath)
        {
            if (iconFilePath == null) throw new ArgumentNullException("iconFilePath");

            return ShellUtilities.ExtractIcon(IntPtr.Zero, iconFilePath, -1).ToInt32();
        }

        /// <summary>
        /// Returns the large icon at the requested size, or IntPtr.Zero on a result other than S_OK
        /// when not throwing. The caller owns the handle.
        /// </summary>
        public static IntPtr ExtractIcon(String iconFilePath, Int32 index, Int32 size = 0, GILIN flags = GILIN.GIL_NONE, Boolean throwOnError = true)
        {
            if (iconFilePath == null) throw new ArgumentNullException("iconFilePath");

            IntPtr iconHandle;
            if (ShellUtilities.SHDefExtractIcon(iconFilePath, index, flags, out iconHandle, IntPtr.Zero, size).ThrowOnError(throwOnError) != HRESULT.S_OK)
            {
                return IntPtr.Zero;
            }
            return iconHandle;
        }

        /// <summary>
        /// Locks a change notification and copies its two pidls into managed lists. The returned
        /// lock handle must later be passed to ChangeNotificationUnlock.
        /// </summary>
        public static IntPtr ChangeNotificationLock(IntPtr changeHandle, Int32 processId, out ShellItemIdList idList1, out ShellItemIdList idList2, out SHCNE @event)
        {
            idList1 = null;
            idList2 = null;
            IntPtr lockHandle;

            IntPtr pids;
            lockHandle = ShellUtilities.SHChangeNotification_Lock(changeHandle, processId, out pids, out @event);
            // A zero lock handle returns with both lists null and the event reset to 0.
            if (lockHandle == IntPtr.Zero)
            {
                @event = 0;
                return IntPtr.Zero;
            }

            if (pids != IntPtr.Zero)
            {
                // pids points to two consecutive pidl pointers, read at offset 0 and at
                // IntPtr.Size (8 in a 64-bit process); both are copied while the lock is held.
                idList1 = ShellItemIdList.FromPointer(Marshal.ReadIntPtr(pids), Int32.MaxValue, false);
                idList2 = ShellItemIdList.FromPointer(Marshal.ReadIntPtr(pids + IntPtr.Size), Int32.MaxValue, false);
            }

            return lockHandle;
        }

        public static Boolean ChangeNotificationUnlock(IntPtr @lock)
        {
            return ShellUtilities.SHChangeNotification_Unlock(@lock);
        }

        public static Boolean ChangeNotifyDeregister(UInt32 id)
        {
            return ShellUtilities.SHChangeNotifyDeregister(id);
        }

        /// <summary>
        /// SHCNRF_NewDelivery is added to every registration made here, so notifications are then
        /// read through ChangeNotificationLock.
        /// </summary>
        public static UInt32 ChangeNotifyRegister(IntPtr hwnd, SHCNE events, Int32 message, IEnumerable<ChangeNotifyEntry> entries, SHCNRF flags = SHCNRF.SHCNRF_InterruptLevel | SHCNRF.SHCNRF_ShellLevel)
        {
            flags |= SHCNRF.SHCNRF_NewDelivery;

            List<SHChangeNotifyEntry> list = new List<SHChangeNotifyEntry>();
            if (entries != null)
            {
                foreach (ChangeNotifyEntry entry in entries)
                {
                    SHChangeNotifyEntry item = new SHChangeNotifyEntry();
                    item.fRecursive = entry.IsRecursive;
                    // Each entry gets its own native pidl copy; an entry without an IdList keeps a
                    // zero pidl.
                    if (entry.IdList != null) item.pidl = entry.IdList.CopyToPointer();
                    list.Add(item);
                }
            }

            try
            {
                // With no entries, a single zeroed entry, with a zero pidl and not recursive, is
                // passed so the native call still receives an array of one.
                if (list.Count == 0)
                {
                    SHChangeNotifyEntry[] dummy = new SHChangeNotifyEntry[1];
                    return ShellUtilities.SHChangeNotifyRegister(hwnd, flags, events, message, 1, dummy);
                }
                else
                {
                    return ShellUtilities.SHChangeNotifyRegister(hwnd, flags, events, message, list.Count, list.ToArray());
                }
            }
            finally
            {
                // The copies are freed once registration returns; FreeCoTaskMem ignores zero
                // pointers.
                foreach (SHChangeNotifyEntry entry in list)
                {
                    Marshal.FreeCoTaskMem(entry.pidl);
                }
            }
        }

        /// <summary>
        /// Goes through IBindCtxRaw so the larger structure reaches the native SetBindOptions by
        /// pointer. cbStruct in options must already match the structure passed, since it is not
        /// set here.
        /// </summary>
        public static Int32 SetBindOptions(this IBindCtx bindContext, BIND_OPTS3 options, Boolean throwOnError = true)
        {
            if (bindContext == null) throw new ArgumentNullException("bindContext");

            IBindCtxRaw raw = (IBindCtxRaw)bindContext;
            using (ComMemory buffPtr = new ComMemory(options))
            {
                HRESULT hr = raw.SetBindOptions(buffPtr.Pointer);
                return hr.ThrowOnError(throwOnError);
            }
        }

        public static Int32 SetBindOptions(this IBindCtx bindContext, BIND_OPTS2 options, Boolean throwOnError = true)
        {
            if (bindContext == null) throw new ArgumentNullException("bindContext");

            IBindCtxRaw raw = (IBindCtxRaw)bindContext;
            using (ComMemory buffPtr = new ComMemory(options))
            {
                HRESULT hr = raw.SetBindOptions(buffPtr.Pointer);
                return hr.ThrowOnError(throwOnError);
            }
        }

        /// <summary>
        /// cbStruct is set before the call because it tells the bind context how much to fill.
        /// options holds the filled structure only on success; otherwise it stays a new structure
        /// with only cbStruct set.
        /// </summary>
        public static Int32 GetBindOptions(this IBindCtx bindContext, out BIND_OPTS2 options, Boolean throwOnError = true)
        {
            options = new BIND_OPTS2();

            if (bindContext == null) throw new ArgumentNullException("bindContext");

            IBindCtxRaw raw = (IBindCtxRaw)bindContext;
            options.cbStruct = Marshal.SizeOf<BIND_OPTS2>();
            using (ComMemory ptr = new ComMemory(options))
            {
                HRESULT hr = raw.GetBindOptions(ptr.Pointer);
                if (hr.IsSuccess)
                {
                    options = ptr.ToStructure<BIND_OPTS2>();
                }
                return hr.ThrowOnError(throwOnError);
            }
        }

        public static Int32 GetBindOptions(this IBindCtx bindContext, out BIND_OPTS3 options, Boolean throwOnError = true)
        {
            options = new BIND_OPTS3();

            if (bindContext == null) throw new ArgumentNullException("bindContext");

            IBindCtxRaw raw = (IBindCtxRaw)bindContext;
            options.cbStruct = Marshal.SizeOf<BIND_OPTS3>();
            using (ComMemory ptr = new ComMemory(options))
            {
                HRESULT hr = raw.GetBindOptions(ptr.Pointer);
                if (hr.IsSuccess)
                {
                    options = ptr.ToStructure<BIND_OPTS3>();
                }
                return hr.ThrowOnError(throwOnError);
            }
        }

        public static Int32 EnsureBindCtxPropertyBag(this IBindCtx bindContext, Boolean throwOnError = true)
        {
            Object store;
            return bindContext.EnsureBindCtxPropertyBag(out store, throwOnError);
        }

        /// <summary>
        /// Looks up the object registered under SHBindCtxPropertyBag and, when there is none,
        /// creates an in-memory property store and registers it under that key.
        /// </summary>
        public static Int32 EnsureBindCtxPropertyBag(this IBindCtx bindContext, out Object store, Boolean throwOnError = true)
        {
            if (bindContext == null) throw new ArgumentNullException("bindContext");

            store = null;
            Object o = null;
            // GetObjectParam throws when the key is absent; the exception is swallowed so the code
            // below creates the bag.
            try
            {
                bindContext.GetObjectParam("SHBindCtxPropertyBag", out o);
            }
            catch
            {
            }

            store = o;
            if (o == null)
            {
                Int32 hr;
                PropertySystem.IPropertyStore propertyStore;
                hr = MemoryPropertyStore.PSCreateMemoryPropertyStore(typeof(PropertySystem.IPropertyStore).GUID, out propertyStore).ThrowOnError(throwOnError);
                if (hr != HRESULT.S_OK) return hr;

                // store receives the new store here. When the bag already exists, store holds
                // the registered object instead.
                store = propertyStore;
                if (throwOnError)
                {
                    bindContext.RegisterObjectParam("SHBindCtxPropertyBag", store);
                }
                else
                {
                    try
                    {
                        bindContext.RegisterObjectParam("SHBindCtxPropertyBag", store);
                    }
                    catch
                    {
                        return HRESULT.E_FAIL;
                    }
                }
            }
            return HRESULT.S_OK;
        }

        /// <summary>
        /// Writes one named value into the bind context's property bag, creating the bag first when
        /// needed; the stored object is used through IPropertyBag.
        /// </summary>
        public static Int32 AddToBindCtx(this IBindCtx bindContext, String name, Object value, Boolean throwOnError = true)
        {
            if (bindContext == null) throw new ArgumentNullException("bindContext");
            if (name == null) throw new ArgumentNullException("name");

            Int32 hr;
            Object o;
            hr = bindContext.EnsureBindCtxPropertyBag(out o, throwOnError);
            if (hr != HRESULT.S_OK) return hr;

            PropertySystem.IPropertyBag bag = (PropertySystem.IPropertyBag)o;
            Object writeValue = value;
            return bag.Write(name, ref writeValue).ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Returns E_NOINTERFACE without throwing when obj does not implement IAccessibleObject,
        /// whatever throwOnError says.
        /// </summary>
        public static Int32 SetAccessibleName(Object obj, String name, Boolean throwOnError = true)
        {
            IAccessibleObject ao = obj as IAccessibleObject;
            if (ao == null) return HRESULT.E_NOINTERFACE;

            return ao.SetAccessibleName(name).ThrowOnError(throwOnError);
        }

        /// <summary>
        /// Values for IQueryAssociations.GetData.
        /// </summary>
        internal enum ASSOCDATA
        {
            ASSOCDATA_MSIDESCRIPTOR = 1,
            ASSOCDATA_NOACTIVATEHANDLER = 2,
            ASSOCDATA_UNUSED1 = 3,
            ASSOCDATA_HASPERUSERASSOC = 4,
            ASSOCDATA_EDITFLAGS = 5,
            ASSOCDATA_VALUE = 6,
            ASSOCDATA_MAX = 7
        }

        internal enum ASSOCENUM
        {
            ASSOCENUM_NONE = 0
        }

        /// <summary>
        /// ASSOCF_INIT_BYEXENAME and ASSOCF_OPEN_BYEXENAME share the value 0x2.
        /// </summary>
        [Flags]
        internal enum ASSOCF
        {
            ASSOCF_NONE = 0,
            ASSOCF_INIT_NOREMAPCLSID = 0x1,
            ASSOCF_INIT_BYEXENAME = 0x2,
            ASSOCF_OPEN_BYEXENAME = 0x2,
            ASSOCF_INIT_DEFAULTTOSTAR = 0x4,
            ASSOCF_INIT_DEFAULTTOFOLDER = 0x8,
            ASSOCF_NOUSERSETTINGS = 0x10,
            ASSOCF_NOTRUNCATE = 0x20,
            ASSOCF_VERIFY = 0x40,
            ASSOCF_REMAPRUNDLL = 0x80,
            ASSOCF_NOFIXUPS = 0x100,
            ASSOCF_IGNOREBASECLASS = 0x200,
            ASSOCF_INIT_IGNOREUNKNOWN = 0x400,
            ASSOCF_INIT_FIXED_PROGID = 0x800,
            ASSOCF_IS_PROTOCOL = 0x1000,
            ASSOCF_INIT_FOR_FILE = 0x2000,
            ASSOCF_IS_FULL_URI = 0x4000,
            ASSOCF_PER_MACHINE_ONLY = 0x8000
        }

        /// <summary>
        /// Sequential layout matching the native structure passed to AssocCreateForClasses;
        /// pszClass is a raw pointer, so the caller manages its string memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ASSOCIATIONELEMENT
        {
            public ASSOCCLASS ac;
            public IntPtr hkClass;
            public IntPtr pszClass;
        }

        internal enum ASSOCKEY
        {
            ASSOCKEY_SHELLEXECCLASS = 1,
            ASSOCKEY_APP = 2,
            ASSOCKEY_CLASS = 3,
            ASSOCKEY_BASECLASS = 4,
            ASSOCKEY_MAX = 5
        }

        internal enum ASSOCSTR
        {
            ASSOCSTR_COMMAND = 1,
            ASSOCSTR_EXECUTABLE = 2,
            ASSOCSTR_FRIENDLYDOCNAME = 3,
            ASSOCSTR_FRIENDLYAPPNAME = 4,
            ASSOCSTR_NOOPEN = 5,
            ASSOCSTR_SHELLNEWVALUE = 6,
            ASSOCSTR_DDECOMMAND = 7,
            ASSOCSTR_DDEIFEXEC = 8,
            ASSOCSTR_DDEAPPLICATION = 9,
            ASSOCSTR_DDETOPIC = 10,
            ASSOCSTR_INFOTIP = 11,
            ASSOCSTR_QUICKTIP = 12,
            ASSOCSTR_TILEINFO = 13,
            ASSOCSTR_CONTENTTYPE = 14,
            ASSOCSTR_DEFAULTICON = 15,
            ASSOCSTR_SHELLEXTENSION = 16,
            ASSOCSTR_DROPTARGET = 17,
            ASSOCSTR_DELEGATEEXECUTE = 18,
            ASSOCSTR_SUPPORTED_URI_PROTOCOLS = 19,
            ASSOCSTR_PROGID = 20,
            ASSOCSTR_APPID = 21,
            ASSOCSTR_APPPUBLISHER = 22,
            ASSOCSTR_APPICONREFERENCE = 23,
            ASSOCSTR_MAX = 24
        }

        /// <summary>
        /// SIATTRIBFLAGS_MASK covers the low two bits that hold AND, OR and APPCOMPAT, and
        /// APPCOMPAT has the same value as the mask.
        /// </summary>
        internal enum SIATTRIBFLAGS
        {
            SIATTRIBFLAGS_AND = 0x00000001,
            SIATTRIBFLAGS_OR = 0x00000002,
            SIATTRIBFLAGS_APPCOMPAT = 0x00000003,
            SIATTRIBFLAGS_MASK = 0x00000003,
            SIATTRIBFLAGS_ALLITEMS = 0x00004000
        }
    }
}
