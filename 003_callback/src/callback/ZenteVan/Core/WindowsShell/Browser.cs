/*
 * Wraps a shell browser window and listens to its web browser events. Browser is built from either
 * the shell browser interface or the web browser automation interface, and from whichever it gets
 * it tries to reach the other through the top-level browser service. It then offers navigation,
 * status text, control windows, the active view and the owning process. BrowserEvents attaches to
 * the automation object's event interface through DispatchEvents and raises a .NET event for nine
 * of the dispatch ids it receives.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace callback.ZenteVan.Core.WindowsShell
{
    public sealed class Browser
    {
        /// <summary>
        /// Stays null when the service lookups in the constructor fail; Quit, NativeIDispatchObject
        /// and BrowserEvents all read it.
        /// </summary>
        internal readonly ShellN.IWebBrowser2 _webBrowser;
        internal ShellN.IShellBrowser _browser;

        /// <summary>
        /// Loaded on first access from ProcessId, and replaced whenever ProcessId is set to a new
        /// value.
        /// </summary>
        private Lazy<Process> _process;
        private int _processId;

        /// <summary>
        /// Returns an existing Browser unchanged, wraps a shell browser directly, and reaches a
        /// shell browser from a web browser through the top-level browser service. Any other
        /// object, or a lookup that yields no shell browser, gives null.
        /// </summary>
        public static Browser FromNativeObject(object obj)
        {
            if (obj is Browser browser)
            {
                return browser;
            }

            if (obj is ShellN.IShellBrowser shellBrowser)
            {
                return new Browser(shellBrowser);
            }

            if (obj is ShellN.IWebBrowser2 webBrowser)
            {
                var serviceProvider = (ShellN.IServiceProvider)webBrowser;
                if (serviceProvider == null)
                {
                    return null;
                }

                // The returned HRESULT is not checked; success is judged only by the type of ppv.
                serviceProvider.QueryService(ShellN.Extensions.SID_STopLevelBrowser, typeof(ShellN.IShellBrowser).GUID, out var ppv);

                if (ppv is ShellN.IShellBrowser shellBrowse2)
                {
                    return new Browser(shellBrowse2);
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same top-level lookup as FromNativeObject but returns the raw interface, or
        /// null when ppv is not a shell browser.
        /// </summary>
        internal static ShellN.IShellBrowser FromView(ShellN.IShellView view)
        {
            var serviceProvider = (ShellN.IServiceProvider)view;
            if (serviceProvider == null)
            {
                return null;
            }

            serviceProvider.QueryService(ShellN.Extensions.SID_STopLevelBrowser, typeof(ShellN.IShellBrowser).GUID, out var ppv);
            return ppv as ShellN.IShellBrowser;
        }

        internal Browser(ShellN.IShellBrowser browser)
        {
            _process = new Lazy<Process>(() => ShellContext.LoadProcess(this.ProcessId));
            _browser = browser;

            // Two lookups: first the top-level browser's service provider, then, from that, the
            // web browser application service as the automation interface.
            if (browser is ShellN.IServiceProvider serviceProvider)
            {
                serviceProvider.QueryService(ShellN.Extensions.SID_STopLevelBrowser, typeof(ShellN.IServiceProvider).GUID, out var ppv);
                if (ppv is ShellN.IServiceProvider serviceProvider2)
                {
                    serviceProvider2.QueryService(typeof(ShellN.IWebBrowserApp).GUID, typeof(ShellN.IWebBrowser2).GUID, out var ppv2);
                    _webBrowser = ppv2 as ShellN.IWebBrowser2;
                }
            }
        }

        [Browsable(false)]
        public object NativeObject
        {
            get { return _browser; }
        }

        [Browsable(false)]
        public object NativeIDispatchObject
        {
            get { return _webBrowser; }
        }

        /// <summary>
        /// Resolution order: an id set through the setter, then the active view's non-zero id, then
        /// the process that owns the browser window.
        /// </summary>
        public int ProcessId
        {
            get
            {
                if (_processId != 0)
                {
                    return _processId;
                }

                var view = this.View;
                if (view != null && view.ProcessId != 0)
                {
                    return view.ProcessId;
                }

                return Utilities.WindowsUtilities.GetWindowProcessId(this.Hwnd);
            }
            internal set
            {
                // Setting the same value keeps the existing lazy, so an already loaded Process is
                // not loaded again.
                if (_processId == value)
                {
                    return;
                }

                _processId = value;
                _process = new Lazy<Process>(() => ShellContext.LoadProcess(this.ProcessId));
            }
        }

        public Process Process
        {
            get
            {
                // A lazy that produced null keeps returning null, so each such call asks the
                // active view instead.
                var process = _process.Value;
                if (process == null)
                {
                    var view = this.View;
                    if (view == null)
                    {
                        return null;
                    }
                    return view.Process;
                }
                return process;
            }
        }

        [ShellBrowsable("ObjectEditor")]
        public View View
        {
            // Not cached: each access queries the browser for its current active view.
            get
            {
                _browser.QueryActiveShellView(out var view);
                return View.FromNativeObject(view);
            }
        }

        public IntPtr Hwnd
        {
            get
            {
                // GetWindow's HRESULT is ignored, and whatever value comes back through the out
                // parameter is returned.
                _browser.GetWindow(out var hwnd);
                return hwnd;
            }
        }

        public int Quit(bool throwOnError = true)
        {
            if (_webBrowser == null)
            {
                return 0;
            }

            // Without an automation object there is nothing to close, so 0 is returned and
            // throwOnError is not consulted.
            return _webBrowser.Quit().ThrowOnError(throwOnError);
        }

        public int SetStatusText(string text, bool throwOnError = true)
        {
            return _browser.SetStatusTextSB(text).ThrowOnError(throwOnError);
        }

        public IntPtr GetControlHwnd(FCW id, bool throwOnError = true)
        {
            _browser.GetControlWindow(id, out var hwnd).ThrowOnError(throwOnError);
            return hwnd;
        }

        public int BrowseTo(Item item, SBSP flags = SBSP.SBSP_DEFBROWSER, bool throwOnError = true)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // The id list from the item is freed when the using block ends, after BrowseObject has
            // returned.
            using (var pidl = item.GetPidl(throwOnError))
            {
                var hr = _browser.BrowseObject(pidl.Pointer, flags);
                return hr.ThrowOnError(throwOnError);
            }
        }

        public int BrowseTo(IWithIdList item, SBSP flags = SBSP.SBSP_DEFBROWSER, bool throwOnError = true)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            return BrowseTo(item.IdList, flags, throwOnError);
        }

        public int BrowseTo(ShellItemIdList idList, SBSP flags = SBSP.SBSP_DEFBROWSER, bool throwOnError = true)
        {
            if (idList == null)
            {
                throw new ArgumentNullException(nameof(idList));
            }

            // CopyToPointer produces a native copy of the list, and the using block frees that
            // copy after the navigation call.
            using (var pidl = new ShellN.ComMemory(idList.CopyToPointer(), 0))
            {
                var hr = _browser.BrowseObject(pidl.Pointer, flags);
                return hr.ThrowOnError(throwOnError);
            }
        }

        /// <summary>
        /// The caller keeps ownership of this pointer; a zero pointer is rejected.
        /// </summary>
        public int BrowseTo(IntPtr pidl, SBSP flags = SBSP.SBSP_DEFBROWSER, bool throwOnError = true)
        {
            if (pidl == IntPtr.Zero)
            {
                throw new ArgumentException(null, nameof(pidl));
            }

            return _browser.BrowseObject(pidl, flags).ThrowOnError(throwOnError);
        }

        public override string ToString()
        {
            // Queries the browser window on each call and returns the handle's numeric value.
            return this.Hwnd.ToString();
        }
    }

    /// <summary>
    /// Translates the automation interface's dispatch callbacks into .NET events. Only nine of the
    /// listed ids raise an event; the other constants name events this class does not surface.
    /// </summary>
    public sealed class BrowserEvents : DispatchEvents
    {
        const int DISPID_BEFORENAVIGATE = 100;
        const int DISPID_NAVIGATECOMPLETE = 101;
        const int DISPID_STATUSTEXTCHANGE = 102;
        const int DISPID_QUIT = 103;
        const int DISPID_DOWNLOADCOMPLETE = 104;
        const int DISPID_COMMANDSTATECHANGE = 105;
        const int DISPID_DOWNLOADBEGIN = 106;
        const int DISPID_NEWWINDOW = 107;
        const int DISPID_PROGRESSCHANGE = 108;
        const int DISPID_WINDOWMOVE = 109;
        const int DISPID_WINDOWRESIZE = 110;
        const int DISPID_WINDOWACTIVATE = 111;
        const int DISPID_PROPERTYCHANGE = 112;
        const int DISPID_TITLECHANGE = 113;
        const int DISPID_TITLEICONCHANGE = 114;
        const int DISPID_FRAMEBEFORENAVIGATE = 200;
        const int DISPID_FRAMENAVIGATECOMPLETE = 201;
        const int DISPID_FRAMENEWWINDOW = 204;
        const int DISPID_BEFORENAVIGATE2 = 250;
        const int DISPID_NEWWINDOW2 = 251;
        const int DISPID_NAVIGATECOMPLETE2 = 252;
        const int DISPID_ONQUIT = 253;
        const int DISPID_ONVISIBLE = 254;
        const int DISPID_ONTOOLBAR = 255;
        const int DISPID_ONMENUBAR = 256;
        const int DISPID_ONSTATUSBAR = 257;
        const int DISPID_ONFULLSCREEN = 258;
        const int DISPID_DOCUMENTCOMPLETE = 259;
        const int DISPID_ONTHEATERMODE = 260;
        const int DISPID_ONADDRESSBAR = 261;
        const int DISPID_WINDOWSETRESIZABLE = 262;
        const int DISPID_WINDOWCLOSING = 263;
        const int DISPID_WINDOWSETLEFT = 264;
        const int DISPID_WINDOWSETTOP = 265;
        const int DISPID_WINDOWSETWIDTH = 266;
        const int DISPID_WINDOWSETHEIGHT = 267;
        const int DISPID_CLIENTTOHOSTWINDOW = 268;
        const int DISPID_SETSECURELOCKICON = 269;
        const int DISPID_FILEDOWNLOAD = 270;
        const int DISPID_NAVIGATEERROR = 271;
        const int DISPID_PRIVACYIMPACTEDSTATECHANGE = 272;
        const int DISPID_NEWWINDOW3 = 273;
        const int DISPID_VIEWUPDATE = 281;
        const int DISPID_SETPHISHINGFILTERSTATUS = 282;
        const int DISPID_WINDOWSTATECHANGED = 283;
        const int DISPID_NEWPROCESS = 284;
        const int DISPID_THIRDPARTYURLBLOCKED = 285;
        const int DISPID_REDIRECTXDOMAINBLOCKED = 286;
        const int DISPID_WEBWORKERSTARTED = 288;
        const int DISPID_WEBWORKERFINISHED = 289;
        const int DISPID_BEFORESCRIPTEXECUTE = 290;

        /// <summary>
        /// Passed to DispatchEvents as the event interface to connect to.
        /// </summary>
        static Guid DIID_DWebBrowserEvents2 = new Guid("34a715a0-6587-11d0-924a-0020afc7ac4d");

        public event EventHandler<DispatchEventArgs> DownloadComplete;
        public event EventHandler<DispatchEventArgs> CommandStateChange;
        public event EventHandler<DispatchEventArgs> DownloadBegin;
        public event EventHandler<DispatchEventArgs> ProgressChange;
        public event EventHandler<DispatchEventArgs> TitleChange;
        public event EventHandler<DispatchEventArgs> NavigateComplete2;
        public event EventHandler<DispatchEventArgs> OnQuit;
        public event EventHandler<DispatchEventArgs> DocumentComplete;
        public event EventHandler<DispatchEventArgs> ViewUpdate;

        /// <summary>
        /// Both public constructors reduce their argument to the automation interface through
        /// GetBrowser; a Browser-typed argument binds to this overload.
        /// </summary>
        public BrowserEvents(Browser browser) : this(GetBrowser(browser)) { }

        public BrowserEvents(object browser) : this(GetBrowser(browser)) { }

        /// <summary>
        /// A Browser contributes its automation object, which may be null; any other object must
        /// implement the automation interface, or an ArgumentException is thrown.
        /// </summary>
        private static ShellN.IWebBrowser2 GetBrowser(object view)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            if (view is Browser browserView)
            {
                return browserView._webBrowser;
            }

            if (!(view is ShellN.IWebBrowser2 browser))
            {
                throw new ArgumentException(null, nameof(view));
            }

            return browser;
        }

        private BrowserEvents(ShellN.IWebBrowser2 browser) : base(DIID_DWebBrowserEvents2, browser)
        {
            // Builds a fresh Browser from the automation object, so this is not the instance
            // passed to the constructor.
            this.Browser = WindowsShell.Browser.FromNativeObject(browser);
        }

        public Browser Browser { get; }

        /// <summary>
        /// Base handling runs first, and each raised event uses this object as the sender rather
        /// than the original sender.
        /// </summary>
        protected override void OnEvent(object sender, DispatchEventArgs e)
        {
            base.OnEvent(sender, e);

            switch (e.DispId)
            {
                case DISPID_DOWNLOADCOMPLETE: this.DownloadComplete?.Invoke(this, e); break;
                case DISPID_COMMANDSTATECHANGE: this.CommandStateChange?.Invoke(this, e); break;
                case DISPID_DOWNLOADBEGIN: this.DownloadBegin?.Invoke(this, e); break;
                case DISPID_PROGRESSCHANGE: this.ProgressChange?.Invoke(this, e); break;
                case DISPID_TITLECHANGE: this.TitleChange?.Invoke(this, e); break;
                case DISPID_NAVIGATECOMPLETE2: this.NavigateComplete2?.Invoke(this, e); break;
                case DISPID_ONQUIT: this.OnQuit?.Invoke(this, e); break;
                case DISPID_DOCUMENTCOMPLETE: this.DocumentComplete?.Invoke(this, e); break;
                case DISPID_VIEWUPDATE: this.ViewUpdate?.Invoke(this, e); break;
            }
        }
    }
}
