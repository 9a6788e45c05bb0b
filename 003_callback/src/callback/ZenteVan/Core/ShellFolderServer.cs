/*
 * Hosts the managed side of a Windows Shell namespace extension: a native proxy forwards shell
 * requests over IPC, and this abstract server answers them from a tree of ShellFolder and
 * ShellItem objects that derived classes supply. Start picks a NativeProxy, subscribes the private
 * IpcServer_* handlers and begins listening, and Stop detaches them again. Most handlers resolve
 * the request's id list through GetItem or GetFolder, which walk parent folders and share one
 * concurrent cache keyed by id list, then write results and an HRESULT back into the event
 * arguments. Exchanges that span several calls, such as enumeration, content streams, property
 * snapshots, data objects and context menus, keep their state in IpcCookie entries keyed by the
 * proxy's cookie and usually the client process id. Static helpers install, uninstall and
 * initialize proxies without needing a server instance.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

using callback.ZenteVan.Core.Client;
using callback.ZenteVan.Core.Ipc;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

using nsoftware.core;
using IpcService = callback.ZenteVan.Core.Ipc.IpcServer;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// A class that implements a composite Windows Shell namespace provider.
    /// </summary>
    public abstract class ShellFolderServer : IDisposable
    {
        /// <summary>
        /// Cache timeout in milliseconds taken from the low 16 bits of the last FolderInit command;
        /// ProxyCacheTimeout returns this value, not the one most recently assigned to it.
        /// </summary>
        private int _effectiveProxyCacheTimeout;

        /// <summary>
        /// One-shot override set through ProxyCacheTimeout; the next FolderInit that resolves a
        /// folder sends it to the proxy and then resets it to null, so each assignment applies to
        /// one initialization.
        /// </summary>
        private int? _proxyCacheTimeout;

        /// <summary>
        /// Static, so it affects every server in the process: when true, the remove, recycle,
        /// rename and move commands also send the item's file system path back to the proxy.
        /// </summary>
        protected static bool _reportFileSystemPathToProxy = true;

        /// <summary>
        /// Lazy with thread safety on, so GetRootIdl runs at most once even under concurrent first
        /// access; a null result is kept like any other value and is not recomputed later.
        /// </summary>
        private static readonly Lazy<ShellItemIdList> _rootIdl = new Lazy<ShellItemIdList>(GetRootIdl, true);

        /// <summary>
        /// Same lazy pattern as the id list; GetRootIdl reads RootPath, so the first RootIdList
        /// access also computes this value.
        /// </summary>
        private static readonly Lazy<string> _rootPath = new Lazy<string>(GetRootPath, true);

        /// <summary>
        /// Hex license id derived by Initialize from its rtk argument; Start looks the proxy up by
        /// this value when the configuration names neither a proxy nor a DLL path, so Initialize
        /// has to run first in that case.
        /// </summary>
        internal static string licenseID = null;

        /// <summary>
        /// Assigned by Start from the chosen proxy; until then NativeProxy returns null and Stop
        /// does nothing.
        /// </summary>
        internal IpcService _ipcServer;

        /// <summary>
        /// Flag holding 0 or 1, written by ClearProxyCache and swapped back to 0 by the next
        /// FolderInit, so one request is acted on once even when several folders initialize
        /// concurrently.
        /// </summary>
        private int _clearProxyCache;

        /// <summary>
        /// Occurs when a Windows Shell change notification is raised.
        /// </summary>
        public event EventHandler<NotifyEventArgs> Notify;

        /// <summary>
        /// Occurs when a virtual folder instance is initialized.
        /// </summary>
        public event EventHandler<FolderInitEventArgs> FolderInit;

        /// <summary>
        /// Gets the installed "casfs.dll" native binary's absolute path.
        /// </summary>
        public static string LoadedNativeDllPath => NativeProxy.Default.DllPath;

        /// <summary>
        /// Gets the virtual folder <c>Location</c> formatted value specified.
        /// </summary>
        public static string Location => IpcService.Default.Location;

        /// <summary>
        /// Gets the virtual folder display name specified.
        /// </summary>
        /// <remarks>
        /// <note>
        /// This property is the value that is shown as the initial text for the virtual folder root and child objects
        /// in the Windows Explorer and other shell-enabled applications.
        /// </note>
        /// </remarks>
        public static string DisplayName => IpcService.Default.DisplayName;

        /// <summary>
        /// Gets the refresh text specified for enumeration errors.
        /// </summary>
        public static string RefreshButtonText => IpcService.Default.RefreshButtonText;

        /// <summary>
        /// Gets the build configuration of the proxy binary.
        /// </summary>
        /// <remarks>
        ///  A DEBUG build includes proxy trace functionality accessible from the command prompt.
        /// </remarks>
        public static string BuildConfiguration => IpcService.Default.BuildConfiguration;

        /// <summary>
        /// Gets or sets the options to be used when <c>ShellFolderServer.Start(ShellFolderInitializationOptions)</c>
        /// cannot find any associated options.
        /// </summary>
        public static ShellFolderInitializationOptions DefaultFolderInitializationOptions { get; set; }

        /// <summary>
        /// Gets the <c>NativeProxy</c> which provides all communication and configuration between this host and the
        /// native proxy.
        /// </summary>
        public NativeProxy NativeProxy => _ipcServer?.Proxy;

        /// <summary>
        /// Gets a value that specifies the error string which is displayed when a problem occurred within the Proxy.
        /// </summary>
        public static string IpcErrorText => IpcService.Default.IpcErrorText;

        /// <summary>
        /// Gets a value that specifies the <see cref="SFGAO"/> flags used to configure proxy behaviour. Although the
        /// operating system will enforce these flags in addition to any returned by an item, we recommend you return
        /// similar flags to avoid surprising errors.
        /// </summary>
        public static SFGAO Attributes => IpcService.Default.Attributes;

        /// <summary>
        /// Gets a value indicating whether the proxy is configured to impersonate the calling client.
        /// </summary>
        public static bool IsImpersonatingClient => IpcService.Default.ImpersonateClient;

        /// <summary>
        /// Gets the <see cref="Guid"/> of the support class/instance.
        /// </summary>
        public static Guid ProxyId => IpcService.Default.ProxyId;

        /// <summary>
        /// Gets the <see cref="Guid"/> of the virtual folder class/instance.
        /// </summary>
        public static Guid FolderId => IpcService.Default.FolderId;

        /// <summary>
        /// Gets the location folder parsing name.
        /// </summary>
        /// <seealso cref="WindowsShellNameSpaceRegistrar.GetKeyName(ShellFolderServer, WindowsShellAreaLocation)"/>
        public static string LocationFolderParsingName
        {
            get
            {
                // Looks up the known folder registered under the proxy's location id; when it is
                // not a known folder the property yields null.
                KnownFolder f = KnownFolder.Get(LocationFolderId);
                if (f == null)
                    return null;
                return f.ParsingName;
            }
        }

        /// <summary>
        /// Gets the folder parsing name.
        /// </summary>
        public static string FolderParsingName
        {
            get
            {
                string p = LocationFolderParsingName;
                if (p == null)
                    return null;
                // Appends the folder GUID in braced "B" form, giving "<location parsing
                // name>\::{guid}", the same string GetRootPath builds for RootPath.
                return p + "\\::" + FolderId.ToString("B");
            }
        }

        /// <summary>
        /// Gets the Windows Shell namespace location's unique identifier.
        /// </summary>
        public static Guid LocationFolderId => IpcService.Default.LocationFolderId;

        /// <summary>
        /// Gets the virtual shell namespace extension's main interface unique identifier.
        /// </summary>
        public static Guid InterfaceId => IpcService.Default.InterfaceId;

        /// <summary>
        /// Gets the context menu handler unique identifier.
        /// </summary>
        public static Guid ContextMenuId => IpcService.Default.GenericHandlerId;

        /// <summary>
        /// Gets the generic handler unique identifier.
        /// </summary>
        public static Guid GenericHandlerId => IpcService.Default.GenericHandlerId;

        /// <summary>
        /// [RESERVED]. Gets the lib id of the type library for this shell extension's interfaces.
        /// </summary>
        public static Guid LibId => IpcService.Default.LibId;

        /// <summary>
        /// Gets the root path of the virtual folder.
        /// </summary>
        public static string RootPath => _rootPath.Value;

        /// <summary>
        /// Gets the root <see cref="ShellItemIdList"/> of the virtual folder.
        /// </summary>
        public static ShellItemIdList RootIdList => _rootIdl.Value;

        /// <summary>
        /// Gets the COM interface used to log information.
        /// </summary>
        public static Guid TraceId => IpcService.Default.TraceId;

        /// <summary>
        /// Gets a value indicating whether this virtual shell folder instance is configured to fire
        /// in shell item compare event.
        /// </summary>
        /// <returns><see langword="true"/> if <c>ShellItemCompare</c> will sent to
        /// <c>ShellFolderServer.IpcServer_ItemCompare</c>, <see langword="false"/> otherwise.</returns>
        /// <remarks>You have to override this property
        /// in derived classes and return const true to let out-proc dll know about this behavior</remarks>
        internal virtual bool FireCompareItemsEvent => false;

        /// <summary>
        /// Factory for the lazy root id list: converts RootPath through ShellUtilities.GetIdList
        /// with no bind context, and yields null when there is no root path.
        /// </summary>
        private static ShellItemIdList GetRootIdl()
        {
            string path = RootPath;
            if (path == null)
                return null;
            return ShellUtilities.GetIdList(path, (IBindCtx)null, false);
        }

        /// <summary>
        /// Factory for the lazy root path; it repeats the FolderParsingName logic, so both are null
        /// when the location's known folder cannot be found.
        /// </summary>
        private static string GetRootPath()
        {
            KnownFolder f = KnownFolder.Get(LocationFolderId);
            if (f == null)
                return null;
            return f.ParsingName + "\\::" + FolderId.ToString("B");
        }

        /// <summary>
        /// Initializes a new instance of a <see cref="ShellFolderServer"/> class.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Unable to create a valid property store.
        /// </exception>
        protected ShellFolderServer()
        {
            // _isCacheEnabled already starts as true, so this assignment takes the early return in
            // the setter and clears nothing.
            this.IsCacheEnabled = true;

            // CreatePropertyStore is virtual and runs here, before a derived constructor's body,
            // so an override must not depend on fields that the derived constructor sets.
            this.RootPropertyStore = this.CreatePropertyStore();
            // A null store would make TryGetRootPropertyValue fail on its first call, so
            // construction fails early with InvalidOperationException instead.
            if (this.RootPropertyStore == null)
                throw new InvalidOperationException();
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ShellFolderServer"/> instance is disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Shared by all request handlers, which may run on several threads; keys are whole id
        /// lists, so the same object reached through two different lists occupies two entries.
        /// </summary>
        protected readonly ConcurrentDictionary<ShellItemIdList, ShellItem> _cacheByIdList =
            new ConcurrentDictionary<ShellItemIdList, ShellItem>();

        protected bool _isCacheEnabled = true;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ShellFolderServer"/> instance can cache retrieved
        /// values.
        /// </summary>
        protected virtual bool IsCacheEnabled
        {
            get => _isCacheEnabled;
            set
            {
                // Assigning the current value is a no-op, so the cache is cleared only on a change
                // from true to false.
                if (_isCacheEnabled == value)
                    return;
                _isCacheEnabled = value;
                if (!_isCacheEnabled)
                {
                    // Disabling drops every entry, and while disabled AddToCache, GetFromCache and
                    // RemoveFromCache all return early, so re-enabling starts from an empty cache.
                    this._cacheByIdList?.Clear();
                }
            }
        }

        /// <summary>
        /// Created once by the constructor and never replaced, since the setter is private;
        /// TryGetRootPropertyValue reads it for property requests that carry no id list.
        /// </summary>
        protected PropertyStore RootPropertyStore { get; private set; }

        /// <summary>
        /// Gets a <see cref="ShellFolderConfiguration"/> used to host and configure an extension.
        /// </summary>
        /// <remarks>The actual configuration options may be different, since the proxy can manage multiple hosts at
        /// the same time. Unless a proxy gets stopped, you may safely reuse the specified configuration values
        /// asynchronously and without worrying about locking.</remarks>
        public virtual ShellFolderConfiguration Configuration { get; protected set; }

        /// <summary>
        /// Gets or sets the amount of millisecond to remove a cached <see cref="ShellItem"/> value, or <c>-1</c> to
        /// never remove values from the cache, or <c>0</c> to queue it..
        /// </summary>
        /// <remarks>This value is read by the server at FolderInit time and applied to internal caching connections
        /// within that folder instance.</remarks>
        public int ProxyCacheTimeout
        {
            get
            {
                // Reports the timeout the proxy sent with the last FolderInit, so reading right
                // after an assignment still shows the old value until that command arrives.
                return _effectiveProxyCacheTimeout;

            }
            set
            {
                // Stored apart from the getter's value and consumed by the next FolderInit; only
                // 16 bits are sent, so for example 70000 goes out as 70000 & 0xFFFF = 4464.
                _proxyCacheTimeout = value;
            }
        }

        /// <summary>
        /// Gets the approximate amount of cached item entries that are currently active within the proxy.
        /// </summary>
        /// <remarks>
        /// This value may not be 100% accurate as values in the proxy are removed based on time, which requires
        /// a bit more interaction on the proxy side. This also not a record of all known instances, since we
        /// discard cache elements of paths often accessed or if they're within the last location.
        /// </remarks>
        public long LastProxyCacheCount { get; private set; }

        /// <summary>
        /// Gets or sets a value that indicates the proxy cache option to use for each new folder linkage manager..
        /// </summary>
        public virtual ProxyCacheOptions ProxyCacheOptions { get; set; }

        /// <summary>
        /// Clears all active proxy caches on the next line extension folder linkage manager instantiation.
        /// </summary>
        /// <remarks> Use this to prevent incorrect cache elements swamping the proxy linkage caches, which may cause
        /// stale data to be displayed.</remarks>
        public virtual void ClearProxyCache()
        {
            // Only raises the flag; nothing is cleared until FolderInit adds ClearCacheAfterInit
            // to the options it returns to the proxy.
            Interlocked.Exchange(ref _clearProxyCache, 1);
        }

        /// <summary>
        /// Gets the internal cache, which uses a <see cref="ShellItemIdList"/> as key, and a <see cref="ShellItem"/>
        /// as value.
        /// </summary>
        protected IDictionary<ShellItemIdList, ShellItem> Cache => this._cacheByIdList;

        /// <summary>
        /// Creates a new instance of a <see cref="PropertyStore"/> when a new <see cref="ShellItem"/> root is
        /// discovered.
        /// </summary>
        /// <returns>
        /// The newly allocated root instance.
        /// </returns>
        /// <remarks>
        /// <para>
        /// This method should always return a valid <see cref="PropertyStore"/> instance. You can also throw
        /// an <see cref="ZenteVanCoreException"/> exception within this method in case a problem is found.
        /// </para>
        /// <para>The proxy DLL creates certain property values for the root, like
        /// <c>KnownFolderProperties.SFGAOFlags</c> and <c>KnownFolderProperties.PropSheetClsid</c>.</para>
        /// <para>
        /// When overridden in a derived class, you specify a return instance containing the type specific
        /// properties for items under this root folder. As part of the <see cref="GetFolderAsRoot(ShellItemIdList)"/>
        /// implementation, you may return this instance in the <see cref="RootShellFolder.PropertyStore"/> property.
        /// </para>
        /// </remarks>
        /// <exception cref="InvalidOperationException">
        /// Unable to create a valid property store.
        /// </exception>
        protected virtual PropertyStore CreatePropertyStore()
        {
            // The base returns an empty store; the constructor throws if an override returns null.
            return new PropertyStore();
        }

        /// <summary>
        /// Produces the root folder for an id list: GetFolderAsRoot is asked first and
        /// GetRootFolder second, then the result is bound to this server and given default names
        /// and attributes where the derived class left them unset.
        /// </summary>
        private ShellFolder GetRootShellFolderInternal(ShellItemIdList idList)
        {
            ShellFolder f = this.GetFolderAsRoot(idList);
            if (f == null)
            {
                f = this.GetRootFolder(idList);
            }
            if (f == null)
            {
                this.Log(TraceLevel.Warning, "GetRootShellFolder or GetRootFolder methods have returned a null instance.",
                        "GetRootShellFolderInternal");
                return null;
            }

            // A folder already owned by another server instance is rejected with SHB0035, because
            // its callbacks and cache lookups would then go to the wrong server.
            if (f.FolderServer != null)
            {
                if (f.FolderServer != this)
                    throw new ZenteVanCoreException("SHB0035: Folder is already attached as the root folder of another ShellFolderServer instance.");
            }
            else
            {
                f.FolderServer = this;
            }

            // Only missing names are filled in, so values set by the derived class win; the
            // default parsing name is "::" followed by the uppercase braced folder GUID.
            f.IsRoot = true;
            if (f.ParsingName == null)
                f.ParsingName = "::" + NativeProxy.FolderId.ToString("B").ToUpperInvariant();

            if (f.DisplayName == null)
                f.DisplayName = NativeProxy.DisplayName;

            // Keeps whatever attributes the folder reports and ORs the link, folder, has-subfolder
            // and storage-ancestor bits on top before storing the result as the SFGAOFlags
            // property.
            SFGAO a = f.Attributes;
            a |= SFGAO.SFGAO_CANLINK | SFGAO.SFGAO_FOLDER | SFGAO.SFGAO_HASSUBFOLDER | SFGAO.SFGAO_STORAGEANCESTOR;
            f.SetPropertyValue(WindowsPropertySystem.System.SFGAOFlags, a);
            return f;
        }

        /// <summary>
        /// Gets a new instance of a virtual folder object as an item root for the provided unique identifier.
        /// </summary>
        /// <param name="idList">The identifier list of the item to create.</param>
        /// <returns>
        /// The newly allocated item.
        /// </returns>
        /// <remarks>
        /// <para>
        /// When overridden in a derived class, you return a valid <see cref="RootShellFolder"/> instance that
        /// represents a folder object as a root. If <paramref name="idList"/> does not identifier this extension,
        /// you must return <see langword="null"/> from your implementation. This allows the base class to use the
        /// default one, or a derived class to handle more complex root cases.
        /// </para>
        /// <para>
        /// A valid root <see cref="RootShellFolder" /> should implement the <see cref="IShellItemEnumerator" />
        /// interface when <see cref="RootShellFolder.Attributes"/> includes the <see cref="SFGAO.SFGAO_HASSUBFOLDER"/>.
        /// Otherwise enumeration will be empty.
        /// </para>
        /// This method should return a valid instance or <see langword="null" />.
        /// </remarks>
        protected virtual ShellFolder GetFolderAsRoot(ShellItemIdList idList)
        {
            // Returning null here makes GetRootShellFolderInternal ask GetRootFolder next.
            return null;
        }

        /// <summary>
        /// Gets a new instance of an item object as an folder item for the provided unique identifier.
        /// </summary>
        /// <param name="idList">The identifier list of the item to create.</param>
        /// <returns>
        /// The newly allocated item.
        /// </returns>
        /// <remarks>
        /// <para>
        /// When overridden in a derived class, you return a valid <see cref="RootShellFolder"/> instance that
        /// represents a folder item. If <paramref name="idList"/> does not identifier this extension, you must
        /// return <see langword="null"/> from your implementation. This allows the base class to use the default one,
        /// or a derived class to handle more complex root cases.
        /// </para>
        /// The default implementation returns null.
        /// </remarks>
        protected virtual RootShellFolder GetRootFolder(ShellItemIdList idList)
        {
            // If this also returns null, GetRootShellFolderInternal logs a warning and GetFolder
            // returns null for the root.
            return null;
        }

        /// <summary>
        /// Answers property requests about the root itself, which arrive without an id list; the
        /// store built by CreatePropertyStore is consulted first and PropSheetClsid is the one key
        /// with a built-in fallback.
        /// </summary>
        public virtual bool TryGetRootPropertyValue(PropertyKey key, out object value)
        {
            if (this.RootPropertyStore.TryGetValue(key, out value))
                return true;

            if (key == PropertyStore.PropSheetClsid)
            {
                // Fixed class id string reported when the root store holds no PropSheetClsid value
                // of its own.
                value = "{883373c3-bf89-11d1-be35-080036b11a03}";
                return true;
            }

            return false;
        }

        /// <summary>
        /// Occurs on pre-Notify.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NotifyEventArgs" /> instance containing the event data.</param>
        protected virtual void PreviewOnNotify(object sender, NotifyEventArgs e)
        {
            // Hook between the proxy's Notify command and OnNotify; an override that does not call
            // the base keeps the Notify event from being raised.
            this.OnNotify(sender, e);
        }

        /// <summary>
        /// Raises the <see cref="Notify" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="NotifyEventArgs" /> instance containing the event data.</param>
        protected virtual void OnNotify(object sender, NotifyEventArgs e)
        {
            // The null-conditional call means a Notify with no subscribers is simply dropped.
            this.Notify?.Invoke(sender, e);
        }

        /// <summary>
        /// Raises the <see cref="FolderInit" /> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="FolderInitEventArgs" /> instance containing the event data.</param>
        protected virtual void OnFolderInit(object sender, FolderInitEventArgs e)
        {
            // Subscribers may replace the folder, options or proxy cache options in the arguments;
            // the FolderInit command handler reads them back after this call returns.
            this.FolderInit?.Invoke(sender, e);
        }

        /// <summary>
        /// Gets or creates an instance of a <see cref="ShellFolder"/> that represents a folder virtual shell item.
        /// </summary>
        /// <param name="idList">The identifier list of the folder.</param>
        /// <param name="skipUnknown">if set to <see langword="true" />, <see langword="null" /> is returned for an
        /// identifier list that ends with an unknown item.</param>
        /// <returns>
        /// The initialized instance.
        /// </returns>
        /// <exception cref="ArgumentNullException">Argument '<paramref name="idList"/>' cannot be null.</exception>
        /// <exception cref="InvalidOperationException">
        /// An internal failure occurred in the base classes. The return item is invalid.
        /// </exception>
        /// <remarks>This method is called in response to <see cref="IpcService.FolderParseDisplayName"/> commands.
        /// </remarks>
        protected virtual ShellFolder GetFolder(ShellItemIdList idList, bool skipUnknown = false)
        {
            // Resolution checks the cache first and otherwise recurses towards the root: the
            // parent folder is resolved, then asked for the last id, and each folder found is
            // cached on the way back.
            if (idList == null)
                throw new ArgumentNullException(nameof(idList));

            // A cached non-folder item under the same key fails this cast, so the lookup continues
            // as if nothing were cached.
            ShellFolder f = this.GetFromCache(idList) as ShellFolder;
            if (f == null)
            {
                // If the idl ends with an unknown item then we have an invalid ShellItem
                // and we might lead to System.AccessViolationException
                if (idList.Last != null && !idList.Last.IsKnown)
                {
                    // Data-object resolution passes skipUnknown, so those callers get null here
                    // rather than a freshly built root folder.
                    if (skipUnknown)
                        return null;

                    ShellFolder r = this.GetRootShellFolderInternal(idList);
                    if (r == null)
                        return null;

                    // GetRootShellFolderInternal has already checked ownership, so this only
                    // rebinds the folder to this server.
                    r.FolderServer = this;

                    f = r;

                    if (f == null || f is EmptyRootShellFolder)
                    {
                        if (idList.GetPath() == null)
                            idList.ToString();

                        f = f ?? new EmptyRootShellFolder(idList);
                    }

                    // The root is cached under the id list it was requested with, so repeated
                    // requests for that list skip both root factories.
                    this.AddToCache(f);
                    return f;
                }

                // The last id is known, so the parent is resolved first; the recursion stops at a
                // cached folder, an unknown-tail root, or a list with no parent.
                ShellItemIdList parent = idList.Parent;
                if (parent == null)
                {
                    // this is the root item
                    if (idList.IsTerminator)
                        return null;

                    // A parentless list that is not the terminator is treated as an internal
                    // failure rather than a missing item.
                    throw new InvalidOperationException();
                }

                // The recursive call uses the default skipUnknown of false, so the skip rule
                // applies to the requested list only and not to its ancestors.
                ShellFolder pf = this.GetFolder(parent);
                if (pf == null)
                    return null;

                // A list that has a parent but no last id is treated as an internal failure.
                ShellItemId fid = idList.Last;
                if (fid == null)
                    throw new InvalidOperationException();

                // The parent's GetItem may return a non-folder item, in which case the cast yields
                // null, nothing is cached and null is returned.
                f = pf.GetItem(fid) as ShellFolder;
                if (f != null)
                    this.AddToCache(f);
            }

            return f;
        }

        /// <summary>
        /// Gets or creates an instance of a <see cref="ShellItem" /> that represents a virtual shell item.
        /// </summary>
        /// <param name="idList">The identifier list of the item to get.</param>
        /// <param name="skipUnknown">if set to <see langword="true" />, <see langword="null" /> is returned for an
        /// identifier list that ends with an unknown item.</param>
        /// <returns>
        /// The initialized instance.
        /// </returns>
        /// <exception cref="InvalidOperationException">
        /// An internal failure occurred in the base classes. The return item is invalid.
        /// </exception>
        /// <remarks>
        /// <para>
        /// This method is called on demand when the shell namespace proxy needs new instances. The
        /// <paramref name="skipUnknown"/> argument is set to <see langword="true"/> when resolving the items of
        /// a data object, so you must make sure to handle this case (efficiently) in your implementation, if it
        /// differs from the base implementation. Consider not buffering unknown items in your unknown item index
        /// structures.
        /// </para>
        /// Any callback that performs work in folders that are backed by actual files or network
        /// resources should call <see cref="GetItem"/>.
        /// </remarks>
        protected virtual ShellItem GetItem(ShellItemIdList idList, bool skipUnknown = false)
        {
            // Unlike GetFolder, a null id list yields null here instead of an exception.
            if (idList == null)
                return null;

            ShellItem cached = this.GetFromCache(idList);
            if (cached != null)
                return cached;

            // If the idl ends with an unknown item then we have an invalid ShellItem
            if (idList.Last != null && !idList.Last.IsKnown && skipUnknown)
                return null;

            // Folders are tried first so they get GetFolder's root and parent handling; for a
            // plain item GetFolder resolves the parent and then returns null after its cast.
            cached = this.GetFolder(idList);
            if (cached != null)
            {
                // GetFolder has usually cached this already; AddOrUpdate makes the repeated add
                // harmless.
                this.AddToCache(cached);
                return cached;
            }

            ShellItemId fid = idList.Last;
            if (fid == null)
                return null;

            // For a non-folder item the parent folder is resolved again, normally a cache hit by
            // now, and asked for the last id directly.
            ShellItemIdList parent = idList.Parent;
            if (parent == null)
                return null;

            ShellFolder pf = this.GetFolder(parent);
            if (pf == null)
                return null;

            cached = pf.GetItem(fid);
            if (cached != null)
                this.AddToCache(cached);

            return cached;
        }

        /// <summary>
        /// Adds or updates an entry in the internal cache.
        /// </summary>
        /// <param name="item">The item instance to cache.</param>
        /// <exception cref="ArgumentNullException">Argument '<paramref name="item" />' is null.</exception>
        protected virtual void AddToCache(ShellItem item)
        {
            // Items whose CanBeCached is false are skipped, so those are rebuilt by every lookup
            // that reaches them.
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            if (!this.IsCacheEnabled)
                return;
            if (!item.CanBeCached)
                return;

            // Keyed by the item's own IdList, not the list it was requested with; a later add
            // under the same key replaces the earlier item.
            this._cacheByIdList.AddOrUpdate(item.IdList, item, (k, old) => item);
        }

        /// <summary>
        /// Attempts to get the item from the cache.
        /// </summary>
        /// <param name="idList">The identifier list.</param>
        /// <returns>The item instance, or <see langword="null" />.</returns>
        protected virtual ShellItem GetFromCache(ShellItemIdList idList)
        {
            // Throws on null, unlike GetItem, which returns null for a null id list.
            if (idList == null)
                throw new ArgumentNullException(nameof(idList));
            if (!this.IsCacheEnabled)
                return null;

            // A miss leaves result at its default of null.
            this._cacheByIdList.TryGetValue(idList, out var result);
            return result;
        }

        /// <summary>
        /// Removes the item from the cache.
        /// </summary>
        /// <param name="idList">The identifier list to remove.</param>
        /// <returns>
        /// The removed <see cref="ShellItem"/> instance, or <see langword="null" />.
        /// </returns>
        /// <exception cref="ArgumentNullException">Argument '<paramref name="idList" />' is null.</exception>
        protected virtual ShellItem RemoveFromCache(ShellItemIdList idList)
        {
            if (idList == null)
                throw new ArgumentNullException(nameof(idList));
            if (!this.IsCacheEnabled)
                return null;

            // Returns the removed item, or null when the key was absent or caching is off.
            this._cacheByIdList.TryRemove(idList, out var result);
            return result;
        }

        /// <summary>
        /// Sends the specified log information.
        /// </summary>
        /// <param name="value">The information.</param>
        /// <param name="methodName">Name of the caller method.</param>
        protected void LogInfo(object value, [CallerMemberName] string methodName = null)
        {
            // Routes to Log, whose base does nothing, so informational messages are dropped unless
            // a derived class overrides Log.
            this.Log(TraceLevel.Info, value, methodName);
        }

        /// <summary>
        /// Log a message with a specified level.
        /// </summary>
        /// <param name="level">The trace level.</param>
        /// <param name="value">The text.</param>
        /// <param name="methodName">Name of the caller method.</param>
        protected virtual void Log(TraceLevel level, object value,
                [CallerMemberName] string methodName = null)
        {
        }

        /// <summary>
        /// Log a message with a specified level.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <param name="value">The message text.</param>
        public static void Trace(TraceLevel level, string value)
        {
            // Static and bound to the default IPC server, not to the server this instance started
            // with.
            IpcService.Default.Trace(level, value);
        }

        /// <summary>
        /// Static installer helper: a non-empty dllPath registers that DLL through
        /// NativeProxy.AddProxy, otherwise the proxy is found by the license id derived from rtk;
        /// the install, uninstall and initialize helpers below choose their proxy the same way.
        /// </summary>
        internal static void InstallOverlayIcons(string rtk, string dllPath,
            string iconSetName, string ipcFormat, string serverStartCommandLine, string serverStartOperation,
            string serverStartArguments, string serverStartWorkingDirectory, uint serverStartShowOption,
            uint serverStartTimeToWait)
        {
            NativeProxy proxy;
            if (!String.IsNullOrEmpty(dllPath))
                proxy = NativeProxy.AddProxy(dllPath);
            else
                proxy = NativeProxy.GetByLID(KeyCheck.GetLicenseIdAsHex(rtk));

            // All overlay settings are passed through unchanged to the chosen proxy's IPC server.
            proxy.IpcServer.InstallOverlayIcons(rtk, iconSetName, ipcFormat, serverStartCommandLine, serverStartOperation,
                serverStartArguments, serverStartWorkingDirectory, serverStartShowOption, serverStartTimeToWait);
        }

        internal static void UninstallOverlayIcons(string rtk, string dllPath)
        {
            NativeProxy proxy;
            if (!String.IsNullOrEmpty(dllPath))
                proxy = NativeProxy.AddProxy(dllPath);
            else
                proxy = NativeProxy.GetByLID(KeyCheck.GetLicenseIdAsHex(rtk));

            // Uninstalling overlays needs no settings beyond the proxy selection.
            proxy.IpcServer.UninstallOverlayIcons();
        }

        internal static void InstallCommand(string rtk, string dllPath, bool perUserInstallation,
            string canonicalName, string ipcFormat, string serverStartCommandLine, string serverStartOperation,
            string serverStartArguments, string serverStartWorkingDirectory, uint serverStartShowOption,
            uint serverStartTimeToWait)
        {
            NativeProxy proxy;
            if (!String.IsNullOrEmpty(dllPath))
                proxy = NativeProxy.AddProxy(dllPath);
            else
                proxy = NativeProxy.GetByLID(KeyCheck.GetLicenseIdAsHex(rtk));

            // Forwards the command registration settings, including the per-user choice, to the
            // proxy.
            proxy.IpcServer.InstallCommand(rtk, perUserInstallation, canonicalName, ipcFormat, serverStartCommandLine,
                serverStartOperation, serverStartArguments, serverStartWorkingDirectory, serverStartShowOption,
                serverStartTimeToWait);
        }

        internal static void UninstallCommand(string rtk, string dllPath, bool perUserInstallation)
        {
            NativeProxy proxy;
            if (!String.IsNullOrEmpty(dllPath))
                proxy = NativeProxy.AddProxy(dllPath);
            else
                proxy = NativeProxy.GetByLID(KeyCheck.GetLicenseIdAsHex(rtk));

            // The per-user flag has to match the one used at install time so the same registration
            // is found.
            proxy.IpcServer.UninstallCommand(perUserInstallation);
        }

        internal static void Install(string rtk, string dllPath, bool perUserInstallation, string displayName,
            string namespaceLocation, string refreshButtonText, string ipcErrorText, string iconLocation, string ipcFormat,
            string serverStartCommandLine, string serverStartOperation, string serverStartArguments,
            string serverStartWorkingDirectory, uint serverStartShowOption, uint serverStartTimeToWait,
            uint enumerationBatchSize, ulong attributes)
        {
            NativeProxy proxy;
            if (!String.IsNullOrEmpty(dllPath))
                proxy = NativeProxy.AddProxy(dllPath);
            else
                proxy = NativeProxy.GetByLID(KeyCheck.GetLicenseIdAsHex(rtk));

            // Forwards every namespace setting, from display name and location to batch size and
            // attribute bits, to the proxy's Install.
            proxy.IpcServer.Install(rtk, perUserInstallation, displayName, namespaceLocation, refreshButtonText, ipcErrorText,
                iconLocation, ipcFormat, serverStartCommandLine, serverStartOperation, serverStartArguments,
                serverStartWorkingDirectory, serverStartShowOption, serverStartTimeToWait, enumerationBatchSize, attributes);
        }

        internal static void Uninstall(string rtk, string customGUID, string dllPath, bool perUserInstallation)
        {
            NativeProxy proxy;
            if (!String.IsNullOrEmpty(dllPath))
                proxy = NativeProxy.AddProxy(dllPath);
            else
                proxy = NativeProxy.GetByLID(KeyCheck.GetLicenseIdAsHex(rtk));

            // customGUID is passed through as given, after the per-user flag.
            proxy.IpcServer.Uninstall(perUserInstallation, customGUID);
        }

        internal static void Initialize(string dllPath, string rtk, string prod)
        {
            // Stored before the proxy is chosen, so a later Start without a DLL path can find the
            // same proxy by this id.
            ShellFolderServer.licenseID = KeyCheck.GetLicenseIdAsHex(rtk);

            NativeProxy proxy;
            if (!String.IsNullOrEmpty(dllPath))
                proxy = NativeProxy.AddProxy(dllPath);
            else
            {
                proxy = NativeProxy.GetByLID(licenseID);
                // Only this lookup branch also copies the id into NativeProxy.licenseID; an
                // explicit DLL path leaves that field as it was.
                NativeProxy.licenseID = ShellFolderServer.licenseID;
            }

            // The chosen proxy is initialized with rtk and prod.
            proxy.IpcServer.InitializeProxy(rtk, prod);
        }

        /// <summary>
        /// Starts this <see cref="ShellFolderServer"/> instance for communication with the native proxy using a
        /// default configuration.
        /// </summary>
        public void Start()
        {
            // Passing null makes the overload build a default ShellFolderConfiguration.
            this.Start(null);
        }

        /// <summary>
        /// Starts this <see cref="ShellFolderServer"/> instance for communication with the native proxy.
        /// </summary>
        /// <param name="configuration">The configuration to use, or <see langword="null"/> to use a default
        /// configuration.</param>
        public virtual void Start(ShellFolderConfiguration configuration)
        {
            // A null configuration is replaced by a default one so the rest of Start can read its
            // settings without null checks.
            if (configuration == null)
                configuration = new ShellFolderConfiguration();

            // Published before the proxy starts, so handlers that read Configuration see it as
            // soon as calls arrive.
            this.Configuration = configuration;

            Installer installer = new Installer() {
                Configuration = configuration,
                Logger = configuration.Logger
            };

            // Proxy choice order: the configuration's own proxy, then one added from NativeDllPath
            // and stored back into the configuration so later starts reuse it, then a lookup by
            // the license id set in Initialize.
            NativeProxy proxy = configuration.NativeProxy;
            if (proxy == null)
            {
                if (configuration.NativeDllPath != null)
                {
                    proxy = NativeProxy.AddProxy(configuration);
                    configuration.NativeProxy = proxy;
                }
                else
                {
                    proxy = NativeProxy.GetByLID(licenseID);
                }
            }

            this._ipcServer = proxy.IpcServer;
            // The configuration's logger is handed to the IPC server before it starts.
            this._ipcServer.Logger = configuration.Logger;

            // Handlers test NativeProxy.IsImpersonatingClient on each call, so this setting
            // decides whether they call e.Impersonate(false) first.
            this._ipcServer.ImpersonateClient = configuration.ImpersonateClient;

            // Checked before any handler is attached, so a missing proxy installation leaves this
            // server unsubscribed.
            if (!this._ipcServer.ServerInstalled())
                throw new ZenteVanCoreException("SHB0055: Proxy DLL not installed properly.");

            // Handlers are attached before the IPC server starts listening, so the first incoming
            // request already finds them in place.
            this._ipcServer.FolderGetPaneState +=
                this.IpcServer_FolderGetPaneState;
            this._ipcServer.FolderGetColumn +=
                this.IpcServer_FolderGetColumn;
            this._ipcServer.FolderGetDefaultColumnState +=
                this.IpcServer_FolderGetDefaultColumnState;
            this._ipcServer.FolderParseDisplayName +=
                this.IpcServer_FolderParseDisplayName;
            this._ipcServer.Command +=
                this.IpcServer_Command;
            this._ipcServer.DictionaryCommand +=
                this.IpcServer_DictionaryCommand;
            this._ipcServer.FolderEnumInit +=
                this.IpcServer_FolderEnumInit;
            this._ipcServer.FolderEnumNext +=
                this.IpcServer_FolderEnumNext;
            this._ipcServer.ItemGetDisplayName +=
                this.IpcServer_ItemGetDisplayName;
            this._ipcServer.ItemGetAttributes +=
                this.IpcServer_ItemGetAttributes;
            this._ipcServer.ItemGetProperty +=
                this.IpcServer_ItemGetProperty;
            this._ipcServer.ItemGetPropertyValue +=
                this.IpcServer_ItemGetPropertyValue;
            this._ipcServer.ItemSetPropertyValue +=
                this.IpcServer_ItemSetPropertyValue;
            this._ipcServer.ItemIsPropertyWritable +=
                this.IpcServer_ItemIsPropertyWritable;
            this._ipcServer.ItemCompare +=
                this.IpcServer_ItemCompare;

            this._ipcServer.ItemStreamInit +=
                this.IpcServer_ItemStreamInit;
            this._ipcServer.ItemStreamStat +=
                this.IpcServer_ItemStreamStat;
            this._ipcServer.ItemStreamRead +=
                this.IpcServer_ItemStreamRead;
            this._ipcServer.ItemStreamSeek +=
                this.IpcServer_ItemStreamSeek;

            this._ipcServer.IconGetLocation +=
                this.IpcServer_IconGetLocation;
            this._ipcServer.ImageGetLocation +=
                this.IpcServer_ImageGetLocation;

            // Listening starts with the configured IPC format; the second argument decides whether
            // a duplicate endpoint throws.
            this._ipcServer.Start(configuration.IpcFormat, configuration.ThrowOnDuplicateEndPoint);
            // Registration happens only after listening has started.
            proxy.Register(new ShellFolderRegistration());
        }

        public static void StopListening()
        {
            // Stops listening on the default IPC server, waiting up to 30 * 1000 ms, whichever
            // instance started it.
            IpcService.Default.Stop(IpcService.SERVER_STOP_FLAGS.SERVER_STOP_STOP_LISTENING, 30 * 1000);
        }

        /// <summary>
        /// Stops this <see cref="ShellFolderServer"/> instance from communicating with the native proxy,
        /// waiting for all currently running calls to return.
        /// </summary>
        public void Stop()
        {
            // Parameterless stop waits for running calls to finish.
            this.Stop(ServerStopOptions.WaitForCallsToComplete);
        }

        /// <summary>
        /// Stops this <see cref="ShellFolderServer"/> instance from communicating with the native proxy.
        /// </summary>
        /// <param name="options">Behaviour options to use when stopping the server.</param>
        public virtual void Stop(ServerStopOptions options)
        {
            // Read once into a local so the checks and calls below use a single reference.
            var server = this._ipcServer;
            if (server != null)
            {
                // Stops first with the same 30-second limit, then detaches every handler Start
                // attached; the options enum is cast to the IPC flag type, so their numeric values
                // have to line up.
                server.Stop((IpcService.SERVER_STOP_FLAGS)options, 30 * 1000);
                server.FolderGetPaneState -=
                    this.IpcServer_FolderGetPaneState;
                server.FolderGetColumn -=
                    this.IpcServer_FolderGetColumn;
                server.FolderGetDefaultColumnState -=
                    this.IpcServer_FolderGetDefaultColumnState;
                server.FolderParseDisplayName -=
                    this.IpcServer_FolderParseDisplayName;
                server.Command -=
                    this.IpcServer_Command;
                server.DictionaryCommand -=
                    this.IpcServer_DictionaryCommand;
                server.FolderEnumInit -=
                    this.IpcServer_FolderEnumInit;
                server.FolderEnumNext -=
                    this.IpcServer_FolderEnumNext;
                server.ItemGetDisplayName -=
                    this.IpcServer_ItemGetDisplayName;
                server.ItemGetAttributes -=
                    this.IpcServer_ItemGetAttributes;
                server.ItemGetProperty -=
                    this.IpcServer_ItemGetProperty;
                server.ItemGetPropertyValue -=
                    this.IpcServer_ItemGetPropertyValue;
                server.ItemSetPropertyValue -=
                    this.IpcServer_ItemSetPropertyValue;
                server.ItemIsPropertyWritable -=
                    this.IpcServer_ItemIsPropertyWritable;
                server.ItemCompare -=
                    this.IpcServer_ItemCompare;

                server.ItemStreamInit -=
                    this.IpcServer_ItemStreamInit;
                server.ItemStreamStat -=
                    this.IpcServer_ItemStreamStat;
                server.ItemStreamRead -=
                    this.IpcServer_ItemStreamRead;
                server.ItemStreamSeek -=
                    this.IpcServer_ItemStreamSeek;

                server.IconGetLocation -=
                    this.IpcServer_IconGetLocation;
                server.ImageGetLocation -= this.IpcServer_ImageGetLocation;
        
            }
        }

        /// <summary>
        /// Supplies a thumbnail image file for an item: the thumbnail's image form is used first
        /// and the item's own file system path second.
        /// </summary>
        private void IpcServer_ImageGetLocation(object sender, IpcServerImageGetLocationEventArgs e)
        {
            // Every IPC handler in this class begins this way: when the proxy is set to
            // impersonate, e.Impersonate(false) is called before any item is looked up.
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            ShellItem item = this.GetItem(e.IdList);
            if (item != null)
            {
                ShellThumbnail thumbnail = item.Thumbnail;
                if (thumbnail != null)
                {
                    // The requested width and height are passed to the thumbnail, which may return
                    // null when it cannot supply an image of that size.
                    ShellThumbnailAsImage thumbnailImage = thumbnail.GetAsImage(e.Width, e.Height);
                    if (thumbnailImage != null)
                    {
                        e.ImageFilePath = thumbnailImage.Location;
                        e.Options = thumbnailImage.Options;
                        // Both branches report the same fixed priority value together with S_OK.
                        e.Priority = 0x10000000;
                        e.HResult = 0; // S_OK
                    }
                }

                // Also reached after the thumbnail branch, but the S_OK check keeps that result;
                // only when the thumbnail gave nothing is the item's file tried.
                if (e.HResult != 0)
                {
                    string path = item.FileSystemPath;
                    // Directories are skipped, so a folder without a thumbnail gets no image here.
                    if (path != null && !IOUtilities.PathIsDirectory(path))
                    {
                        e.ImageFilePath = path;
                        e.Priority = 0x10000000;
                        e.HResult = 0; // S_OK
                    }
                }
            }
            else
                this.LogNotFound(e.IdList);
        }

        /// <summary>
        /// Gets the item icon location.
        /// </summary>
        protected virtual IconLocation GetItemIconLocation(ShellItem item, GILIN options)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            // GIL_FORSHELL is added before the thumbnail sees the options.
            options |= GILIN.GIL_FORSHELL;
            ShellThumbnail thumbnail = item.Thumbnail;
            if (thumbnail != null)
            {
                // A valid icon from the thumbnail is returned as is; otherwise an image converted
                // to an icon contributes only its location, leaving index and options at their
                // defaults.
                ShellThumbnailAsIcon it = thumbnail.GetAsIcon(options);
                if (it != null && it.IsValid)
                    return it;

                ShellThumbnailAsIcon imgIt = thumbnail.GetImageAsIcon(options);
                if (imgIt != null && !String.IsNullOrWhiteSpace(imgIt.Location))
                    return new IconLocation { Location = imgIt.Location };
            }

            // No thumbnail, or neither form usable, gives null, which the icon handler reports as
            // S_FALSE.
            return null;
        }

        /// <summary>
        /// Fills in the icon file, index and options for an item from GetItemIconLocation.
        /// </summary>
        private void IpcServer_IconGetLocation(object sender, IpcServerIconGetLocationEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            ShellItem item = this.GetItem(e.IdList);
            if (item != null)
            {
                IconLocation il = this.GetItemIconLocation(item, e.InOptions);


                if (il != null && il.Location != null)
                {
                    // Normalized before its fields are copied, so the proxy sees the adjusted path
                    // and index.
                    il.Normalize();

                    e.IconFilePath = il.Location;
                    e.IconIndex = il.Index;
                    e.OutOptions = il.Options;
                    e.HResult = 0; // S_OK
                }
                else
                    e.HResult = 1; // S_FALSE
            }
            else
                this.LogNotFound(e.IdList);
        }

        /// <summary>
        /// Opens item content for the proxy: the content is tied to the cookie and client process
        /// id, and the seek, stat and read handlers later find it through GetShellContent using the
        /// same pair.
        /// </summary>
        private void IpcServer_ItemStreamInit(object sender, IpcServerItemStreamInitEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            ShellItem item = this.GetItem(e.IdList);
            if (item != null)
            {
                // TryGetContent's HRESULT is passed on unchanged; when content is null nothing is
                // associated, so later stream calls on this cookie find nothing and leave their
                // HResult untouched.
                var hr = item.TryGetContent(out ShellContent content);
                if (content != null)
                {
                    IpcCookie.AssociateShellContent(e.Cookie, e.ClientProcessId, content);
                }

                e.HResult = hr;
            }
        }

        private void IpcServer_ItemStreamSeek(object sender, IpcServerItemStreamSeekEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            // Looks up the content opened by the stream init handler for this cookie and process.
            ShellContent content = this.GetShellContent(e.Cookie, e.ClientProcessId);
            if (content != null)
            {
                try
                {
                    // Offset and origin go straight to the content; the new absolute position is
                    // returned to the proxy.
                    e.NewPosition = content.Seek(e.Offset, e.Origin);
                    e.HResult = 0; // S_OK
                }
                catch (Exception ex)
                {
                    // Any exception becomes the HResult instead of escaping into the IPC layer.
                    e.HResult = ex.HResult;
                }
            }
        }

        private void IpcServer_ItemStreamStat(object sender, IpcServerItemStreamStatEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            // Same lookup as seek; the content's properties are copied into a STATSTG structure.
            ShellContent content = this.GetShellContent(e.Cookie, e.ClientProcessId);
            if (content != null)
            {
                try
                {
                    // If any content getter throws, the catch below turns the exception into the
                    // HResult and Stat is not assigned.
                    e.Stat = new WindowsShell.STATSTG() {
                        cbSize = content.Length,
                        clsid = content.Clsid,
                        grfLocksSupported = content.LocksSupported,
                        grfMode = content.Mode,
                        grfStateBits = content.StateBits,
                        pwcsName = content.Name,
                        type = content.Type,
                        atime = content.LastAccessTime.ToPositiveFileTime(),
                        ctime = content.CreationTime.ToPositiveFileTime(),
                        mtime = content.LastWriteTime.ToPositiveFileTime()
                    };

                    e.HResult = 0;
                }
                catch (Exception ex)
                {
                    e.HResult = ex.HResult;
                }
            }
        }

        /// <summary>
        /// Content opened through the stream init handler is found by cookie and process id;
        /// otherwise an IPC stream registered under the cookie alone is tried.
        /// </summary>
        private ShellContent GetShellContent(long nativeCookie, int processId, bool allowNull = true)
        {
            var itemOrContent = IpcCookie.GetShellContent(nativeCookie, processId, allowNull);
            if (itemOrContent != null)
                return itemOrContent;

            return IpcCookie.GetIpcStream(nativeCookie, allowNull);
        }

        private void IpcServer_ItemStreamRead(object sender, IpcServerItemStreamReadEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            // Same lookup as seek and stat; a missing stream leaves Output unset.
            ShellContent content = this.GetShellContent(e.Cookie, e.ClientProcessId);
            if (content != null)
            {
                // The buffer always has the requested size; ReadCount tells the proxy how many
                // leading bytes of it are valid.
                e.Output = new byte[e.RequestedCount];
                try
                {
                    e.ReadCount = content.Read(e.Output, e.Output.Length);
                    e.HResult = 0; // S_OK;
                }
                catch (Exception ex)
                {
                    // On failure ReadCount is left as it was and the exception's HResult is
                    // reported.
                    e.HResult = ex.HResult;
                }
            }
        }

        /// <summary>
        /// Calls <see cref="ShellFolder.EnumItems(ShellItemTypes)"/> or <see
        /// cref="IShellItemEnumerator.EnumItems(ShellItemEnumerationOptions)" />.
        /// </summary>
        /// <remarks>
        /// If the <paramref name="folder"/> derived type implements <see cref="IShellItemEnumerator"/> then that
        /// method is called, otherwise <see cref="ShellFolder.EnumItems(ShellItemTypes)"/>.
        /// </remarks>
        public static IEnumerable<ShellItem> EnumerateItems(ShellFolder folder, ShellItemEnumerationOptions options)
        {
            if (folder == null)
                throw new ArgumentNullException(nameof(folder));
            if (options == null)
                throw new ArgumentNullException(nameof(options));

            // The enumerator interface is preferred and receives the full options including Hwnd;
            // otherwise EnumItems only sees the item types.
            IShellItemEnumerator se = folder as IShellItemEnumerator;
            if (se != null)
                return se.EnumItems(options);

            return folder.EnumItems(options.Types);
        }

        /// <summary>
        /// Starts an enumeration: the enumerator is stored under the cookie, and the enum-next
        /// handler and the Reset and Skip commands then advance that same enumerator.
        /// </summary>
        private void IpcServer_FolderEnumInit(object sender, IpcServerFolderEnumInitEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            ShellFolder f = this.GetFolder(e.IdList);
            if (f != null)
            {
                // GetEnumerator does not move the enumerator yet, so no item is produced until the
                // first enum-next request.
                IEnumerator<ShellItem> ie = EnumerateItems(f, new ShellItemEnumerationOptions {
                    Hwnd = e.Hwnd,
                    Types = e.Options
                })?.GetEnumerator();

                // A null enumerable leaves HResult as the proxy sent it, so the enumeration fails
                // to start.
                if (ie != null)
                {
                    IpcCookie.AssociateShellItemEnumerator(e.Cookie, e.ClientProcessId, ie);
                    e.HResult = 0;
                }
            }
        }

        private void IpcServer_FolderEnumNext(object sender, IpcServerFolderEnumNextEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            // Finds the enumerator stored by the enum-init handler; an unknown cookie leaves
            // HResult unchanged.
            IEnumerator<ShellItem> ie = IpcCookie.GetShellItemIEnumerator(e.Cookie, e.ClientProcessId);
            if (ie != null)
            {
                // One item is the common request, so it is handled without building a list.
                if (e.RequestedCount == 1)
                {
                    if (ie.MoveNext())
                    {
                        ShellItem item = ie.Current;
                        // A null item aborts the request with an exception rather than sending an
                        // empty id.
                        if (item == null)
                            throw new ZenteVanCoreException(
                                "SHB0003: Shell folder enumerator cannot return a null ShellItem instance.");

                        e.ChildIds = new ShellItemId[]
                        {
                            item.Id
                        };

                        // Enumerated items are cached so later display-name, attribute and
                        // property requests for the same id lists are served from the cache.
                        this.AddToCache(item);
                    }
                }
                else
                {
                    List<ShellItemId> iids = new List<ShellItemId>();
                    // Stops early when the enumerator ends; for example 10 requested with 3 left
                    // sends 3 ids.
                    for (int i = 0; i < e.RequestedCount; i++)
                    {
                        if (!ie.MoveNext())
                            break;

                        ShellItem item = ie.Current;
                        if (item == null)
                            throw new ZenteVanCoreException(
                                "SHB0003: Shell folder enumerator cannot return a null ShellItem instance.");

                        iids.Add(item.Id);

                        this.AddToCache(item);
                    }

                    // When nothing was fetched, ChildIds is left unset.
                    if (iids.Count > 0)
                        e.ChildIds = iids.ToArray();
                }

                // S_OK when FetchedCount equals RequestedCount and S_FALSE (1) otherwise, which is
                // how the end of the enumeration is signalled.
                e.HResult = e.FetchedCount == e.RequestedCount ? 0 : 1;
            }
        }

        /// <summary>
        /// Parses a display name relative to the requested folder: ParseItem is tried first, then
        /// TryParseItem with the bind context.
        /// </summary>
        private void IpcServer_FolderParseDisplayName(object sender, IpcServerFolderParseDisplayNameEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            ShellFolder f = this.GetFolder(e.IdList);
            if (f != null)
            {
                ShellItem item = f.ParseItem(e.DisplayName, out ShellItemIdList pidl);
                if (item != null)
                {
                    // Eaten counts the whole name minus a trailing separator, so for example
                    // "docs\" and "docs" both report 4.
                    e.RelativeIdList = pidl;
                    // A trailing directory separator is not counted as eaten
                    if (e.DisplayName != null && e.DisplayName.Length > 0
                                              && e.DisplayName[e.DisplayName.Length - 1] == Path.DirectorySeparatorChar)
                        e.Eaten = e.DisplayName.Length - 1;
                    else
                        e.Eaten = e.DisplayName.Length;

                    // Attributes come from the parsed item itself, not from the folder.
                    e.Attributes = item.Attributes;
                    e.HResult = 0; // S_OK
                    return;
                }

                // The fallback reports its own eaten count and attributes instead of the values
                // computed above.
                if (f.TryParseItem(e.BindContext, e.DisplayName, out int okChars, out SFGAO sfgao, out pidl))
                {
                    e.RelativeIdList = pidl;
                    e.Eaten = okChars;
                    e.Attributes = sfgao;
                    e.HResult = 0; // S_OK
                }
                else
                {
                    this.LogNotFound(e.IdList);
                    e.HResult = unchecked((int)0x80070002); // ERROR_FILE_NOT_FOUND
                }

            }
            else
                e.HResult = unchecked((int)0x80070003);  // ERROR_PATH_NOT_FOUND
        }

        /// <summary>
        /// Occurs when two shell items need to be compared for equality.
        /// </summary>
        /// <param name="idList1">The 1st item to compare.</param>
        /// <param name="idList2">The 2nd item to compare.</param>
        /// <param name="options">The comparison options.</param>
        /// <param name="value">The result.</param>
        /// <returns><see langword="true"/> if comparison was performed, otherwise <see langword="false"/>.
        /// </returns>
        protected virtual bool TryCompareIdLists(ShellItemIdList idList1, ShellItemIdList idList2, SHCIDS options,
            out CompareIdReturnValue value)
        {
            // The base declines, so the compare handler falls back to comparing resolved items.
            value = CompareIdReturnValue.Unspecified;
            return false;
        }


        /// <summary>
        /// Orders two id lists for the shell: S_OK for equal, 1 for left after right, and the code
        /// below for left before right.
        /// </summary>
        private void IpcServer_ItemCompare(object sender, IpcServerItemCompareEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            // The overridable comparison runs first; once it returns true its answer is final, and
            // an Unspecified value returns without setting HResult.
            if (this.TryCompareIdLists(e.IdList1, e.IdList2, e.Options, out var cr))
            {
                switch (cr)
                {
                case CompareIdReturnValue.LeftEqualsRight:
                    e.HResult = 0;//S_OK
                    return;
                case CompareIdReturnValue.LeftFollowsRight:
                    e.HResult = 1;
                    return;
                case CompareIdReturnValue.LeftPrecedesRight:
                    e.HResult = unchecked((int)0x0000FFFF); // -1
                    return;
                }
                return;
            }

            // Both lists are resolved to items; if either is missing or TryCompare declines,
            // HResult keeps the value the proxy sent.
            ShellItem item1 = this.GetItem(e.IdList1);
            ShellItem item2 = this.GetItem(e.IdList2);
            if (item1 != null && item2 != null && item1.TryCompare(item2, e.Options, out cr))
            {
                switch (cr)
                {
                case CompareIdReturnValue.LeftEqualsRight:
                    e.HResult = 0;//S_OK
                    return;
                case CompareIdReturnValue.LeftFollowsRight:
                    e.HResult = 1;
                    return;
                case CompareIdReturnValue.LeftPrecedesRight:
                    e.HResult = unchecked((int)0x0000FFFF); // -1
                    return;
                }
            }
        }

        private void IpcServer_ItemGetAttributes(object sender, IpcServerItemGetAttributesEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            ShellItem item = this.GetItem(e.IdList);
            if (item != null)
            {
                // The item's full attribute set is returned; the requested mask is only logged,
                // not applied.
                e.Attributes = item.Attributes;

                this.LogInfo("item: '" + item.FullDisplayName + "' Mask: " + e.AttributesMask.ToString()
                             + " Attributes: " + e.Attributes.ToString(), nameof(IpcServer_ItemGetAttributes));
                e.HResult = 0; // S_OK
            }
            else
            {
                this.LogInfo("No item. Mask: " + e.AttributesMask + " Attributes: " + e.Attributes,
                        nameof(IpcServer_ItemGetAttributes));

                // No object exists for the list, so the parent folder is asked about the child
                // through its relative id list.
                ShellItemIdList parent = e.IdList.Parent;
                if (parent != null)
                {
                    ShellFolder f = this.GetFolder(parent);
                    if (f != null)
                    {
                        ShellItemIdList child = e.IdList.RelativeFromParent;
                        if (child != null && f.TryGetAttributes(child, out SFGAO sfgao))
                        {
                            e.Attributes = sfgao;
                            e.HResult = 0; // S_OK
                        }
                        else
                        {
                            e.HResult = unchecked((int)0x80070002); // ERROR_FILE_NOT_FOUND
                            this.LogNotFound(e.IdList, hr: e.HResult);
                        }
                    }
                    else
                    {
                        e.HResult = unchecked((int)0x80070003); // ERROR_PATH_NOT_FOUND
                        this.LogNotFound(e.IdList, hr: e.HResult);
                    }
                }
                else
                {
                    // A list with no parent is logged without changing HResult.
                    this.LogNotFound(e.IdList);
                }
            }
        }

        private void IpcServer_ItemGetDisplayName(object sender, IpcServerItemGetDisplayNameEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            ShellItem item = this.GetItem(e.IdList);
            if (item != null)
            {
                // FORPARSING without INFOLDER asks for a name usable from outside the folder:
                // FullDisplayName when FORADDRESSBAR is also set, FullParsingName otherwise.
                if (e.DesignName.HasFlag(SHGDNF.SHGDN_FORPARSING) && !e.DesignName.HasFlag(SHGDNF.SHGDN_INFOLDER))
                {
                    if (e.DesignName.HasFlag(SHGDNF.SHGDN_FORADDRESSBAR))
                        e.Name = item.FullDisplayName;
                    else
                        e.Name = item.FullParsingName;
                }
                else if (e.DesignName.HasFlag(SHGDNF.SHGDN_FORPARSING))
                {
                    // In-folder parsing names are relative to the parent folder.
                    e.Name = item.ParsingName;
                }
                else
                {
                    e.Name = item.DisplayName;
                }

                e.HResult = 0; // S_OK
                return;
            }

            // No object exists for the list, so the parent folder is asked for the child's name.
            ShellItemIdList parent = e.IdList.Parent;
            if (parent != null)
            {
                ShellFolder f = this.GetFolder(parent);
                if (f != null)
                {
                    ShellItemIdList child = e.IdList.RelativeFromParent;
                    if (child != null)
                    {
                        // The flag-aware overload is tried first and its answer is used unchanged.
                        if (f.TryGetDisplayName(child, e.DesignName, out string name))
                        {
                            e.Name = name;
                            e.HResult = 0; // S_OK
                            return;
                        }

                        // The flagless overload gives a short name, which is joined onto the
                        // folder's full display or parsing name by the same flag rules as above.
                        if (f.TryGetDisplayName(child, out name))
                        {
                            if (e.DesignName.HasFlag(SHGDNF.SHGDN_FORPARSING) && !e.DesignName.HasFlag(SHGDNF.SHGDN_INFOLDER))
                            {
                                if (e.DesignName.HasFlag(SHGDNF.SHGDN_FORADDRESSBAR))
                                    e.Name = IOUtilities.PathCombineNoCheck(f.FullDisplayName, name);
                                else
                                    e.Name = IOUtilities.PathCombineNoCheck(f.FullParsingName, name);
                            }
                            else
                            {
                                e.Name = name;
                            }

                            e.HResult = 0; // S_OK
                            return;
                        }
                    }

                    e.HResult = unchecked((int)0x80070002); // ERROR_FILE_NOT_FOUND
                    this.LogNotFound(e.IdList, hr: e.HResult);
                }
                else
                {
                    e.HResult = unchecked((int)0x80070003); // ERROR_PATH_NOT_FOUND
                    this.LogNotFound(e.IdList, hr: e.HResult);
                }
            }
            else
            {
                this.LogNotFound(e.IdList);
            }
        }

        /// <summary>
        /// Dispatches the proxy's dictionary commands to the handlers below, passing the resolved
        /// item and the command's input and output dictionaries.
        /// </summary>
        private void IpcServer_DictionaryCommand(object sender, IpcServerDictionaryCommandEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            ShellItem item = this.GetItem(e.IdList);
            // When an id list is sent but does not resolve, every command stops here; the
            // per-command null checks below therefore only act when no id list was sent at all.
            if (item == null && e.IdList != null)
            {
                this.LogNotFound(e.IdList);
                return;
            }

            switch (e.Command)
            {
            // Context-menu commands accept a null item; their handlers then fall back to a folder
            // taken from the input or the selection.
            case IcpServerDictionaryCommand.QueryContextMenu:
                this.OnQueryContextMenu(e, item);
                break;

            case IcpServerDictionaryCommand.MergeContextMenu:
                this.OnMergeContextMenu(e, item);
                break;

            case IcpServerDictionaryCommand.MergeMenu:
                if (item == null)
                {
                    this.LogNotFound(e.IdList);
                    return;
                }
                this.OnMergeMenu(e, item);
                break;

            case IcpServerDictionaryCommand.UnmergeMenu:
                if (item == null)
                {
                    this.LogNotFound(e.IdList);
                    return;
                }
                this.OnUnmergeMenu(e, item);
                break;

            case IcpServerDictionaryCommand.InvokeCommand:
                this.OnInvokeCommand(e, item);
                break;

            case IcpServerDictionaryCommand.MapCommandName:
                if (item == null)
                {
                    this.LogNotFound(e.IdList);
                    return;
                }
                this.OnMapCommandName(e, item);
                break;

            case IcpServerDictionaryCommand.ModifyContextMenuFlags:
                this.OnModifyContextMenuFlags(e, item);
                break;

            case IcpServerDictionaryCommand.GetVerb:
                this.OnGetVerb(e);
                break;

            case IcpServerDictionaryCommand.RemoveItem:
                if (item == null)
                {
                    this.LogNotFound(e.IdList);
                    return;
                }
                this.OnRemoveItem(e, item);
                // The static flag decides whether the file system path is reported after remove,
                // recycle, rename and move.
                if (ShellFolderServer._reportFileSystemPathToProxy)
                    AddFileSystemInfo(e, item);
                break;

            case IcpServerDictionaryCommand.RecycleItem:
                if (item == null)
                {
                    this.LogNotFound(e.IdList);
                    return;
                }
                this.OnRecycleItem(e, item);
                if (ShellFolderServer._reportFileSystemPathToProxy)
                    AddFileSystemInfo(e, item);
                break;

            case IcpServerDictionaryCommand.SetNameOf:
                if (item == null)
                {
                    this.LogNotFound(e.IdList);
                    return;
                }
                this.OnSetNameOf(e, item);
                // Unlike the other operations, SetNameOf reports the file system path regardless
                // of the static flag.
                AddFileSystemInfo(e, item);
                break;

            case IcpServerDictionaryCommand.RenameItem:
                if (item == null)
                {
                    this.LogNotFound(e.IdList);
                    return;
                }
                this.OnRenameItem(e, item);
                if (ShellFolderServer._reportFileSystemPathToProxy)
                    AddFileSystemInfo(e, item);
                break;

            case IcpServerDictionaryCommand.MoveItem:
                if (item == null)
                {
                    this.LogNotFound(e.IdList);
                    return;
                }
                this.OnMoveItem(e, item);
                if (ShellFolderServer._reportFileSystemPathToProxy)
                    AddFileSystemInfo(e, item);
                break;

            case IcpServerDictionaryCommand.QueryStatus:
                // Folder-only commands do nothing when the item is not a ShellFolder, leaving
                // HResult as the proxy sent it.
                if (item is ShellFolder f1)
                    this.OnQueryStatus(e, f1);
                break;

            case IcpServerDictionaryCommand.Exec:
                if (item is ShellFolder f2)
                    this.OnExec(e, f2);
                break;

            case IcpServerDictionaryCommand.ApplyPropertiesToItemGet:
                if (item == null)
                {
                    this.LogNotFound(e.IdList);
                    return;
                }
                this.OnApplyPropertiesToItemGet(e, item);
                AddFileSystemInfo(e, item);
                break;

            case IcpServerDictionaryCommand.ApplyPropertiesToItemSet:
                if (item == null)
                {
                    this.LogNotFound(e.IdList);
                    return;
                }
                this.OnApplyPropertiesToItemSet(e, item);
                AddFileSystemInfo(e, item);
                break;

            case IcpServerDictionaryCommand.GetInfoBar:
                if (item is ShellFolder f3)
                    this.OnGetInfoBar(e, f3);
                break;

            case IcpServerDictionaryCommand.GetInfoBarMenu:
                if (item is ShellFolder f4)
                    this.OnGetInfoBarMenu(e, f4);
                break;

            case IcpServerDictionaryCommand.HandleInfoBarMenu:
                if (item is ShellFolder f5)
                    this.HandleInfoBarMenu(e, f5);
                break;

            case IcpServerDictionaryCommand.Refresh:
                if (item is ShellFolder f6)
                {
                    // The input is wrapped in a read-only dictionary for the folder's refresh
                    // handler; S_OK is reported even when the item is not a folder.
                    DictionaryEventArgs a = new DictionaryEventArgs(e.Input.ToReadOnlyManagedDictionary(), false);
                    this.OnRefreshEvent(f6, a);
                }
                e.HResult = 0;
                break;

            case IcpServerDictionaryCommand.FileDialogEvent:
                if (item is ShellFolder f7)
                    this.OnFileDialogEvent(e, f7);
                break;

            case IcpServerDictionaryCommand.GetFolderSettings:
                if (item is ShellFolder f8)
                    this.OnGetFolderSettings(e, f8);
                break;

            case IcpServerDictionaryCommand.ManageColumns:
                if (item is ShellFolder f9)
                    this.OnManageColumns(e, f9);
                break;

            case IcpServerDictionaryCommand.GetUri:
                if (item is ShellFolder f10)
                    this.OnGetUri(e, f10);
                break;

            case IcpServerDictionaryCommand.GetCustomColumnDetailsOf:
                if (item is ShellFolder f11)
                    this.OnGetDynamicColumnDetails(e, f11);
                break;

            case IcpServerDictionaryCommand.SelectAndEditItem:
                if (item is ShellFolder f12)
                    this.OnSelectAndEditItem(e, f12);
                break;

            case IcpServerDictionaryCommand.GetDataObject:
                if (item is ShellFolder f13)
                    this.OnGetDataObject(e, f13);
                break;

            case IcpServerDictionaryCommand.DragDropGetParams:
                if (item is ShellFolder f14)
                    this.OnDragDropGetParams(e, f14);
                break;

            case IcpServerDictionaryCommand.GetMaxLength:
                if (item is ShellFolder f15)
                    this.OnNameGetMaxLength(e, f15);
                break;

            case IcpServerDictionaryCommand.GetFileDialogProperties:
                if (item is ShellFolder f16)
                    this.OnGetFileDialogProperties(e, f16);
                break;
            case IcpServerDictionaryCommand.GetValidCharacters:
                if (item is ShellFolder f17)
                    this.OnGetNameValidCharacters(e, f17);
                break;

            case IcpServerDictionaryCommand.DataObjectEnumFormatEtc:
                {
                    // Data-object commands find their OnDemandDataObject by the "IpcCookie" input
                    // rather than by the item, and do nothing when it is gone.
                    OnDemandDataObject d = GetOnDemandDataObject(e);
                    d?.OnDataObjectEnumFormatEtc(e);
                }
                break;
            case IcpServerDictionaryCommand.DataObjectGetData:
                {
                    OnDemandDataObject d = GetOnDemandDataObject(e);
                    d?.OnDataObjectGetData(e);
                }
                break;
            case IcpServerDictionaryCommand.DataObjectQueryData:
                {
                    OnDemandDataObject d = GetOnDemandDataObject(e);
                    d?.OnDataObjectQueryData(e);
                }
                break;
            case IcpServerDictionaryCommand.DataObjectSetData:
                {
                    OnDemandDataObject d = GetOnDemandDataObject(e);
                    d?.OnDataObjectSetData(e);
                }
                break;

            case IcpServerDictionaryCommand.DragEnter:
                // Drag-and-drop commands go through one builder that maps each command to its
                // event type.
                this.OnDragDropTargetEvent(DragDropTargetEventType.DragEnter, e, item);
                break;

            case IcpServerDictionaryCommand.DragLeave:
                this.OnDragDropTargetEvent(DragDropTargetEventType.DragLeave, e, item);
                break;

            case IcpServerDictionaryCommand.DragOver:
                this.OnDragDropTargetEvent(DragDropTargetEventType.DragOver, e, item);
                break;

            case IcpServerDictionaryCommand.Drop:
                this.OnDragDropTargetEvent(DragDropTargetEventType.DragDrop, e, item);
                break;

            case IcpServerDictionaryCommand.DidDragDrop:
                this.OnDragDropTargetEvent(DragDropTargetEventType.Prepare, e, item);
                break;

            case IcpServerDictionaryCommand.BeginDragDrop:
                this.OnDragDropTargetEvent(DragDropTargetEventType.Begin, e, item);
                break;
            }
        }

        private static OnDemandDataObject GetOnDemandDataObject(IpcServerDictionaryCommandEventArgs e)
        {
            // Looks up the on-demand data object registered under the "IpcCookie" input value.
            return IpcCookie.GetOnDemandDataObject(e.Input.GetValue<long>("IpcCookie"), true);
        }

        private static void AddFileSystemInfo(IpcServerDictionaryCommandEventArgs e, ShellItem item)
        {
            // Items without a file system path add nothing to the output.
            string fsp = item.FileSystemPath;
            if (fsp == null)
                return;

            e.Output.SetValue("FileSystemPath", fsp);
        }

        private void OnRefreshEvent(ShellFolder folder, EventArgs e)
        {
            // Refresh is delivered to the folder with this server as sender.
            folder.OnRefresh(this, e);
        }

        protected virtual void OnDragDropTarget(DragDropTargetEventArgs e)
        {
            // The base forwards the event to its target item; overrides may handle it before or
            // instead of the item.
            e?.Item?.OnDragDropTarget(e);
        }

        /// <summary>
        /// Converts a drag-and-drop dictionary command into DragDropTargetEventArgs, calls
        /// OnDragDropTarget and writes the handler's effect, HRESULT and any added formats back.
        /// </summary>
        private void OnDragDropTargetEvent(DragDropTargetEventType type, IpcServerDictionaryCommandEventArgs e,
            ShellItem item)
        {
            DragDropTargetEventArgs dte = new DragDropTargetEventArgs(type, item);
            dte.Cookie = e.ContextCookie;
            dte.StreamsAreRealized = e.Input.GetValue<bool>("StreamsAreRealized");
            // The BufferSize default applies when the proxy did not send the key.
            dte.BufferSize = e.Input.GetValue<int>("BufferSize", 1040384);

            // DragLeave carries no window, key state, position or data, so only the cookie and
            // buffer settings are filled for it.
            if (type != DragDropTargetEventType.DragLeave)
            {
                dte.Hwnd = e.Input.GetValue<IntPtr>("Hwnd");
                dte.KeyState = e.Input.GetValue<int>("KeyState");
                dte.X = e.Input.GetValue<int>("X");
                dte.Y = e.Input.GetValue<int>("Y");
                dte.AllowedEffect = e.Input.GetValue<DragDropEffects>("Effect", DragDropEffects.All);

                // An on-demand data object, when registered, supplies the formats; otherwise the
                // formats are rebuilt from the "Formats" list in the input.
                OnDemandDataObject odd = GetOnDemandDataObject(e);
                if (odd != null)
                {
                    dte.OnDemandDataObject = odd;
                    foreach (OnDemandDataFormat df in odd.AllFormats)
                    {
                        ShellDataObjectFormat sf = new ShellDataObjectFormat(df);
                        dte.DataObject.Add(sf);
                    }
                }
                else
                {
                    object[] formats = e.Input.GetValue<object[]>("Formats");
                    if (formats != null)
                    {
                        foreach (var format in formats)
                        {
                            using (var dic = IpcDictionary.FromValue(format))
                            {
                                if (dic == null)
                                    continue;
                                ShellDataObjectFormat sf = new ShellDataObjectFormat();
                                sf.Format = dic.GetValue<int>("Format");
                                sf.Name = dic.GetValue<string>("Name");
                                // A format without a name takes its numeric id as its name, so
                                // format 15 is named "15".
                                if (String.IsNullOrWhiteSpace(sf.Name))
                                    sf.Name = sf.Format.ToString();
                                sf.Data = dic.GetValue<byte[]>("Data");
                                // Without a single "Data" blob, numbered keys "Data0", "Data1" and
                                // so on are read until the first missing one; for example Data0
                                // and Data1 present with Data2 absent gives two blobs.
                                if (sf.Data == null)
                                {
                                    List<byte[]> file = new List<byte[]>();
                                    for (;;)
                                    {
                                        byte[] df = dic.GetValue<byte[]>("Data" + file.Count, null);
                                        if (df == null)
                                            break;
                                        file.Add(df);
                                    }
                                    if (file.Count > 0)
                                        sf._convertedDatas = file;
                                }
                                // File names are read the same way from "File0", "File1" and
                                // onwards, but only when no data blob was found.
                                if (sf.Data == null && sf._convertedDatas == null)
                                {
                                    List<string> file = new List<string>();
                                    for (;;)
                                    {
                                        string df = dic.GetValue<string>("File" + file.Count, null);
                                        if (df == null)
                                            break;
                                        file.Add(df);
                                    }
                                    if (file.Count > 0)
                                        sf._convertedFiles = file;
                                }
                                dte.DataObject.Add(sf);
                            }
                        }
                    }
                }
            }

            this.OnDragDropTarget(dte);
            // The handler's HResult is reported even if it did not change the effect.
            e.HResult = dte.HResult;
            // DragLeave has no effect to report, matching the inputs skipped above.
            if (type != DragDropTargetEventType.DragLeave)
            {
                e.Output.SetValue("Effect", dte.Effect);
            }

            // Formats added by the handler are returned only for Begin, Prepare and DragEnter.
            switch (type)
            {
            case DragDropTargetEventType.Begin:
            case DragDropTargetEventType.Prepare:
            case DragDropTargetEventType.DragEnter:
                if (dte._formats.Count > 0)
                {
                    List<object> formats = new List<object>();
                    foreach (var df in dte._formats)
                    {
                        IpcDictionary dic = new IpcDictionary();
                        dic.SetValue("Format", df.Key);
                        dic.SetValue("Data", df.Value);
                        formats.Add(dic);
                    }
                    e.Output.SetValue("Formats", formats);
                }
                break;
            }

        }

        private void OnSetNameOf(IpcServerDictionaryCommandEventArgs e, ShellItem item)
        {
            // SetNameOf, like the other item operations below, is carried out by the parent
            // folder's OnOperate.
            ShellOperationEventArgs args = new ShellOperationEventArgs();
            args.Item = item;
            args.Operation = ShellOperation.SetNameOf;
            args.DesignName = e.Input.GetValue<SHGDNF>("Flags", SHGDNF.SHGDN_NORMAL);
            args.HwndOwner = e.Input.GetValue<IntPtr>("Hwnd");
            args.NewName = e.Input.GetValue<string>("Name");
            item.Parent.OnOperate(args);
            e.HResult = args.HResult;
            if (args.NewIdList != null)
            {
                // Only the last id of the new list goes back, packed as a one-level relative id
                // list, unlike rename and move which return the whole list.
                ShellItemId last = args.NewIdList.Last;
                if (last != null)
                    e.Output.SetValue("Pidl", new ShellItemIdList(new[] { last }).Data);
            }
        }

        private void OnRemoveItem(IpcServerDictionaryCommandEventArgs e, ShellItem item)
        {
            ShellOperationEventArgs args = new ShellOperationEventArgs();
            // Remove reads its transfer flags, TSF_NORMAL when absent, and returns only the
            // handler's HRESULT.
            args.Operation = ShellOperation.RemoveItem;
            args.Flags = e.Input.GetValue<TRANSFER_SOURCE_FLAGS>("Flags",
                TRANSFER_SOURCE_FLAGS.TSF_NORMAL);
            args.Item = item;
            item.Parent.OnOperate(args);
            e.HResult = args.HResult;
        }

        private void OnRenameItem(IpcServerDictionaryCommandEventArgs e, ShellItem item)
        {
            ShellOperationEventArgs args = new ShellOperationEventArgs();
            args.Operation = ShellOperation.RenameItem;
            args.Flags = e.Input.GetValue<TRANSFER_SOURCE_FLAGS>("Flags",
                TRANSFER_SOURCE_FLAGS.TSF_NORMAL);
            args.NewName = e.Input.GetValue<string>("Name");
            args.Item = item;
            // A rename that produces a new id list returns its full data under "Pidl".
            item.Parent.OnOperate(args);
            if (args.NewIdList != null)
                e.Output.SetValue("Pidl", args.NewIdList.Data);

            e.HResult = args.HResult;
        }

        private void OnMoveItem(IpcServerDictionaryCommandEventArgs e, ShellItem item)
        {
            ShellOperationEventArgs args = new ShellOperationEventArgs();
            args.Operation = ShellOperation.MoveItem;
            args.Flags = e.Input.GetValue<TRANSFER_SOURCE_FLAGS>("Flags",
                TRANSFER_SOURCE_FLAGS.TSF_NORMAL);
            args.NewName = e.Input.GetValue<string>("Name");
            args.Item = item;
            // An optional destination folder is read from the "Parent" bytes; an empty array
            // leaves ParentIdList unset.
            byte[] p = e.Input.GetValue<byte[]>("Parent");
            if (p != null && p.Length > 0)
                args.ParentIdList = new ShellItemIdList(p);
            item.Parent.OnOperate(args);
            if (args.NewIdList != null)
                e.Output.SetValue("Pidl", args.NewIdList.Data);

            e.HResult = args.HResult;
        }

        /// <summary>
        /// Answers which commands a folder supports: each id is pre-marked not supported and the
        /// folder's handler adjusts the flags.
        /// </summary>
        private void OnQueryStatus(IpcServerDictionaryCommandEventArgs e, ShellFolder folder)
        {
            CommandQueryStatusEventArgs args = new CommandQueryStatusEventArgs();
            args.Folder = folder;
            args.Group = e.Input.GetValue<Guid>("CommandGroup");
            if (e.Input.ContainsKey("CommandTextType"))
            {
                args.RequiredCommandTextType = (OLECMDTEXTF)e.Input.GetValue<OLECMDTEXTF>(
                    "CommandTextType");
            }
            int i = 0;
            for (;;)
            {
                // Ids are read from consecutive keys "CommandId0", "CommandId1" and so on, so a
                // gap ends the list; two keys give two ids and two flags.
                string key = "CommandId" + i.ToString();
                if (!e.Input.ContainsKey(key))
                    break;

                args._identifiers.Add(e.Input.GetValue<int>(key));
                // Unsupported is the default, so a handler only has to change the flags of
                // commands it supports.
                args._flags.Add(OLECMDF.OLECMDF_NOTSUPPORTED);
                ++i;
            }
            folder.OnCommandQueryStatus(this, args);
            // Flags and text are sent only when the handler reports success.
            if (args.HResult >= 0)
            {
                for (i = 0; i < args.Flags.Count; i++)
                {
                    e.Output.SetValue("CommandType" + i.ToString(), args.Flags[i]);
                }

                if (args.CommandText.Nullify() != null)
                {
                    e.Output.SetValue("CommandText", args.CommandText);
                    // A text type of NONE is sent as NAME.
                    OLECMDTEXTF tft = args.CommandTextType != OLECMDTEXTF.OLECMDTEXTF_NONE ?
                        args.CommandTextType : OLECMDTEXTF.OLECMDTEXTF_NAME;
                    e.Output.SetValue("CommandTextType", tft);
                }
            }
            e.HResult = args.HResult;
        }

        /// <summary>
        /// Answers a batch of property reads: each input key that parses as a property key gets the
        /// item's value, and other keys are ignored.
        /// </summary>
        private void OnApplyPropertiesToItemGet(IpcServerDictionaryCommandEventArgs e, ShellItem item)
        {
            foreach (string sv in e.Input.Keys)
            {
                PropertyKey? pk = PropertyKey.FromString(sv, false);
                if (pk != null)
                {
                    if (item.TryGetPropertyValue(pk.Value, out object v))
                    {
                        e.Output[sv] = v;
                    }
                    else
                    {
                        // A key the item has no value for is sent back as null, so the proxy still
                        // gets an entry for every property key it asked about.
                        e.Output[sv] = null;
                    }
                }
            }
            e.HResult = 0; // S_OK
        }

        /// <summary>
        /// Applies a batch of property writes through the parent folder's SetProperties operation.
        /// </summary>
        private void OnApplyPropertiesToItemSet(IpcServerDictionaryCommandEventArgs e, ShellItem item)
        {
            ShellOperationEventArgs args = new ShellOperationEventArgs();
            args.Operation = ShellOperation.SetProperties;
            args.Item = item;
            // Input keys that do not parse as property keys are skipped; later duplicates of the
            // same key overwrite earlier ones.
            foreach (var kv in e.Input)
            {
                PropertyKey? pk = PropertyKey.FromString(kv.Key, false);
                if (pk.HasValue)
                {
                    args._propertyValues[pk.Value] = kv.Value;
                }
            }
            item.Parent.OnOperate(args);
            if (args.NewIdList != null)
            {
                e.Output.SetValue("Pidl", args.NewIdList.Data);
            }
            e.HResult = args.HResult;
        }

        /// <summary>
        /// Executes a folder command from the proxy's id, group, options and caller details, then
        /// returns the handler's output and HRESULT.
        /// </summary>
        private void OnExec(IpcServerDictionaryCommandEventArgs e, ShellFolder folder)
        {
            CommandExecEventArgs args = new CommandExecEventArgs();
            args.Folder = folder;
            args.Group = e.Input.GetValue<Guid>("CommandGroup");
            args.Options = e.Input.GetValue<OLECMDEXECOPT>("CommandOptions",
                OLECMDEXECOPT.OLECMDEXECOPT_DODEFAULT);
            args.Id = e.Input.GetValue<int>("CommandId");
            args.AuthNLevel = e.Input.GetValue<int>("AuthnLevel");
            args.AuthNSvc = e.Input.GetValue<int>("AuthnSvc");
            args.AuthZSvc = e.Input.GetValue<int>("AuthzSvc");
            args.CallerPrincipalName = e.Input.GetNullifiedValue("PrincipalName");
            args.CallerProcessId = e.Input.GetValue<int>("CallerProcessId");
            if (e.Input.TryGetValue("CommandInput", out object val))
            {
                // A dictionary input is converted to a managed dictionary; any other value is
                // passed as is.
                var valDic = IpcDictionary.FromValue(val);
                if (valDic != null)
                {
                    args.Input = valDic.ToManagedDictionary();
                }
                else
                {
                    args.Input = val;
                }
            }
            folder.OnCommandExec(this, args);
            // Output is sent only when the handler succeeded and assigned Output; dictionaries are
            // serialized first.
            if (args.HResult >= 0 && args._outputSet)
            {
                object val2;
                if (args.Output is IDictionary)
                {
                    val2 = IpcDictionary.FromValue(args.Output).Serialize();
                }
                else
                {
                    val2 = args.Output;
                }
                e.Output.SetValue("CommandOutput", val2);
            }
            e.HResult = args.HResult;
        }

        private void OnGetInfoBar(IpcServerDictionaryCommandEventArgs e, ShellFolder folder)
        {
            InformationBar ib = folder.GetInformationBar();
            // An info bar needs a non-empty Guid and a non-blank message; otherwise HResult is
            // left unchanged.
            if (ib != null && ib.Guid != Guid.Empty && !String.IsNullOrWhiteSpace(ib.Message))
            {
                e.Output.SetValue("Guid", ib.Guid);
                e.Output.SetValue("Message", ib.Message.Trim());
                e.HResult = 0; // S_OK
            }
        }

        private void OnGetInfoBarMenu(IpcServerDictionaryCommandEventArgs e, ShellFolder folder)
        {
            // The proxy sends back the bar's guid and message so the folder can build a menu for
            // that bar.
            Guid guid = e.Input.GetValue<Guid>("Guid");
            string message = e.Input.GetValue<string>("Message");
            InformationBar.RoInformationBar ribar = new InformationBar.RoInformationBar(guid, message);
            ShellMenu menu = new ShellMenu(this, ShellMenuMergeType.InformationBar);
            folder.CreateInformationBarMenu(ribar, menu);
            // S_OK is reported only when the folder added at least one menu item.
            if (menu.Items.Count > 0)
            {
                e.Output.SetValue("Items", menu.Items);
                e.HResult = 0; // S_OK
            }
        }

        /// <summary>
        /// Builds a data object for the selection: an on-demand data object takes precedence,
        /// otherwise the folder may list id lists and formats for a default one.
        /// </summary>
        private void OnGetDataObject(IpcServerDictionaryCommandEventArgs e, ShellFolder folder)
        {
            List<ShellItem> items = this.GetDataObjects(e);
            IntPtr hwnd = e.Input.GetValue<IntPtr>("Hwnd");

            GetOnDemandDataObjectEventArgs ddo = new GetOnDemandDataObjectEventArgs(folder, items, hwnd);
            folder.OnGetOnDemandDataObjectEvent(this, ddo);
            OnDemandDataObject data = ddo.DataObject;
            if (data != null)
            {
                data.Folder = folder;
                data.Items = items;
                data.Hwnd = hwnd;
                // Unless disabled, CF_HDROP and the shell id list format are added to the
                // on-demand data object.
                if (data.AddDefaultFormats)
                {
                    data.AddFormat(OnDemandDataFormat.CF_HDROP);
                    data.AddFormat(OnDemandDataFormat.CFSTR_SHELLIDLIST);
                }

                // The cookie lets the later data-object commands find this object.
                e.Output.SetValue("IpcCookie", data._ipcCookie);
                e.HResult = 0;
                return;
            }
            else
            {
                GetDataObjectEventArgs gdoe = new GetDataObjectEventArgs(folder, items, hwnd);
                folder.OnGetDataObjectEvent(this, gdoe);

                // E_NOINTERFACE tells the proxy not to fall back to its default data object.
                if (gdoe.DontUseDefaultDataObjects)
                {
                    e.HResult = unchecked((int)0x80004002); //E_NOINTERFACE
                    return;
                }

                // The parent of the first listed data object is sent as the folder for all of
                // them; entries without a relative id list are left out.
                if (gdoe.DataObjects.Count > 0
                    && gdoe.DataObjects[0].Parent != null)
                {
                    e.Output.SetValue("DataObjectsFolder", gdoe.DataObjects[0].Parent.Data);

                    e.Output.SetValue("DataObjects",
                        gdoe.DataObjects.Where(o => o.RelativeFromParent != null)
                            .Select(o => o.RelativeFromParent.Data));

                    e.HResult = 0;

                    if (gdoe.Formats.Count > 0)
                    {
                        List<object> formats = new List<object>();
                        foreach (var df in gdoe.Formats)
                        {
                            IpcDictionary dic = new IpcDictionary();
                            dic.SetValue("Format", df.Key);
                            dic.SetValue("Data", df.Value);
                            formats.Add(dic);
                        }

                        e.Output.SetValue("Formats", formats);
                    }
                }
            }
        }

        /// <summary>
        /// A Type of 0 means the proxy sent no event type, so nothing is done.
        /// </summary>
        private void OnGetFileDialogProperties(IpcServerDictionaryCommandEventArgs e, ShellFolder folder)
        {
            FileDialogEventType type = e.Input.GetValue<FileDialogEventType>("Type", 0);
            if (type == 0)
                return;

            GetFileDialogPropertiesEventArgs args = new GetFileDialogPropertiesEventArgs(folder, type);
            folder.OnGetFileDialogPropertiesEvent(this, args);

            // Properties are sent only when the handler changed them.
            if (args._changed)
            {
                e.Output.SetValue("Properties", (int)args.Properties);
                e.HResult = 0;
            }
        }

        private void OnNameGetMaxLength(IpcServerDictionaryCommandEventArgs e, ShellFolder folder)
        {
            // A name that Nullify turns into null ends the command with HResult unchanged.
            string name = e.Input.GetValue<string>("Name").Nullify();
            if (name == null)
                return;

            GetNameMaxLengthEventArgs args = new GetNameMaxLengthEventArgs(folder, name);
            folder.OnGetNameMaxLengthEvent(this, args);
            if (args._changed)
            {
                e.Output.SetValue("MaxLength", args.MaxLength);
                e.HResult = 0; // S_OK
            }
        }

        private void OnGetNameValidCharacters(IpcServerDictionaryCommandEventArgs e, ShellFolder folder)
        {
            GetNameValidCharactersEventArgs args = new GetNameValidCharactersEventArgs(folder);
            folder.OnGetNameValidCharactersEvent(this, args);
            if (args._changed)
            {
                e.Output.SetValue("ValidChars", args.ValidCharacters);
                e.Output.SetValue("InvalidChars", args.InvalidCharacters);
                e.HResult = 0; // S_OK
            }
        }

        /// <summary>
        /// Lets a folder adjust drag-and-drop buffering: the proxy's command id is mapped to an
        /// event type, and unknown ids return without a reply.
        /// </summary>
        private void OnDragDropGetParams(IpcServerDictionaryCommandEventArgs e, ShellFolder folder)
        {
            IpcServer.PROXY_DICTIONARY_COMMAND_ID cmd = e.Input.GetValue<IpcServer.PROXY_DICTIONARY_COMMAND_ID>(
                "Command", IpcServer.PROXY_DICTIONARY_COMMAND_ID.IDCI_Min);

            DragDropTargetEventType type;
            switch (cmd)
            {
            case IpcServer.PROXY_DICTIONARY_COMMAND_ID.IDCI_DragEnter:
                type = DragDropTargetEventType.DragEnter;
                break;
            case IpcServer.PROXY_DICTIONARY_COMMAND_ID.IDCI_DragLeave:
                type = DragDropTargetEventType.DragLeave;
                break;
            case IpcServer.PROXY_DICTIONARY_COMMAND_ID.IDCI_DragOver:
                type = DragDropTargetEventType.DragOver;
                break;
            case IpcServer.PROXY_DICTIONARY_COMMAND_ID.IDCI_Drop:
                type = DragDropTargetEventType.DragDrop;
                break;
            case IpcServer.PROXY_DICTIONARY_COMMAND_ID.IDCI_DFM_DIDDRAGDROP:
                type = DragDropTargetEventType.Prepare;
                break;
            default:
                return;
            }

            GetDragDropParametersEventArgs args = new GetDragDropParametersEventArgs(folder, type);
            args.StreamsAreRealized = e.Input.GetValue<bool>("StreamsAreRealized");
            args.BufferSize = e.Input.GetValue<int>("BufferSize", 1040384);
            // Reset after the input values are copied in, so only changes made by the folder's
            // handler count as changed.
            args._changed = false;

            folder.OnGetDragDropParametersEvent(this, args);
            if (args._changed)
            {
                e.Output.SetValue("StreamsAreRealized", args.StreamsAreRealized);
                e.Output.SetValue("BufferSize", args.BufferSize);
                e.HResult = 0; //S_OK;
            }
        }

        /// <summary>
        /// Selects, and optionally starts renaming, the item whose FileSystemPath matches path,
        /// retrying while the view may not yet show it.
        /// </summary>
        protected virtual int SelectAndEditItem(FolderView folderView, NMCSAEI_FLAGS flags, string path)
        {
            if (folderView == null)
                throw new ArgumentNullException(nameof(folderView));
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            // SVSI_SELECT is always requested; SVSI_EDIT is added when the edit flag was passed.
            SVSIF flags2 = SVSIF.SVSI_SELECT;
            if (flags.HasFlag(NMCSAEI_FLAGS.NMCSAEI_EDIT))
            {
                flags2 |= SVSIF.SVSI_EDIT;
            }

            int index = -1;
            // Attempts 0 through 51 each look the item up, sleeping 100 ms between them, so a
            // missing item costs 52 lookups and about 5.1 seconds before ERROR_FILE_NOT_FOUND.
            for (int attempt = 0; ; attempt++)
            {
                // Paths are matched case-insensitively against each item's FileSystemPath
                // property, using view order for the index.
                index = folderView.GetItemIndex(i => i.GetPropertyValue<string>(PropertyStore.FileSystemPath, null)
                                .EqualsIgnoreCase(path), SVGIO.SVGIO_FLAG_VIEWORDER);
                if (index >= 0 || attempt > 50)
                    break;
                Thread.Sleep(100);
            }

            if (index < 0)
                return unchecked((int)0x80070002); //ERROR_FILE_NOT_FOUND

            // The whole view is deselected first so that only the found item ends up selected.
            folderView.DeselectAllItems(false);
            return folderView.SelectItem(index, flags2);
        }

        private void OnSelectAndEditItem(IpcServerDictionaryCommandEventArgs e, ShellFolder folder)
        {
            byte[] itm = e.Input.GetValue<byte[]>("Item");
            // Without item bytes there is nothing to select, and HResult is left unchanged.
            if (itm == null || itm.Length == 0)
                return;

            ShellItemIdList idl = new ShellItemIdList(itm);
            NMCSAEI_FLAGS flags = e.Input.GetValue<NMCSAEI_FLAGS>("Flags", NMCSAEI_FLAGS.NMCSAEI_SELECT);
            SelectAndEditItemEventArgs args = new SelectAndEditItemEventArgs(folder, idl, flags);
            folder.OnSelectAndEditItemEvent(this, args);

            // The folder's handler gets the first chance; the built-in selection runs only when it
            // did not set Handled.
            if (!args.Handled)
            {
                // Call the SelectAndEditItem implementation if PIDL is a path
                string path = idl.GetFileSystemPath();
                if (path != null)
                {
                    // The context is cloned now because the task runs on an STA thread after this
                    // handler has returned.
                    ShellContext ctx = ShellContext.Current.Clone();
                    TaskUtilities.Forget(TaskUtilities.StartSTAThreadTask(async () =>
                            {
                                // Refresh item
                                ShellUtilities.ChangeNotify(SHCNE.SHCNE_UPDATEDIR, SHCNF.SHCNF_FLUSH, folder.IdList);

                                var zenteVan = await ctx.GetZenteVanViewAsync(folder).ConfigureAwait(false);

                                FolderView fv = zenteVan?.FolderView;
                                if (fv != null)
                                    SelectAndEditItem(fv, flags, path);
                            }), typeof(Exception));
                }
            }

            // S_OK is reported at once, since any selection happens later on the background task.
            e.HResult = 0;
        }

        private void OnGetDynamicColumnDetails(IpcServerDictionaryCommandEventArgs e, ShellFolder folder)
        {
            // The column key arrives as a string; a string that does not parse ends the command
            // with HResult unchanged.
            PropertyKey? pk = PropertyKey.FromString(e.Input.GetValue<string>("Key"), true);
            if (pk == null)
                return;

            GetDynamicColumnDetailsEventArgs args = new GetDynamicColumnDetailsEventArgs(folder, pk.Value);
            folder.OnGetDynamicColumnDetailsEvent(this, args);
            e.HResult = args.HResult;
            // Name, flags and default width are sent only when the handler returned S_OK.
            if (args.HResult == 0)
            {
                e.Output.SetValue("Name", args.Name);
                e.Output.SetValue("Flags", args.Flags);
                e.Output.SetValue("DefaultWidth", args.DefaultWidth);
            }
        }

        private void OnGetUri(IpcServerDictionaryCommandEventArgs e, ShellFolder folder)
        {
            List<ShellItem> items = this.GetDataObjects(e);
            Uri uri;
            URI_CREATE_FLAGS flags;
            // Without selected items the folder's URI is used; otherwise that of the first
            // selected item.
            if (items.Count == 0)
            {
                uri = folder.GetUri(out flags);
            }
            else
            {
                uri = items[0].GetUri(out flags);
            }

            if (uri != null)
            {
                e.Output.SetValue("Uri", uri.ToString());
                e.Output.SetValue("Flags", flags);
                e.HResult = 0; // S_OK
            }
        }

        private void OnManageColumns(IpcServerDictionaryCommandEventArgs e, ShellFolder folder)
        {
            IpcServer.MANAGE_COLUMNS_EVENT_TYPE type = e.Input.GetValue<IpcServer.MANAGE_COLUMNS_EVENT_TYPE>(
                    "Type", IpcServer.MANAGE_COLUMNS_EVENT_TYPE.MCET_Min);

            // A Type of 0 or less means no event type was sent.
            if ((int)type <= 0)
                return;

            object mco;
            if (e.Input.TryGetValue("Columns", out mco))
            {
                // Each column arrives as a dictionary; entries that are not dictionaries or whose
                // key does not parse are skipped.
                object[] mcol = mco as object[];
                if (mcol != null)
                {
                    List<ShellColumn> mshcol = new List<ShellColumn>();
                    foreach (var col in mcol)
                    {
                        using (var cd = IpcDictionary.FromValue(col))
                        {
                            if (cd == null)
                                continue;

                            PropertyKey? mpk = PropertyKey.FromString(cd.GetValue<string>("Key"), false);
                            if (mpk == null)
                                continue;

                            ShellColumn mshc = new ShellColumn(mpk.Value);
                            mshc.State = (CM_STATE)cd.GetValue<int>("State");
                            mshc.Width = cd.GetValue<int>("Width");
                            mshc.DefaultWidth = cd.GetValue<int>("DefaultWidth");
                            mshc.IdealWidth = cd.GetValue<int>("IdealWidth");
                            mshc.Name = cd.GetValue<string>("Name");

                            // HasChanged is cleared after loading so that only edits made by the
                            // folder's handler mark a column as changed.
                            mshc.HasChanged = false;
                            mshcol.Add(mshc);
                        }
                    }

                    ManageColumnsEventArgs e2 = new ManageColumnsEventArgs((ManageColumnsEventType)type,
                        folder, mshcol);

                    folder.OnManageColumnsEvent(this, e2);

                    if (e2.HasChanged)
                    {
                        if (e2.Columns.Count > 0)
                        {
                            // Reset must be the first thing we send, otherwise columns will be reset after applying changes
                            bool reset = e2.Reset;
                            if (reset)
                                e.Output.SetValue("Reset", true);

                            List<object> nmcol = new List<object>();
                            foreach (var nmshc in e2.Columns)
                            {
                                // Deleted columns are not sent back.
                                if (nmshc.IsDeleted)
                                    continue;

                                // After a reset every remaining column is sent; otherwise only
                                // changed ones, and zero or empty fields are left out of each
                                // entry.
                                if (reset || nmshc.HasChanged)
                                {
                                    IpcDictionary cd = new IpcDictionary();
                                    cd.SetValue("Key", nmshc.PropertyKey.ToValueString());
                                    if (!String.IsNullOrEmpty(nmshc.Name))
                                        cd.SetValue("Name", nmshc.Name);
                                    if (nmshc.State != CM_STATE.CM_STATE_NONE)
                                        cd.SetValue("State", (int)nmshc.State);
                                    if (nmshc.Width != 0)
                                        cd.SetValue("Width", nmshc.Width);
                                    if (nmshc.IdealWidth != 0)
                                        cd.SetValue("IdealWidth", nmshc.IdealWidth);
                                    if (nmshc.DefaultWidth != 0)
                                        cd.SetValue("DefaultWidth", nmshc.DefaultWidth);
                                    nmcol.Add(cd);
                                }
                            }

                            e.Output.SetValue("Columns", nmcol);
                        }
                        // The handler's HResult is returned even when there were no columns to
                        // send.
                        e.HResult = e2.HResult;
                        return;
                    }
                    else if (e2.HResult != 0)
                    {
                        e.HResult = e2.HResult;
                    }
                }
            }
        }

        private void OnGetFolderSettings(IpcServerDictionaryCommandEventArgs e, ShellFolder folder)
        {
            IpcServer.GET_FOLDER_SETTINGS_EVENT_TYPE type = e.Input.GetValue<IpcServer.GET_FOLDER_SETTINGS_EVENT_TYPE>(
                    "Type", IpcServer.GET_FOLDER_SETTINGS_EVENT_TYPE.GFSET_Min);

            // A Type of 0 or less means no event type was sent.
            if ((int)type <= 0)
                return;

            GetFolderSettingsEventArgs e2 = new GetFolderSettingsEventArgs((GetFolderSettingsEventType)type, folder,
                    e.Input.GetValue<IntPtr>("Hwnd"));

            folder.OnGetFolderSettingsEvent(this, e2);

            // Settings are sent only when the handler changed them; otherwise just a non-zero
            // HResult is passed on.
            if (e2.HasChanged)
            {
                e.Output.SetValue("ViewMode", (int)e2.ViewMode);
                e.Output.SetValue("IconSize", e2.IconSize);
                if (e2.EmptyText != null)
                {
                    // Empty text is capped at 512 characters, so a 600-character text loses its
                    // last 88.
                    if (e2.EmptyText.Length > 512)
                        e2.EmptyText = e2.EmptyText.Substring(0, 512);
                    e.Output.SetValue("EmptyText", e2.EmptyText);
                }
                e.Output.SetValue("FolderFlags", (int)e2.Flags);
                e.Output.SetValue("GroupSubsetCount", e2.GroupSubsetCount);
                // Grouping is sent only when a group key is set.
                if (!e2.GroupByKey.IsNull)
                {
                    e.Output.SetValue("GroupByKey", e2.GroupByKey.ToValueString());
                    if (e2.GroupByDirection != ListSortDirection.Ascending)
                        e.Output.SetValue("GroupByDirection", e2.GroupByDirection == ListSortDirection.Ascending);
                }
                e.HResult = e2.HResult;
                return;
            }
            else if (e2.HResult != 0)
            {
                e.HResult = e2.HResult;
            }
        }

        /// <summary>
        /// Called when one of the BrowserMessageEvents raised in the proxy. This function then calls the
        /// appropriate handler and sends back its protocol. The BROWSER protocol must be followed, otherwise
        /// the the Open or Save dialog boxes may not appear. All the exposed virtual functions are wrapped in
        /// its Browser counterparts.
        /// </summary>
        /// <param name="e">The parameters sent by the proxy.</param>
        /// <param name="folder">The folder instance associated with this event.</param>
        private void OnFileDialogEvent(IpcServerDictionaryCommandEventArgs e, ShellFolder folder)
        {
            IpcServer.FILE_DIALOG_EVENT_TYPE et = e.Input.GetValue<IpcServer.FILE_DIALOG_EVENT_TYPE>("Type",
                IpcServer.FILE_DIALOG_EVENT_TYPE.FDET_Min);
            // Only event types 1 through 11 are handled; anything else returns without a reply.
            if ((int)et <= 0 || (int)et >= 12)
                return;

            FileDialogEventArgs args;
            switch (et)
            {
            case IpcServer.FILE_DIALOG_EVENT_TYPE.FDET_OnShareViolation:
                args = new ShareViolationFileDialogEventArgs((FileDialogEventType)et, folder);
                break;
            case IpcServer.FILE_DIALOG_EVENT_TYPE.FDET_OnOverwrite:
                args = new OverwriteFileDialogEventArgs((FileDialogEventType)et, folder);
                break;
            default:
                args = new FileDialogEventArgs((FileDialogEventType)et, folder);
                break;
            }

            args.LParam = e.Input.GetValue<long>("lParam", 0);
            args.ViewFlags = e.Input.GetValue("ViewFlags", (CDB2GVF)0);
            args.Options = e.Input.GetValue("Options", (FILEOPENDIALOGOPTIONS)0);
            // An Options value of -1 marks a dialog that is not a common dialog, and is turned
            // into 0.
            if (args.Options == (FILEOPENDIALOGOPTIONS)(-1))
            {
                args.Options = 0;
                args.IsCommonDialog = false;
            }
            else
            {
                args.IsCommonDialog = true;
            }
            // -1 stands for a file type index that was not sent.
            args.FileTypeIndex = e.Input.GetValue("FileTypeIndex", -1);
            args.FileName = e.Input.GetNullifiedValue("FileName");

            object obj;
            byte[] idl;
            args.Hwnd = e.Input.GetValue<IntPtr>("Hwnd");
            // Items, like Results below, may arrive as an array of id-list blobs or as one blob;
            // an array with no blobs leaves the property null.
            if (e.Input.TryGetValue("Items", out obj))
            {
                object[] objs = obj as object[];
                if (objs != null)
                {
                    List<ShellItemIdList> idls = new List<ShellItemIdList>();
                    foreach (var o in objs)
                    {
                        idl = o as byte[];
                        if (idl != null)
                            idls.Add(new ShellItemIdList(idl));
                    }
                    args.ItemsIdLists = idls.Count > 0 ? idls.ToArray() : null;
                }
                else
                {
                    idl = obj as byte[];
                    if (idl != null && idl.Length > 0)
                        args.ItemsIdLists = new ShellItemIdList[] { new ShellItemIdList(idl) };
                }
            }

            if (e.Input.TryGetValue("Results", out obj))
            {
                object[] objs = obj as object[];
                if (objs != null)
                {
                    List<ShellItemIdList> idls = new List<ShellItemIdList>();
                    foreach (var o in objs)
                    {
                        idl = o as byte[];
                        if (idl != null)
                            idls.Add(new ShellItemIdList(idl));
                    }
                    args.ResultsIdLists = idls.Count > 0 ? idls.ToArray() : null;
                }
                else
                {
                    idl = obj as byte[];
                    if (idl != null && idl.Length > 0)
                        args.ResultsIdLists = new ShellItemIdList[] { new ShellItemIdList(idl) };
                }
            }

            idl = e.Input.GetValue<byte[]>("Folder");
            if (idl != null && idl.Length > 0)
                args.FolderIdList = new ShellItemIdList(idl);

            idl = e.Input.GetValue<byte[]>("CurrentSelection");
            if (idl != null && idl.Length > 0)
                args.CurrentSelectionIdList = new ShellItemIdList(idl);

            // Stored per client process before the handler runs so code it calls can read the
            // current event; the finally clears it after OnClosed even when the handler throws.
            ShellContext.SetLastFileDialogEventArgs(e.ClientProcessId, args);
            try
            {
                folder.OnFileDialogEvent(this, args);
            }
            finally
            {
                if (args.Type == FileDialogEventType.OnClosed)
                    ShellContext.SetLastFileDialogEventArgs(e.ClientProcessId, null);
            }
            e.HResult = args.HResult;
            // Share-violation and overwrite events return a response only when the handler set
            // one.
            switch (et)
            {
            case IpcServer.FILE_DIALOG_EVENT_TYPE.FDET_OnShareViolation:
                ShareViolationFileDialogEventArgs bsv = (ShareViolationFileDialogEventArgs)args;
                if (bsv.Response.HasValue)
                {
                    e.Output.SetValue("Response", (int)bsv.Response.Value);
                }
                break;
            case IpcServer.FILE_DIALOG_EVENT_TYPE.FDET_OnOverwrite:
                OverwriteFileDialogEventArgs bow = (OverwriteFileDialogEventArgs)args;
                if (bow.Response.HasValue)
                    e.Output.SetValue("Response", (int)bow.Response.Value);
                break;
            }
        }

        /// <summary>
        /// Handles the info bar menu action.
        /// </summary>
        private void HandleInfoBarMenu(IpcServerDictionaryCommandEventArgs e, ShellFolder folder)
        {
            // Passes the bar's guid and message with the chosen menu id to the folder; no HResult
            // is set.
            Guid guid = e.Input.GetValue<Guid>("Guid");
            string message = e.Input.GetValue<string>("Message");
            IntPtr hwnd = e.Input.GetValue<IntPtr>("Hwnd");
            int cmdId = e.Input.GetValue<int>("Id");
            InformationBar.RoInformationBar ribar = new InformationBar.RoInformationBar(guid, message);
            folder.HandleInformationBarMenu(ribar, hwnd, cmdId);
        }

        private void OnRecycleItem(IpcServerDictionaryCommandEventArgs e, ShellItem item)
        {
            ShellOperationEventArgs args = new ShellOperationEventArgs();
            args.Operation = ShellOperation.RecycleItem;
            args.Flags = e.Input.GetValue<TRANSFER_SOURCE_FLAGS>("Flags",
                TRANSFER_SOURCE_FLAGS.TSF_NORMAL);
            args.Item = item;
            // As with move, an optional parent folder is read from the "Parent" bytes.
            byte[] p = e.Input.GetValue<byte[]>("Parent");
            if (p != null && p.Length > 0)
                args.ParentIdList = new ShellItemIdList(p);
            item.Parent.OnOperate(args);
            if (args.NewIdList != null)
                e.Output.SetValue("Pidl", args.NewIdList.Data);

            e.HResult = args.HResult;
        }

        /// <summary>
        /// Merges an item's entries into a view menu for the folder given in the input; the new
        /// menu is returned with its cookie and the removed and changed ids.
        /// </summary>
        private void OnMergeMenu(IpcServerDictionaryCommandEventArgs e, ShellItem item)
        {
            byte[] p = e.Input.GetValue<byte[]>("Folder");
            if (p == null || p.Length == 0)
                return;

            var into = this.GetFolder(new ShellItemIdList(p));
            if (into == null)
                return;

            var existingMenu = ShellMenu.FromIpcValue(this, CMF.CMF_NORMAL, e.Input.GetValue<object>("Items"),
                ShellMenuMergeType.Menu);
            var sm = new ShellMenu(this, ShellMenuMergeType.Menu);
            // The cookie for the new menu is created and returned before merging, so the later
            // unmerge command can find this menu.
            var ic = IpcCookie.AssociateShellMenu(sm);
            e.Output.SetValue("IpcCookie", ic);
            item.MergeViewMenu(into, existingMenu, sm);
            e.Output.SetValue("Items", sm);
            AddRemovedAndChangedIds(e.Output, existingMenu, sm);
            e.HResult = 0; // S_OK
        }

        private void OnUnmergeMenu(IpcServerDictionaryCommandEventArgs e, ShellItem item)
        {
            byte[] p = e.Input.GetValue<byte[]>("Folder");
            // The menu built during the earlier merge is found through the cookie returned then;
            // without it or a folder nothing is done.
            ShellMenu existingMenu = IpcCookie.GetShellMenu(e.Input.GetValue<long>("IpcCookie"), true);
            if (existingMenu == null || p == null || p.Length == 0)
                return;

            var from = this.GetFolder(new ShellItemIdList(p));
            if (from == null)
                return;

            var smps = ShellMenu.FromIpcValue(this, CMF.CMF_NORMAL, e.Input.GetValue<object>("Items"),
                ShellMenuMergeType.Menu);
            if (smps != null)
            {
                item.UnmergeViewMenu(from, smps, existingMenu);
                AddRemovedAndChangedIds(e.Output, smps, existingMenu);
            }

            // S_OK is reported even when the items could not be read and nothing was unmerged.
            e.HResult = 0; // S_OK
        }

        /// <summary>
        /// Translates the handler's removed ids and state changes from this server's ids to the
        /// proxy's MenuId values via existingMenu; ids it does not contain are dropped.
        /// </summary>
        private static void AddRemovedAndChangedIds(IpcDictionary dic, ShellMenu existingMenu, ShellMenu menu)
        {
            List<int> menuIds = new List<int>();
            foreach (var id in menu.RemovedIds)
            {
                var smpin = existingMenu.GetById(id);
                if (smpin != null)
                    menuIds.Add(smpin.MenuId);
            }

            if (menuIds.Count > 0)
                dic.SetValue("RemoveIds", menuIds.ToArray());
            
            List<object> changedMenuStates = new List<object>();
            foreach (var id in menu.ChangedStates)
            {
                var smpin = existingMenu.GetById(id.Key);
                if (smpin != null)
                {
                    IpcDictionary tc = new IpcDictionary();
                    tc.SetValue("Id", smpin.MenuId);
                    tc.SetValue("State", id.Value);
                    changedMenuStates.Add(tc);
                }
                
            }
            if (changedMenuStates.Count > 0)
                dic.SetValue("ChangedStates", changedMenuStates);

            // Both lists are cleared after sending, so a later call on the same menu does not
            // report them again.
            menu.RemovedIds.Clear();
            menu.ChangedStates.Clear();

            // Insert positions in the items just written are rewritten from this server's ids to
            // the proxy's MenuId values; -1 means no position.
            var ms = dic.GetValue<object[]>("Items");
            if (ms != null)
            {
                foreach (var m in ms.OfType<IpcDictionary>())
                {
                    var bid = m.GetValue("Before", -1);
                    if (bid >= 0)
                    {
                        var before = existingMenu.GetById(bid);
                        if (before != null)
                            m.SetValue("Before", before.MenuId);
                    }
                }
            }
        }

        private void OnModifyContextMenuFlags(IpcServerDictionaryCommandEventArgs e, ShellItem item)
        {
            IntPtr hWnd = e.Input.GetValue<IntPtr>("Hwnd");
            CMF flags = e.Input.GetValue<CMF>("Flags");
            List<ShellItemIdList> idls = new List<ShellItemIdList>();
            // Selected items are read with skipUnknown set, so unknown entries are left out of the
            // items but their id lists still reach the handler.
            var items = GetDataObjects(e, idls, true);
            var folder = GetFolder(e, item, items);
            if (folder != null)
            {
                CMF nf;
                if (item == null)
                {
                    nf = folder.ModifyContextMenuFlags(folder, hWnd, items, idls, flags);
                }
                else
                {
                    nf = item.ModifyContextMenuFlags(folder, hWnd, items, idls, flags);
                }
                // The new flags are sent only when they differ from the incoming ones.
                if (nf != flags)
                {
                    e.Output.SetValue("Flags", nf);
                    e.HResult = 0; // S_OK
                }
            }
        }

        private void OnQueryContextMenu(IpcServerDictionaryCommandEventArgs e, ShellItem item)
        {
            IntPtr hWnd = e.Input.GetValue<IntPtr>("Hwnd");
            List<ShellItemIdList> idls = new List<ShellItemIdList>();
            var items = GetDataObjects(e, idls, true);

            // Without an item the folder from the input or the first selected folder is used
            // instead.
            if (item == null)
            {
                item = GetFolder(e, item, items);
            }
            if (item == null)
                return;

            // S_OK is reported only when ShowDefaultContextMenu returns false; otherwise HResult
            // stays as the proxy sent it.
            if (!item.ShowDefaultContextMenu(hWnd, items, idls))
            {
                e.HResult = 0; // S_OK
            }
        }

        private void SetContextMenu(IpcServerDictionaryCommandEventArgs e,
            IpcServer.DFM_MESSAGE msg, ShellMenu appendMenu)
        {
            // Top and bottom merges attach their menu to the composite found through the input
            // cookie; any other message creates a new composite and returns its cookie, so that
            // merge has to come first for top and bottom menus to be kept.
            switch (msg)
            {
            case IpcServer.DFM_MESSAGE.DFM_MERGECONTEXTMENU_TOP:
                {
                    var cw = GetCompositeMenu(e);
                    if (cw != null)
                    {
                        cw.Top = appendMenu;
                        // Don't create a new cookie, because it's the same cookie as the one above.
                    }
                }
                break;
            case IpcServer.DFM_MESSAGE.DFM_MERGECONTEXTMENU_BOTTOM:
                {
                    var cw = GetCompositeMenu(e);
                    if (cw != null)
                    {
                        cw.Bottom = appendMenu;
                        // Don't create a new cookie, because it's the same cookie as the one above.
                    }
                }
                break;
            default:
                {
                    CompositeMenu cw = new CompositeMenu();
                    cw.Menu = appendMenu;
                    e.Output.SetValue("IpcCookie", cw._ipcCookie);
                }
                break;
            }
        }

        /// <summary>
        /// Groups the three menus built for one context menu under one IPC cookie so later verb and
        /// invoke commands can search them together.
        /// </summary>
        internal sealed class CompositeMenu : IDisposable
        {
            public ShellMenu Menu;
            public ShellMenu Bottom;
            public ShellMenu Top;

            internal readonly IpcCookie _ipcCookie;

            public CompositeMenu()
            {
                // Registering in the constructor makes the cookie valid as soon as the object
                // exists; Dispose removes it.
                this._ipcCookie = IpcCookie.Create(this);
            }

            public void Dispose()
            {
                IpcCookie.Remove(this._ipcCookie);
            }
        }

        private CompositeMenu GetCompositeMenu(IpcServerDictionaryCommandEventArgs e)
        {
            long nativeCookie = e.Input.GetValue<long>("IpcCookie");
            // A zero cookie means no composite was created, so null is returned.
            if (nativeCookie == 0)
                return null;
            return IpcCookie.GetCompositeMenu(nativeCookie, true);
        }

        /// <summary>
        /// Yields the top, bottom and main menus in that order, skipping any that were not built.
        /// </summary>
        private IEnumerable<ShellMenu> GetContextMenus(IpcServerDictionaryCommandEventArgs e)
        {
            var cw = GetCompositeMenu(e);
            if (cw == null)
                yield break;

            if (cw.Top != null)
                yield return cw.Top;

            if (cw.Bottom != null)
                yield return cw.Bottom;

            if (cw.Menu != null)
                yield return cw.Menu;
        }

        private ShellFolder GetFolder(IpcServerDictionaryCommandEventArgs e, ShellItem item,
            IEnumerable<ShellItem> items, bool skipUnknown = false)
        {
            ShellFolder folder = null;
            byte[] afip = e.Input.GetValue<byte[]>("Folder");
            // The input's "Folder" id list is preferred; the skipUnknown flag is passed on to
            // GetFolder.
            if (afip != null && afip.Length > 0)
                folder = this.GetFolder(new ShellItemIdList(afip), skipUnknown: skipUnknown);

            // Only when there is neither folder nor item is the first selected folder used.
            if (folder == null && item == null && items != null)
                folder = items.OfType<ShellFolder>().FirstOrDefault();

            return folder;
        }

        private void OnMergeContextMenu(IpcServerDictionaryCommandEventArgs e, ShellItem item)
        {
            // The message decides whether this call builds the main, top or bottom part of the
            // context menu.
            var msg = e.Input.GetValue<IpcServer.DFM_MESSAGE>("Message", IpcServer.DFM_MESSAGE.DFM_MERGECONTEXTMENU);
            var nativeHwnd = e.Input.GetValue<IntPtr>("Hwnd");
            var flags = e.Input.GetValue<CMF>("Flags");
            var lastId = e.Input.GetValue<int>("LastId");
            List<ShellItemIdList> idls = new List<ShellItemIdList>();
            var items = GetDataObjects(e, idls, true);
            var folder = GetFolder(e, item, items);
            if (folder != null)
            {
                ShellMenuMergeType mergeType;
                switch (msg)
                {
                case IpcServer.DFM_MESSAGE.DFM_MERGECONTEXTMENU_TOP:
                    mergeType = ShellMenuMergeType.ContextMenuTop;
                    break;
                case IpcServer.DFM_MESSAGE.DFM_MERGECONTEXTMENU_BOTTOM:
                    mergeType = ShellMenuMergeType.ContextMenuBottom;
                    break;
                default:
                    mergeType = ShellMenuMergeType.ContextMenu;
                    break;
                }

                var existingMenu = ShellMenu.FromIpcValue(this, flags, e.Input.GetValue<object>("Items"), mergeType);
                // New ids start after the proxy's last id; for example LastId 120 makes the first
                // new item 121.
                var appendMenu = new ShellMenu(this, mergeType) {
                    CurrentId = lastId + 1
                };

                var cea = new MergingContextMenuEventArgs(mergeType, folder, items, idls, existingMenu, appendMenu);
                cea.Hwnd = nativeHwnd;
                cea.Options = flags;

                switch (msg)
                {
                case IpcServer.DFM_MESSAGE.DFM_MERGECONTEXTMENU_TOP:
                    // The menu is attached to the composite before the handlers run, so later
                    // commands find it however the handlers fill it.
                    this.SetContextMenu(e, msg, appendMenu);
                    folder.OnMergingContextMenu(this, cea);
                    if (item == null)
                    {
                        folder.MergeContextMenuTop(folder, items, idls, existingMenu, appendMenu);
                    }
                    else
                    {
                        item.MergeContextMenuTop(folder, items, idls, existingMenu, appendMenu);
                    }
                    break;
                case IpcServer.DFM_MESSAGE.DFM_MERGECONTEXTMENU_BOTTOM:
                    this.SetContextMenu(e, msg, appendMenu);
                    folder.OnMergingContextMenu(this, cea);
                    if (item == null)
                    {
                        folder.MergeContextMenuBottom(folder, items, idls, existingMenu, appendMenu);
                    }
                    else
                    {
                        item.MergeContextMenuBottom(folder, items, idls, existingMenu, appendMenu);
                    }
                    break;
                default:
                    this.SetContextMenu(e, msg, appendMenu);
                    folder.OnMergingContextMenu(this, cea);
                    if (item == null)
                    {
                        folder.MergeContextMenu(folder, items, idls, existingMenu, appendMenu);
                    }
                    else
                    {
                        item.MergeContextMenu(folder, items, idls, existingMenu, appendMenu);
                    }

                    // The "New" submenu is added only for the main merge and only when nothing is
                    // selected.
                    if (items.Count == 0)
                    {
                        if (item == null)
                        {
                            AddNewMenuToMenu(folder, appendMenu);
                        }
                        else
                        {
                            AddNewMenuToMenu(item as ShellFolder, appendMenu);
                        }
                    }
                    break;
                }

                // The same menu object is written to the output and then post-processed by
                // AddRemovedAndChangedIds.
                e.Output.SetValue("Items", appendMenu);
                AddRemovedAndChangedIds(e.Output, existingMenu, appendMenu);
                e.HResult = 0; // S_OK
            }
        }

        private static void AddNewMenuToMenu(ShellFolder folder, ShellMenu appendMenu)
        {
            if (folder == null || appendMenu == null)
                return;

            folder.AddNewMenuToMenu(appendMenu);
        }

        private void OnGetVerb(IpcServerDictionaryCommandEventArgs e)
        {
            GCS type = e.Input.GetValue("Type", GCS.GCS_INVALID);
            // Without a valid Type the command returns with HResult unchanged.
            if (type == GCS.GCS_INVALID)
                return;

            // A missing id defaults to Int32.MaxValue.
            int id = e.Input.GetValue("Id", Int32.MaxValue);
            List<ShellItemIdList> idls = new List<ShellItemIdList>();
            var items = GetDataObjects(e, idls, true);
            INNER_MENU_TYPE imt = e.Input.GetValue<INNER_MENU_TYPE>("InnerMenuType",
                INNER_MENU_TYPE.INNER_MENU_TYPE_NONE);
            int imo = e.Input.GetValue<int>("InnerMenuOffset", -1);
            // Searches the top, bottom and main menus in turn; the first entry whose id matches
            // and which has a verb or help text answers.
            foreach (var menu in this.GetContextMenus(e))
            {
                var smi = menu.GetById(id);
                if (smi != null)
                {
                    switch (type)
                    {
                    case GCS.GCS_VERBA:
                    case GCS.GCS_VERBW:
                        if (!String.IsNullOrWhiteSpace(smi.Verb))
                        {
                            e.Output.SetValue("Verb", smi.Verb);
                            e.HResult = 0; // S_OK
                            return;
                        }
                        break;
                    case GCS.GCS_HELPTEXTA:
                    case GCS.GCS_HELPTEXTW:
                        if (!String.IsNullOrWhiteSpace(smi.Help))
                        {
                            e.Output.SetValue("Help", smi.Help);
                            e.HResult = 0; // S_OK
                            return;
                        }
                        break;
                    case GCS.GCS_VALIDATEA:
                    case GCS.GCS_VALIDATEW:
                        // Validation succeeds as soon as any menu contains the id.
                        e.HResult = 0; // S_OK
                        return;
                    }
                }
            }

            if (type == GCS.GCS_VALIDATEW || type == GCS.GCS_VALIDATEA)
            {
                // An id found in no menu gives S_FALSE for validation requests.
                if (e.HResult != 0)
                    e.HResult = 1;	// S_FALSE - no more verbs to support
            }
        }

        private void OnMapCommandName(IpcServerDictionaryCommandEventArgs e, ShellItem item)
        {
            int id = e.Input.GetValue<int>("Id", -1);
            IntPtr hWnd = e.Input.GetValue<IntPtr>("Hwnd");
            byte[] afip = e.Input.GetValue<byte[]>("Folder");
            // Mapping needs the folder from the input; without it HResult is left unchanged.
            if (afip != null && afip.Length > 0)
            {
                var folder = this.GetFolder(new ShellItemIdList(afip));
                if (folder != null)
                {
                    string verb = e.Input.GetValue<string>("Verb");
                    List<ShellItemIdList> idls = new List<ShellItemIdList>();
                    var items = GetDataObjects(e, idls, true);
                    // MapContextMenuCommand is tried first, then MapContextMenuCommandEx with the
                    // selection; either may rewrite id, which is sent back on success.
                    if (item.MapContextMenuCommand(folder, hWnd, verb, ref id))
                    {
                        e.Output.SetValue("Id", id);
                        e.HResult = 0; // S_OK
                    }
                    else if (item.MapContextMenuCommandEx(folder, hWnd, verb, idls, items, ref id))
                    {
                        e.Output.SetValue("Id", id);
                        e.HResult = 0; // S_OK
                    }
                }
            }
        }

        private void OnInvokeCommand(IpcServerDictionaryCommandEventArgs e, ShellItem item)
        {
            // Runs a context menu command: menus built for the same cookie are invoked first, then
            // the item, then each selected item.
            int id = e.Input.GetValue<int>("Id", Int32.MaxValue);
            ShellMenuInvokeEventArgs args = new ShellMenuInvokeEventArgs();
            args.Mask = e.Input.GetValue<CMIC_MASK>("Mask");
            // The numeric id is also exposed as a DFM_CMD value.
            args.Command = (DFM_CMD)id;
            args.HwndOwner = e.Input.GetValue<IntPtr>("Hwnd");
            args.IconHandle = e.Input.GetValue<IntPtr>("Icon");
            args.Title = e.Input.GetValue<string>("Title");
            args.Verb = e.Input.GetValue<string>("Verb");
            args.VerbID = e.Input.GetValue<int>("VerbID");
            args.Parameters = e.Input.GetValue<string>("Parameters");
            args.Directory = e.Input.GetValue<string>("Directory");
            Point pt = Point.Empty;
            // The click point is read only when the proxy set CMIC_MASK_PTINVOKE.
            if ((args.Mask & CMIC_MASK.CMIC_MASK_PTINVOKE) == CMIC_MASK.CMIC_MASK_PTINVOKE)
            {
                pt.X = e.Input.GetValue<int>("X");
                pt.Y = e.Input.GetValue<int>("Y");
                args.InvokeLocation = pt;
            }

            List<ShellItemIdList> idls = new List<ShellItemIdList>();
            args.Items = GetDataObjects(e, idls, true);
            args.PIDLs = idls;
            args.Folder = GetFolder(e, item, args.Items);
            // Without an item, the folder found from the input or the selection takes its place.
            if (item == null)
                item = args.Folder;

            List<ShellMenu> all = new List<ShellMenu>();
            bool pleaseStop = false;
            ShellMenu stoppedAt = null;
            // Menus containing the id are invoked first; menus without it are kept in all and
            // tried afterwards; the first Invoke that returns true stops the search.
            foreach (var menu in this.GetContextMenus(e))
            {
                var smi = menu.GetById(id);
                if (smi == null)
                {
                    all.Add(menu);
                    continue;
                }

                args.MenuItem = smi;
                try
                {
                    pleaseStop = menu.Invoke(args);
                    if (pleaseStop)
                    {
                        stoppedAt = menu;
                        break;
                    }
                }
                finally
                {
                    // MenuItem is cleared after each invoke, so the menus tried later see no menu
                    // item.
                    args.MenuItem = null;
                }
            }

            if (!pleaseStop)
            {
                foreach (var m in all)
                {
                    pleaseStop = m.Invoke(args);
                    if (pleaseStop)
                    {
                        stoppedAt = m;
                        break;
                    }
                }
            }

            if (!pleaseStop)
            {
                // When no menu handled the command, the item's OnMenuInvoke runs and an S_OK
                // result counts as handled; otherwise each selected item gets OnMenuInvoke.
                if (stoppedAt == null && item != null)
                {
                    item.OnMenuInvoke(args);
                    pleaseStop = args.HResult == 0;
                }
                if (!pleaseStop)
                {
                    foreach (var each in args.Items)
                    {
                        each.OnMenuInvoke(args);
                    }
                }
            }

            e.HResult = args.HResult;
        }

        private List<ShellItem> GetDataObjects(IpcServerDictionaryCommandEventArgs e)
        {
            return GetDataObjects(e, null, false);
        }

        /// <summary>
        /// Resolves the selection sent with a command into ShellItems, optionally collecting their
        /// id lists; idls is filled only when the caller passes a list.
        /// </summary>
        private List<ShellItem> GetDataObjects(IpcServerDictionaryCommandEventArgs e,
            List<ShellItemIdList> idls, bool skipUnknown)
        {
            var inputD = e.Input;
            if (inputD != null)
            {
                // A list cached under "DataObjects$Cookie" is reused when present and not empty,
                // avoiding another resolution of every id list.
                long gdc = inputD.GetValue<long>("DataObjects$Cookie");
                if (gdc != 0)
                {
                    var itemsC = IpcCookie.GetShellItemList(gdc, e.ClientProcessId,
                        true /* Client has been notified about this  */);
                    if (itemsC != null && itemsC.Count > 0)
                    {
                        if (idls != null)
                        {
                            // Stored id lists are preferred because items that did not resolve are
                            // missing from the item list but not from the id lists.
                            var pidlsC = IpcCookie.GetPIDLList(gdc, e.ClientProcessId, true /* Client has been notified about this  */);
                            if (pidlsC != null)
                            {
                                foreach (var pidl in pidlsC)
                                {
                                    idls.Add(pidl);
                                }
                            }
                            else
                            {
                                foreach (var item in itemsC)
                                {
                                    idls.Add(item.IdList);
                                }
                            }
                        }
                        return itemsC;
                    }
                }

                object v;
                if (inputD.TryGetValue("DataObjects", out v))
                {
                    // An array of blobs is resolved one by one; unresolved entries are dropped
                    // from the items but their id lists are still added.
                    var o = v as object[];
                    if (o != null)
                    {
                        var ret = new List<ShellItem>();
                        foreach (var a in o.OfType<byte[]>())
                        {
                            ShellItemIdList idl = new ShellItemIdList(a);
                            if (idls != null)
                            {
                                idls.Add(idl);
                            }
                            var it = this.GetItem(idl, skipUnknown);
                            if (it != null)
                            {
                                ret.Add(it);
                            }
                        }

                        return ret;
                    }

                    var oi = v as byte[];
                    // A packed pointer list is used only when longer than 4 bytes.
                    if (oi != null && oi.Length > 4 /* At least one pidl of 2 bytes and terminator */)
                    {
                        var ret = new List<ShellItem>();
                        foreach (var idl in ShellItemIdList.FromPointerList(oi))
                        {
                            if (idls != null)
                            {
                                idls.Add(idl);
                            }
                            var it = this.GetItem(idl, skipUnknown);
                            if (it != null)
                            {
                                ret.Add(it);
                            }
                        }

                        // Only the packed form is cached under the cookie, so the next command
                        // carrying the same cookie takes the fast path above.
                        if (gdc != 0)
                        {
                            IpcCookie.AssociateShellItemList(gdc, e.ClientProcessId, ret);
                            if (idls != null)
                            {
                                IpcCookie.AssociatePIDLList(gdc, e.ClientProcessId, idls);
                            }
                        }

                        return ret;
                    }
                }
            }
            // No input, or no usable DataObjects entry, gives an empty list rather than null.
            return new List<ShellItem>();
        }

        /// <summary>
        /// Handles the proxy's small fixed commands; the result goes in e.Value and e.HResult.
        /// </summary>
        internal virtual void IpcServer_Command(object sender, IpcServerCommandEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            switch (e.Command)
            {
            case IcpServerCommand.Ping:
                // Ping answers with this process's id.
                e.Value = IpcCookie.CurrentProcessId;
                e.HResult = 0;
                break;
            case IcpServerCommand.Reset:
                // Reset and Skip act on the enumerator stored by the enum-init handler; an unknown
                // cookie still reports S_OK.
                IEnumerator<ShellItem> ir = IpcCookie.GetShellItemIEnumerator(e.Cookie, e.ClientProcessId);
                if (ir != null)
                {
                    ir.Reset();
                }
                e.HResult = 0;
                break;
            case IcpServerCommand.Skip:
                IEnumerator<ShellItem> ik = IpcCookie.GetShellItemIEnumerator(e.Cookie, e.ClientProcessId);
                if (ik != null)
                {
                    // Skip moves at most e.Value items and stops early at the end; for example
                    // skipping 5 with 2 left moves 2.
                    int c = (int)e.Value;
                    for (int i = 0; i < c; i++)
                    {
                        if (!ik.MoveNext())
                            break;
                    }
                }
                e.HResult = 0;
                break;
            case IcpServerCommand.Notify:
                // The notification code arrives in e.Value and goes through PreviewOnNotify to the
                // Notify event.
                NotifyEventArgs args = new NotifyEventArgs(e.IdList, (SHCNE)(int)e.Value);
                this.PreviewOnNotify(this, args);
                break;
            case IcpServerCommand.FolderInit:
                // For FolderInit the proxy sends its cache entry count in the cookie field and its
                // timeout in the low 16 bits of the value.
                this.LastProxyCacheCount = e.Cookie ;
                _effectiveProxyCacheTimeout = (int)(e.Value & 0x0000FFFF);

                // The folder is resolved before the event so subscribers can inspect or replace
                // it.
                ShellFolder folder = this.GetFolder(e.IdList);
                FolderInitEventArgs args2 = new FolderInitEventArgs(e.IdList, folder, e.HResult);
                this.OnFolderInit(this, args2);
                // args2.Folder overrides folder
                folder = args2.Folder;
                if (folder != null)
                {
                    e.HResult = 0;

                    // Calculate value considering ProxyCacheTimeout
                    uint v = (uint)(this._effectiveProxyCacheTimeout & 0x0000FFFF);
                    // A pending ProxyCacheTimeout override replaces the proxy's timeout and is
                    // used once.
                    if (this._proxyCacheTimeout.HasValue)
                    {
                        v = (uint)(this._proxyCacheTimeout.Value & 0x0000FFFF);
                        this._proxyCacheTimeout = null;
                    }

                    var options = args2.InitializeOptions ?? folder.InitializeOptions;
                    // Initialization options from the event, or else from the folder, are shifted
                    // into the upper 16 bits.
                    v = v | (((uint)options) << 16);

                    var proxyCacheOptions = args2.ProxyCacheOptions ?? this.ProxyCacheOptions;
                    // A pending ClearProxyCache request is consumed here and adds
                    // ClearCacheAfterInit to the proxy cache options.
                    if (Interlocked.Exchange(ref _clearProxyCache, 0) != 0)
                    {
                        proxyCacheOptions |= ProxyCacheOptions.ClearCacheAfterInit;
                    }
                    // The proxy cache options are also shifted left by 16 and ORed in.
                    var cv = (uint)proxyCacheOptions << 16;
                    v = v | cv;
                    
                    // For example timeout 5000 with both option sets zero sends 0x1388.
                    e.Value = v;
                }
                else
                {
                    // Without a folder, a negative HResult from the event replaces the proxy's; a
                    // non-negative one leaves it as sent.
                    if (args2.HResult < 0)
                        e.HResult = args2.HResult;
                }

                break;
            case IcpServerCommand.Dispose:
                // Removes whatever state the cookie holds for this client, such as enumerators,
                // content or property stores.
                IpcCookie.RemoveNative(e.Cookie, e.ClientProcessId);
                e.HResult = 0;
                break;
            case IcpServerCommand.PropertyStoreInit:
                this.OnPropertyStoreInit(e);
                break;
            case IcpServerCommand.GetDefaultColumn:
                ShellFolder folder1 = this.GetFolder(e.IdList);
                if (folder1 != null)
                {
                    int sc = folder1.GetDefaultSortedColumn();
                    int dc = folder1.GetDefaultDisplayColumn();
                    // skip logging, it would be called too many times
                    if (sc >= 0 || dc >= 0)
                    {
                        // The sorted column goes in the upper 32 bits and the display column in
                        // the lower, so sorted 2 and display 5 gives 0x0000000200000005.
                        e.Value = ((long)sc) << 32 | (long)dc;
                        e.HResult = 0;
                    }
                }

                break;
            case IcpServerCommand.PropertyStoreCommit:
                PropertyStore ps = IpcCookie.GetPropertyStore(e.Cookie, e.ClientProcessId);
                // Commits the property snapshot created by OnPropertyStoreInit; a missing snapshot
                // still reports S_OK.
                ps?.Commit();
                e.HResult = 0;
                break;
            case IcpServerCommand.PropertyStoreGetCount:
                PropertyStore ps_ = IpcCookie.GetPropertyStore(e.Cookie, e.ClientProcessId);
                // A missing snapshot reports a count of 0.
                e.Value = ps_?.Count ?? 0;
                e.HResult = 0;
                break;
            case IcpServerCommand.CheckListItemCookie:
                List<ShellItem> si = IpcCookie.GetShellItemList(e.Cookie, e.ClientProcessId);
                // 1 when a selection list is still cached under the cookie, 0 otherwise.
                e.Value = si != null ? 1 : 0;
                e.HResult = 0;
                break;
            case IcpServerCommand.Flags:
                break;
            }
        }

        private void IpcServer_FolderGetColumn(object sender, IpcServerFolderGetColumnEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            ShellFolder folder = this.GetFolder(e.IdList);
            if (folder != null && e.ColumnIndex >= 0)
            {
                // An index past the end gives E_FAIL; a negative index leaves HResult unchanged.
                if (e.ColumnIndex >= folder.Columns.Count)
                {
                    e.HResult = unchecked((int)0x80004005); // E_FAIL
                    return;
                }

                e.Property = folder.Columns[e.ColumnIndex].PropertyKey;
                e.HResult = 0; // S_OK
            }
        }

        private void IpcServer_FolderGetDefaultColumnState(object sender, IpcServerFolderGetDefaultColumnStateEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            ShellFolder folder = this.GetFolder(e.IdList);
            // Out-of-range indexes, including negative ones, leave HResult unchanged.
            if (folder != null 
                && e.ColumnIndex >= 0 && e.ColumnIndex < folder.Columns.Count)
            {
                e.State = folder.Columns[e.ColumnIndex].State;
                e.HResult = 0; // S_OK
            }
        }

        private void IpcServer_FolderGetPaneState(object sender, IpcServerFolderGetPaneStateEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            ShellFolder folder = this.GetFolder(e.IdList);
            if (folder != null)
            {
                // The pane state comes from the folder; only an unresolved folder leaves HResult
                // unchanged.
                e.State = folder.GetPaneState(e.Pane);
                e.HResult = 0; // S_OK
            }
        }

        private void IpcServer_ItemIsPropertyWritable(object sender, IpcServerItemIsPropertyWritableEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            ShellItem item = this.GetItem(e.IdList);
            if (item != null)
            {
                // Column-id keys are mapped to the real property key before asking the item.
                var realKey = GetRealPropertyKey(item.Parent, e.Property);
                e.IsWritable = item.IsPropertyWritable(realKey);
                e.HResult = 0;
            }
            else
                this.LogNotFound(e.IdList);
        }

        private void IpcServer_ItemSetPropertyValue(object sender, IpcServerItemSetPropertyValueEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            ShellItem item = this.GetItem(e.IdList);
            if (item != null)
            {
                var realKey = GetRealPropertyKey(item.Parent, e.Property);
                // The unwrapped value is stored with the mapped key, matching the key used for
                // reads.
                item.SetPropertyValue(realKey, e.Value.Value);
                e.HResult = 0;
            }
            else
                this.LogNotFound(e.IdList);
        }

        /// <summary>
        /// Called when IpcServer is preparing PropVariant.
        /// </summary>
        /// <param name="input">The value to be converted.</param>
        /// <param name="output">The output.</param>
        /// <returns><see langword="true"/> if <paramref name="output"/> contains a valid value, <see langword="
        /// false"/> otherwise.</returns>
        protected virtual bool TryConvertForPropVariantWrapping(object input, out object output)
        {
            // Association elements become strings made of one character '0' plus the element type
            // and then the class; type 1 with ".txt" gives "1.txt", while type 10 gives a ':'
            // prefix.
            var collection = input as IEnumerable<AssociationElement>;
            if (collection != null)
            {
                List<string> sl = new List<string>();
                foreach (var v in collection)
                {
                    char c = (char)('0' + (byte)v.Type);
                    sl.Add(c.ToString() + v.Class);
                }
                output = sl;
                return true;
            }

            var pdl = input as PropertyDescriptionList;
            if (pdl != null)
            {
                // A property description list is sent in its string form.
                output = pdl.ToString();
                return true;
            }

            output = null;
            return false;
        }

        /// <summary>
        /// Maps a key in the folder-column format set to the property key of that column, so for
        /// example Id 2 becomes Columns[2].PropertyKey; other keys and out-of-range ids pass
        /// through.
        /// </summary>
        private static PropertyKey GetRealPropertyKey(ShellFolder folder, PropertyKey pk)
        {
            if (folder == null)
                return pk;
            if (pk.FormatId != PropertyKey.PSGUID_FOLDER_COLUMNID)
                return pk;
            if (pk.Id < 0 || pk.Id >= folder.Columns.Count)
                return pk;
            return folder.Columns[pk.Id].PropertyKey;
        }

        private void IpcServer_ItemGetPropertyValue(object sender, IpcServerItemGetPropertyValueEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            // A request without an id list is about the root and is answered from
            // TryGetRootPropertyValue; a missing value still reports S_OK with an empty variant.
            if (e.IdList == null)
            {
                if (this.TryGetRootPropertyValue(e.Property, out object rootValue))
                {
                    if (TryConvertForPropVariantWrapping(rootValue, out object converted))
                    {
                        e.Value = new PropVariant(converted);
                    }
                    else
                    {
                        e.Value = new PropVariant(rootValue);
                    }
                }
                else
                {
                    e.Value = PropVariant.Empty;
                }
                e.HResult = 0; // S_OK
                return;
            }

            ShellItem item = this.GetItem(e.IdList);
            if (item != null)
            {
                var realKey = GetRealPropertyKey(item.Parent, e.Property);
                // Try to get a cached value
                if (e.Cookie != 0)
                {
                    // The snapshot made by OnPropertyStoreInit for this cookie is checked before
                    // asking the item.
                    PropertyStore ps = IpcCookie.GetPropertyStore(e.Cookie, e.ClientProcessId);
                    if (ps != null && ps.TryGetValue(realKey, out var cachedValue))
                    {
                        e.Value = new PropVariant(cachedValue);
                        e.HResult = 0; // S_OK
                        return;
                    }
                }

                // In case the PropertyStore cache does not contain a value,
                // forward the retrieval
                if (item.TryGetPropertyValue(realKey, out object itemValue))
                {
                    // A value that is already a PropVariant is passed on without wrapping.
                    if (itemValue is PropVariant propValue)
                    {
                        e.Value = propValue;
                    }
                    else if (TryConvertForPropVariantWrapping(itemValue, out object converted))
                    {
                        e.Value = new PropVariant(converted);
                    }
                    else
                    {
                        e.Value = new PropVariant(itemValue);
                    }
                }
                else
                {
                    // A resolved item without a value for the key still reports S_OK with an empty
                    // variant.
                    e.Value = PropVariant.Empty;
                }
                e.HResult = 0; // S_OK
                return;
            }

            // No object exists for the list, so the parent folder is asked for the child's value
            // through its relative id list.
            ShellItemIdList parent = e.IdList.Parent;
            if (parent != null)
            {
                ShellFolder pitem = this.GetFolder(parent);
                if (pitem != null)
                {
                    ShellItemIdList child = e.IdList.RelativeFromParent;
                    if (child != null)
                    {
                        PropertyKey realKey = GetRealPropertyKey(pitem, e.Property);
                        if (pitem.TryGetPropertyValue(child, realKey, out object itemValue))
                        {
                            if (itemValue is PropVariant propValue)
                            {
                                e.Value = propValue;
                            }
                            else if (TryConvertForPropVariantWrapping(itemValue, out object converted))
                            {
                                e.Value = new PropVariant(converted);
                            }
                            else
                            {
                                e.Value = new PropVariant(itemValue);
                            }
                            e.HResult = 0; // S_OK
                            return;
                        }
                    }
                }
            }

            // Reached when neither the item nor its parent could answer; HResult is left
            // unchanged.
            this.LogNotFound(e.IdList, getPath: true, extra: " for getting Property  '[" + e.Property.ToString() + "]");
        }

        /// <summary>
        /// Occurs when an item can't be found.
        /// </summary>
        /// <param name="notFound">The not found parameters.</param>
        protected virtual void LogNotFound(NotFoundParameters notFound,
            [CallerMemberName] string methodName = null)
        {
        }

        /// <summary>
        /// Packs the arguments into NotFoundParameters for the overridable LogNotFound; hr defaults
        /// to 0.
        /// </summary>
        private void LogNotFound(ShellItemIdList idl, bool getPath = false, string extra = null, int hr = 0,
            [CallerMemberName] string methodName = null)
        {
            this.LogNotFound(new NotFoundParameters {
                IdList = idl,
                HResult = hr,
                Extra = extra
            }, methodName);
        }

        /// <summary>
        /// Its setters are internal, so code outside this assembly can read the values but not
        /// change them.
        /// </summary>
        protected sealed class NotFoundParameters
        {
            public ShellItemIdList IdList { get; internal set;  }

            public int HResult { get; internal set; }

            public string Extra { get; internal set; }
        }

        /// <summary>
        /// Numbered like the shell's GetCommandString request types; GCS_INVALID is the default
        /// used when the proxy sends no Type.
        /// </summary>
        private enum GCS : int
        {
            GCS_INVALID = -1,
            GCS_VERBA = 0,
            GCS_HELPTEXTA = 1,
            GCS_VALIDATEA = 2,
            GCS_VERBW = 4,
            GCS_HELPTEXTW = 5,
            GCS_VALIDATEW = 6,
            GCS_VERBICONW = 20,
        }

        private enum INNER_MENU_TYPE : int
        {
            INNER_MENU_TYPE_NONE = 0,
            INNER_MENU_TYPE_NEW = 1,
            INNER_MENU_TYPE_SENDTO = 2,
        }

        /// <summary>
        /// Takes a frozen snapshot of an item's properties for a cookie; later property reads,
        /// index lookups, commits and counts on that cookie use it.
        /// </summary>
        private void OnPropertyStoreInit(IpcServerCommandEventArgs e)
        {
            if (e.Cookie == 0)
                return;
            if (e.IdList == null)
                return;

            var item = this.GetItem(e.IdList);
            if (item == null)
                return;

            // The clone is frozen through the item so later changes to the item do not alter the
            // snapshot.
            var ps = item.PropertyStore.Clone();
            item.FreezePropertyStore(ps);
            IpcCookie.AssociatePropertyStore(e.Cookie, e.ClientProcessId, ps);

            e.HResult = 0;
        }

        private void IpcServer_ItemGetProperty(object sender, IpcServerItemGetPropertyEventArgs e)
        {
            if (this.NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            ShellItem item = this.GetItem(e.IdList);
            if (item != null)
            {
                // Try to get a cached value
                if (e.Cookie != 0)
                {
                    // The snapshot for this cookie is checked first; the item is asked only when
                    // it has no key at that index.
                    PropertyStore ps = IpcCookie.GetPropertyStore(e.Cookie, e.ClientProcessId);
                    if (ps != null && ps.TryGetAt(e.Index, out var cachedValue))
                    {
                        e.Property = cachedValue;
                        e.HResult = 0; // S_OK
                        return;
                    }
                }

                // In case the PropertyStore cache does not contain a value,
                // forward the retrieval
                if (item.TryGetPropertyAt(e.Index, out PropertyKey pk))
                {
                    e.Property = pk;
                    e.HResult = 0; // S_OK
                    return;
                }
            }
            else
                this.LogNotFound(e.IdList);
        }

        #region IDisposable

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><see langword="true" /> to release both managed and unmanaged resources; <see
        /// langword="false" /> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag is set before stopping so a second call does nothing.
            if (!this.IsDisposed)
            {
                this.IsDisposed = true;
                // Runs for both explicit disposal and finalization, and stops the server while
                // waiting for running calls to complete.
                this.Stop();
            }
        }

        ~ShellFolderServer()
        {
            // The finalizer passes false, but Dispose(bool) still calls Stop.
            this.Dispose(false);
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Finalization is suppressed once disposal has already stopped the server.
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
