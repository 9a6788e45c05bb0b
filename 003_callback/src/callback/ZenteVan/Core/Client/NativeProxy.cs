// Boundary to the native shell proxy. The proxy is a native DLL (the "casfs*.dll" family) that
// Explorer loads as the folder, context menu and overlay handler and that this process loads too; it
// is not part of this library and not on this machine. Everything managed code asks of it goes
// through this class: the DLL is loaded with NativeLibrary and reached only through the exports
// named in NativeProxy.Exports, with the signatures of the delegates beside them (stdcall, HRESULT
// results, UTF-16 strings, strings handed back allocated with CoTaskMemAlloc). IpcServer takes its
// native procedures from here as well.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using callback.ZenteVan.Core.Ipc;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsShell;
using Registry = Microsoft.Win32.Registry;
using RegistryKey = Microsoft.Win32.RegistryKey;

namespace callback.ZenteVan.Core.Client
{
    /// <summary>
    /// One native shell proxy DLL: its identity (class ids, license id, build configuration,
    /// architecture), its installed settings, and the IPC server that answers its calls.
    /// </summary>
    public sealed class NativeProxy
    {
        /// <summary>
        /// Proxy DLLs are found by this file name pattern. A name of the form
        /// "casfs.&lt;build configuration&gt;.&lt;anything&gt;.dll" carries its build configuration as
        /// the second dot-separated segment.
        /// </summary>
        internal const string DllSearchPattern = "casfs*.dll";

        /// <summary>
        /// Parent of the per-proxy project keys (under HKCU or HKLM) that hold the installed
        /// settings the native proxy reads. The project key itself is this name followed by
        /// <see cref="ProxyId"/> in braced upper-case form.
        /// </summary>
        internal const string ProjectsKeyName = @"SOFTWARE\OBSARIO Shell\Projects\";

        /// <summary>
        /// Names of the native exports this library calls.
        /// </summary>
        internal static class Exports
        {
            public const string GetInfo = "ProxyGetInfo";
            public const string Initialize = "ProxyInitialize";
            public const string Register = "ProxyRegister";
            public const string GetOverlayIconId = "ProxyGetOverlayIconId";
            public const string ServerStart = "ServerStart";
            public const string ServerStop = "ServerStop";
            public const string ServerTrace = "ServerTrace";
            public const string RefreshShellViews = "ShellRefreshViews";
            public const string ResetShellThumbnail = "ShellResetThumbnail";
            public const string CreateFileSystemBindData = "ShellCreateFileSystemBindData";
            public const string CreateDataObject = "ShellCreateDataObject";
            public const string DictionaryCreate = "DictionaryCreate";
            public const string DictionarySerializeValue = "DictionarySerializeValue";
            public const string DictionaryDeserializeValue = "DictionaryDeserializeValue";
            public const string DictionaryDeserialize = "DictionaryDeserialize";
        }

        /// <summary>
        /// What ProxyGetInfo reports about the DLL.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct PROXY_INFO
        {
            public Guid ProxyId;
            public Guid FolderId;
            public Guid InterfaceId;
            public Guid GenericHandlerId;
            public Guid ExplorerCommandHandlerId;
            public Guid LibId;
            public Guid TraceId;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string LicenseId;
            /// <summary>
            /// Milliseconds the proxy keeps item id lists it handed out.
            /// </summary>
            public int CachedPidlDuration;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetInfoProc(out PROXY_INFO info);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate int InitializeProc(string runtimeKey, string product);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate int RegisterProc(int processId, string commandLine, string operation, string arguments,
            string workingDirectory, uint showOption, uint timeToWait);

        /// <summary>
        /// Returns S_FALSE past the last overlay icon.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetOverlayIconIdProc(int index, out Guid classId);

        private static readonly object _lock = new object();
        private static readonly List<NativeProxy> _proxies = new List<NativeProxy>();
        private static bool _discovered;

        /// <summary>
        /// License id used to find the default proxy when none was added by path.
        /// </summary>
        internal static string licenseID;

        private readonly Lazy<IpcServer> _ipcServer;
        private readonly object _loadLock = new object();
        private IntPtr _module;
        private PROXY_INFO _info;
        private bool _added;

        private NativeProxy(string dllPath)
        {
            DllPath = dllPath;
            Architecture = GetArchitecture(dllPath);
            var parts = Path.GetFileName(dllPath).Split('.');
            BuildConfiguration = parts.Length > 2 ? parts[1] : string.Empty;
            _ipcServer = new Lazy<IpcServer>(() => new IpcServer(this), true);
        }

        /// <summary>
        /// Gets the proxy this process works with: the first one added by path, otherwise the one
        /// of the current license id.
        /// </summary>
        public static NativeProxy Default
        {
            get
            {
                lock (_lock)
                {
                    var added = _proxies.FirstOrDefault(p => p._added);
                    if (added != null)
                        return added;
                }

                return GetByLID(licenseID) ?? throw new ZenteVanCoreException("SHB0020: Cannot find a native proxy DLL.");
            }
        }

        /// <summary>
        /// Gets every proxy known to this process: those added by path and those found beside this
        /// library, of any architecture.
        /// </summary>
        public static IReadOnlyList<NativeProxy> All
        {
            get
            {
                lock (_lock)
                {
                    if (!_discovered)
                    {
                        _discovered = true;
                        foreach (var dir in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(typeof(NativeProxy).Assembly.Location) }.Distinct(StringComparer.OrdinalIgnoreCase))
                        {
                            foreach (var path in FindDlls(dir))
                            {
                                if (!_proxies.Any(p => p.DllPath.EqualsIgnoreCase(path, false)))
                                    _proxies.Add(new NativeProxy(path));
                            }
                        }
                    }
                    return _proxies.ToArray();
                }
            }
        }

        public string DllPath { get; }

        public NativeProxyArchitecture Architecture { get; }

        public string BuildConfiguration { get; }

        public string LicenseId => Info.LicenseId;

        public Guid ProxyId => Info.ProxyId;

        public Guid FolderId => Info.FolderId;

        public Guid InterfaceId => Info.InterfaceId;

        public Guid GenericHandlerId => Info.GenericHandlerId;

        public Guid ExplorerCommandHandlerId => Info.ExplorerCommandHandlerId;

        public Guid LibId => Info.LibId;

        public Guid TraceId => Info.TraceId;

        public TimeSpan CachedPidlDuration => TimeSpan.FromMilliseconds(Info.CachedPidlDuration);

        /// <summary>
        /// Gets whether the IPC calls are served impersonating the calling client.
        /// </summary>
        public bool IsImpersonatingClient => IpcServer.ImpersonateClient;

        /// <summary>
        /// Gets the display name installed for the folder.
        /// </summary>
        public string DisplayName => GetProjectValue("DisplayName") as string;

        /// <summary>
        /// Gets the installed namespace location (one of <see cref="NamespaceLocations"/>).
        /// </summary>
        public string Location => GetProjectValue("Location") as string;

        public string RefreshButtonText => GetProjectValue("RefreshButtonText") as string;

        public string IpcErrorText => GetProjectValue("IpcErrorText") as string;

        public SFGAO Attributes => (SFGAO)unchecked((uint)Convert.ToInt64(GetProjectValue("Attributes") ?? 0L));

        /// <summary>
        /// Gets the known folder that holds the folder: the location names are those of the
        /// FOLDERID constants, except for the few shell roots mapped here.
        /// </summary>
        public Guid LocationFolderId
        {
            get
            {
                var location = Location;
                if (string.IsNullOrEmpty(location))
                    return Guid.Empty;

                switch (location)
                {
                    case NamespaceLocations.MyComputer: return FOLDERID.FOLDERID_ComputerFolder;
                    case NamespaceLocations.ControlPanel: return FOLDERID.FOLDERID_ControlPanelFolder;
                    case NamespaceLocations.NetworkNeighborhood:
                    case NamespaceLocations.EntireNetwork: return FOLDERID.FOLDERID_NetworkFolder;
                    case NamespaceLocations.PrintersAndFaxes: return FOLDERID.FOLDERID_PrintersFolder;
                    case NamespaceLocations.FontsFolder: return FOLDERID.FOLDERID_Fonts;
                }

                var constant = typeof(FOLDERID).GetField("FOLDERID_" + location);
                return constant != null ? (Guid)constant.GetValue(null) : Guid.Empty;
            }
        }

        internal string ProjectKeyName => ProjectsKeyName + ProxyId.ToString("B").ToUpperInvariant();

        internal IpcServer IpcServer => _ipcServer.Value;

        private PROXY_INFO Info
        {
            get
            {
                EnsureLoaded();
                return _info;
            }
        }

        /// <summary>
        /// Adds (or finds) the proxy at a DLL path and loads it.
        /// </summary>
        public static NativeProxy AddProxy(string dllPath)
        {
            if (string.IsNullOrEmpty(dllPath))
                throw new ArgumentNullException(nameof(dllPath));

            dllPath = Path.GetFullPath(dllPath);
            if (!File.Exists(dllPath))
                throw new ZenteVanCoreException("SHB0020: Cannot load native proxy DLL '" + dllPath + "'.");

            NativeProxy proxy;
            lock (_lock)
            {
                proxy = _proxies.FirstOrDefault(p => p.DllPath.EqualsIgnoreCase(dllPath, false));
                if (proxy == null)
                {
                    proxy = new NativeProxy(dllPath);
                    _proxies.Insert(_proxies.Count(p => p._added), proxy);
                }
            }

            proxy.EnsureLoaded();
            proxy._added = true;
            return proxy;
        }

        /// <summary>
        /// Adds the proxy a configuration names: its NativeDllPath is the DLL itself, or a directory
        /// holding the DLL of this process's architecture (and of its BuildConfiguration when set).
        /// </summary>
        public static NativeProxy AddProxy(ShellFolderConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            var path = configuration.NativeDllPath;
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
            {
                var arch = CurrentArchitecture;
                path = FindDlls(path)
                    .Select(p => new NativeProxy(p))
                    .FirstOrDefault(p => p.Architecture == arch &&
                        (string.IsNullOrEmpty(configuration.BuildConfiguration) || p.BuildConfiguration.EqualsIgnoreCase(configuration.BuildConfiguration)))
                    ?.DllPath ?? throw new ZenteVanCoreException("SHB0020: Cannot find a native proxy DLL in '" + path + "'.");
            }

            return AddProxy(path);
        }

        /// <summary>
        /// Gets the loadable proxy of a license id, or the first loadable one when the id is empty;
        /// null when there is none.
        /// </summary>
        public static NativeProxy GetByLID(string lid)
        {
            var arch = CurrentArchitecture;
            foreach (var proxy in All.Where(p => p.Architecture == arch))
            {
                if (!proxy.TryLoad())
                    continue;

                if (string.IsNullOrEmpty(lid) || lid.EqualsIgnoreCase(proxy.LicenseId))
                    return proxy;
            }
            return null;
        }

        /// <summary>
        /// Gets the file name (or full path) of the proxy DLL of an architecture found in a
        /// directory, or among all known proxies when the directory is null.
        /// </summary>
        public static string GetNativeAssemblyName(NativeProxyArchitecture architecture, string directoryPath, bool throwIfNotFound, bool fullPath)
        {
            var paths = directoryPath != null ? FindDlls(directoryPath) : All.Select(p => p.DllPath);
            var path = paths.FirstOrDefault(p => GetArchitecture(p) == architecture);
            if (path == null)
            {
                if (throwIfNotFound)
                    throw new ZenteVanCoreException("SHB0020: Cannot find a native proxy DLL for architecture " + architecture + ".");
                return null;
            }
            return fullPath ? path : Path.GetFileName(path);
        }

        /// <summary>
        /// Hands the proxy the runtime key and product; the native side checks the key.
        /// </summary>
        internal void Initialize(string runtimeKey, string product)
        {
            ThrowOnError(GetProc<InitializeProc>(Exports.Initialize)(runtimeKey, product), "SHB0020: Native proxy initialization failed");
        }

        /// <summary>
        /// Tells the proxy that this process hosts its server, and how to start it when it is not
        /// running (nothing to start when ServerStart is null).
        /// </summary>
        public void Register(ShellFolderRegistration registration)
        {
            if (registration == null)
                throw new ArgumentNullException(nameof(registration));

            var start = registration.ServerStart;
            var hr = GetProc<RegisterProc>(Exports.Register)(Environment.ProcessId, start?.CommandLine, start?.Operation,
                start?.Arguments, start?.WorkingDirectory, start?.ShowOption ?? 0, start?.TimeToWait ?? 0);
            ThrowOnError(hr, "SHB0020: Native proxy registration failed");
        }

        /// <summary>
        /// Gets the class ids of the proxy's overlay icon handlers, in icon order.
        /// </summary>
        internal IReadOnlyList<Guid> GetOverlayIconIds()
        {
            var proc = GetProc<GetOverlayIconIdProc>(Exports.GetOverlayIconId);
            var ids = new List<Guid>();
            for (int i = 0; ; i++)
            {
                int hr = proc(i, out var id);
                if (hr != 0)
                {
                    if (hr < 0)
                        ThrowOnError(hr, "SHB0020: Cannot read the native proxy's overlay icons");
                    return ids;
                }
                ids.Add(id);
            }
        }

        /// <summary>
        /// Opens the project key, per user first, then per machine; null when not installed.
        /// </summary>
        internal RegistryKey OpenProjectKey()
        {
            return Registry.CurrentUser.OpenSubKey(ProjectKeyName, false) ?? Registry.LocalMachine.OpenSubKey(ProjectKeyName, false);
        }

        private object GetProjectValue(string name)
        {
            using (var key = OpenProjectKey())
            {
                return key?.GetValue(name, null);
            }
        }

        /// <summary>
        /// Gets a native export as a delegate; the DLL is loaded on first use.
        /// </summary>
        internal T GetProc<T>(string name) where T : Delegate
        {
            EnsureLoaded();
            if (!NativeLibrary.TryGetExport(_module, name, out var address))
                throw new ZenteVanCoreException("SHB0020: The native proxy DLL '" + DllPath + "' has no export '" + name + "'.");
            return Marshal.GetDelegateForFunctionPointer<T>(address);
        }

        internal static void ThrowOnError(int hr, string message)
        {
            if (hr < 0)
                throw new ZenteVanCoreException(message + " (0x" + hr.ToString("X8") + ").", Marshal.GetExceptionForHR(hr));
        }

        private bool TryLoad()
        {
            try
            {
                EnsureLoaded();
                return true;
            }
            catch (Exception ex) when (ex is ZenteVanCoreException || ex is DllNotFoundException || ex is BadImageFormatException)
            {
                return false;
            }
        }

        private void EnsureLoaded()
        {
            if (_module != IntPtr.Zero)
                return;

            lock (_loadLock)
            {
                if (_module != IntPtr.Zero)
                    return;

                if (Architecture != CurrentArchitecture)
                    throw new ZenteVanCoreException("SHB0020: The native proxy DLL '" + DllPath + "' is built for " + Architecture + ", this process runs " + CurrentArchitecture + ".");

                var module = NativeLibrary.Load(DllPath);
                if (!NativeLibrary.TryGetExport(module, Exports.GetInfo, out var address))
                    throw new ZenteVanCoreException("SHB0020: '" + DllPath + "' is not a native proxy DLL.");

                ThrowOnError(Marshal.GetDelegateForFunctionPointer<GetInfoProc>(address)(out _info), "SHB0020: Cannot read the native proxy's information");
                Volatile.Write(ref _module, module);
            }
        }

        private static IEnumerable<string> FindDlls(string directoryPath)
        {
            if (string.IsNullOrEmpty(directoryPath) || !Directory.Exists(directoryPath))
                return Array.Empty<string>();
            return Directory.GetFiles(directoryPath, DllSearchPattern).OrderBy(p => p, StringComparer.OrdinalIgnoreCase);
        }

        private static NativeProxyArchitecture CurrentArchitecture
        {
            get
            {
                switch (RuntimeInformation.ProcessArchitecture)
                {
                    case System.Runtime.InteropServices.Architecture.X86: return NativeProxyArchitecture.x86;
                    case System.Runtime.InteropServices.Architecture.X64: return NativeProxyArchitecture.x64;
                    case System.Runtime.InteropServices.Architecture.Arm64: return NativeProxyArchitecture.arm64;
                    default: return NativeProxyArchitecture.Invalid;
                }
            }
        }

        /// <summary>
        /// Reads the machine type from the DLL's PE header.
        /// </summary>
        private static NativeProxyArchitecture GetArchitecture(string path)
        {
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(path)))
                {
                    if (reader.ReadUInt16() != 0x5A4D) // "MZ"
                        return NativeProxyArchitecture.Invalid;

                    reader.BaseStream.Position = 0x3C;
                    reader.BaseStream.Position = reader.ReadInt32();
                    if (reader.ReadUInt32() != 0x00004550) // "PE\0\0"
                        return NativeProxyArchitecture.Invalid;

                    switch (reader.ReadUInt16())
                    {
                        case 0x014C: return NativeProxyArchitecture.x86;
                        case 0x8664: return NativeProxyArchitecture.x64;
                        case 0xAA64: return NativeProxyArchitecture.arm64;
                        default: return NativeProxyArchitecture.Invalid;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return NativeProxyArchitecture.Invalid;
            }
        }
    }
}
