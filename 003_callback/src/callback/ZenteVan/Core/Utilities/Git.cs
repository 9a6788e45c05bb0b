/*
 * Fetches a COM interface from the standard Global Interface Table by the cookie it was registered
 * under, typed as a caller-chosen interface, and describes icon resources with a color count
 * adjusted for sorting. GetInterfaceFromGlobal creates a table instance on each call and asks it
 * for the interface whose IID is the GUID of T.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using WindowsShell = callback.ZenteVan.Core.WindowsShell;
using ShellN;

namespace callback.ZenteVan.Core.Utilities
{
    internal class Git
    {
        static Guid CLSID_StdGlobalInterfaceTable = new Guid(0x00000323, 0x0000, 0x0000, 0xc0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46);

        [ComImport,
            Guid("00000146-0000-0000-C000-000000000046"),
            InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
        interface IGlobalInterfaceTable
        {
            [PreserveSig]
            HRESULT RegisterInterfaceInGlobal(
                [MarshalAs(UnmanagedType.IUnknown)] object pUnk,
                [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
                out int pdwCookie
            );

            [PreserveSig]
            HRESULT RevokeInterfaceFromGlobal(
                int dwCookie
            );

            [PreserveSig]
            HRESULT GetInterfaceFromGlobal(
                int dwCookie,
                [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
                [MarshalAs(UnmanagedType.IUnknown)] out object ppv
            );
        }

        /// <summary>
        /// With throwOnError false, a failed create or lookup yields null; with it true, these
        /// throw instead.
        /// </summary>
        public static T GetInterfaceFromGlobal<T>(int cookie, bool throwOnError = true) where T : class
        {
            var git = ShellUtilities.CreateInstance<IGlobalInterfaceTable>(CLSID_StdGlobalInterfaceTable, WindowsShell.CLSCTX.CLSCTX_ALL, throwOnError);
            if (git == null) return default(T);
            git.GetInterfaceFromGlobal(cookie, typeof(T).GUID, out object result).ThrowOnError(throwOnError);
            if (result == null)
                return default(T);

            // The hard cast throws when the object is not a T, while as returns null.
            return throwOnError ? (T)result : result as T;
        }
    }

    /// <summary>
    /// Describes an icon resource.
    /// </summary>
    public sealed class IconInformation
    {
        internal IconInformation()
        {
        }

        public string Id { get; internal set; }
        public int Index { get; internal set; }
        public string GroupId { get; internal set; }
        public int GroupIndex { get; internal set; }
        /// <summary>
        /// Zero sorts last through SortableColorCount: counts 16, 0 and 256 order as 16, 256, 0.
        /// </summary>
        public int ColorCount { get; internal set; }

        // Makes sorting easier
        internal int SortableColorCount => ColorCount == 0 ? int.MaxValue : ColorCount;
    }
}
