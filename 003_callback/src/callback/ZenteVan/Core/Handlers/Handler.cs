/*
 * Gives shell handler classes one base that accepts whichever initialisation the shell chooses: a
 * COM stream, a file path or a shell item, each with an access mode, plus a site object. Each
 * Initialize call stores only its own input and the mode, and leaves the other inputs untouched. A
 * subclass can therefore tell which path was taken by checking which of Stream, FilePath or Item
 * is set. Tracing goes through ShellFolderServer.Trace, with the calling member's name as a
 * prefix.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics;
using ShellN;
using System.Runtime.InteropServices.ComTypes;
using callback.ZenteVan.Core.Ipc;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;
using Item = callback.ZenteVan.Core.WindowsShell.Item;
using STGM = callback.ZenteVan.Core.WindowsShell.STGM;

namespace callback.ZenteVan.Core.Handlers
{
    /// <summary>
    /// Base class for handler implementations - handles initialisation.
    /// </summary>
    [ComVisible(true)]
    public abstract class Handler : IInitializeWithItem, IInitializeWithFile, IInitializeWithStream, IObjectWithSite
    {
        protected Handler()
        {
            // CallerMemberName supplies ".ctor" here, so the trace reads ".ctor: Handler ctor"
            // followed by the concrete subclass name from GetType.
            Trace(TraceLevel.Info, "Handler ctor " + GetType().FullName);
        }

        /// <summary>
        /// The requested file access.
        /// </summary>
        public STGM Mode { get; private set; }

        /// <summary>
        /// The data item passed to IInitializeWithItem.Initialize.
        /// </summary>
        public Item Item { get; private set; }

        /// <summary>
        /// The file passed to IInitializeWithFile.Initialize.
        /// </summary>
        public string FilePath { get; private set; }

        /// <summary>
        /// The stream passed to IInitializeWithStream.Initialize.
        /// </summary>
        public Stream Stream { get; private set; }

        /// <summary>
        /// The underlying unmanaged stream.
        /// </summary>
        protected IStream NativeStream { get; private set; }

        /// <summary>
        /// The site passed to SetSite.
        /// </summary>
        protected virtual object Site { get; set; }

        /// <summary>
        /// The compiler fills methodName with the caller's member name unless it is passed
        /// explicitly. A null value becomes an empty suffix under string concatenation.
        /// </summary>
        protected virtual void Trace(TraceLevel level, string value = null, [CallerMemberName] string methodName = null)
        {
            ShellFolderServer.Trace(level, methodName + ": " + value);
        }

        HRESULT IInitializeWithStream.Initialize(IStream pstream, STGM grfMode)
        {
            Trace(TraceLevel.Verbose, "stream:" + pstream + " mode: " + grfMode);

            // A null stream throws instead of returning a failure code, and a COM caller receives
            // the exception as a failed HRESULT.
            if (pstream == null)
                throw new ArgumentNullException(nameof(pstream));
            Mode = grfMode;
            NativeStream = pstream;
            // NativeStream keeps the raw COM stream, while Stream exposes the same data to
            // subclasses through the .NET Stream API.
            Stream = new StreamOnIStream(NativeStream);

            return (HRESULT)HRESULTS.S_OK;
        }

        HRESULT IInitializeWithFile.Initialize(string pszFilePath, STGM grfMode)
        {
            Trace(TraceLevel.Verbose, "pszFilePath:" + pszFilePath + " mode: " + grfMode);

            if (pszFilePath == null)
                throw new ArgumentNullException(nameof(pszFilePath));
            Mode = grfMode;
            FilePath = pszFilePath;

            return (HRESULT)HRESULTS.S_OK;
        }

        HRESULT IInitializeWithItem.Initialize(IShellItem psi, STGM grfMode)
        {
            Trace(TraceLevel.Verbose, "psi:" + psi + " mode: " + grfMode);

            if (psi == null)
                throw new ArgumentNullException(nameof(psi));
            Mode = grfMode;
            Item = new Item(psi);

            return (HRESULT)HRESULTS.S_OK;
        }

        HRESULT IObjectWithSite.SetSite(object pUnkSite)
        {
            Site = pUnkSite;

            return (HRESULT)HRESULTS.S_OK;
        }

        HRESULT IObjectWithSite.GetSite(Guid riid, out IntPtr ppvSite)
        {
            // If no site was stored, or SetSite(null) cleared it, the out pointer is zeroed and
            // E_NOINTERFACE is returned.
            if (Site == null)
            {
                ppvSite = IntPtr.Zero;
                return (HRESULT)HRESULTS.E_NOINTERFACE;
            }

            IntPtr pUnkSite = IntPtr.Zero;
            try
            {
                pUnkSite = Marshal.GetIUnknownForObject(Site);
            }
            catch { }
            if (pUnkSite == IntPtr.Zero)
            {
                ppvSite = IntPtr.Zero;
                return (HRESULT)HRESULTS.E_NOINTERFACE;
            }

            // Asks the site for riid and returns that HRESULT, writing the interface pointer to
            // ppvSite on success.
            return (HRESULT)Marshal.QueryInterface(pUnkSite, ref riid, out ppvSite);
        }
    }
}
