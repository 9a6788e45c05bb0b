// The managed side of the IPC between the native shell proxy and this process. The proxy DLL
// (Explorer's folder, context menu and overlay handler) is not here; this class crosses into it only
// through NativeProxy, whose top comment lists the exports. The proxy runs the RPC endpoint itself;
// at ServerStart it is handed one ServerCallback, through which every request arrives: an IPC_CALL
// header (request kind, caller, RPC binding handle, object cookie) and two of the proxy's native
// dictionaries, one holding the request's parameters and one receiving the answer, under the key
// names used below. The callback's result is the request's HRESULT.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using callback.ZenteVan.Core.Client;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;
using IFileSystemBindData2 = ShellN.IFileSystemBindData2;
using Registry = Microsoft.Win32.Registry;
using RegistryKey = Microsoft.Win32.RegistryKey;
using RegistryValueKind = Microsoft.Win32.RegistryValueKind;
using STATSTG = callback.ZenteVan.Core.WindowsShell.STATSTG;

namespace callback.ZenteVan.Core.Ipc
{
    /// <summary>
    /// Serves the calls of one native proxy: raises one event per request kind, and installs,
    /// uninstalls and starts the proxy's shell extensions.
    /// </summary>
    internal sealed class IpcServer
    {
        /// <summary>
        /// How the server stops; <see cref="ServerStopOptions"/> values cast to these.
        /// </summary>
        [Flags]
        internal enum SERVER_STOP_FLAGS
        {
            /// <summary>
            /// With no flags, Stop only lowers the shared start count. It reaches the proxy only
            /// when this was the last started server object, and it does not wait for calls in
            /// progress.
            /// </summary>
            SERVER_STOP_NONE = 0x0,
            /// <summary>
            /// Waits for the calls in progress to complete.
            /// </summary>
            SERVER_STOP_WAIT_FOR_CALLS = 0x1,
            /// <summary>
            /// Stops listening for every server object of this process at once.
            /// </summary>
            SERVER_STOP_STOP_LISTENING = 0x2,
        }

        /// <summary>
        /// The dictionary command a drag and drop parameter request is made for; the values are
        /// those of <see cref="IcpServerDictionaryCommand"/>.
        /// </summary>
        internal enum PROXY_DICTIONARY_COMMAND_ID
        {
            /// <summary>
            /// Each member is defined from the matching IcpServerDictionaryCommand member.
            /// Renumbering that enum therefore renumbers these too, and the two stay equal when
            /// cast either way.
            /// </summary>
            IDCI_Min = (int)IcpServerDictionaryCommand.Unused,
            IDCI_DragEnter = (int)IcpServerDictionaryCommand.DragEnter,
            IDCI_DragOver = (int)IcpServerDictionaryCommand.DragOver,
            IDCI_DragLeave = (int)IcpServerDictionaryCommand.DragLeave,
            IDCI_Drop = (int)IcpServerDictionaryCommand.Drop,
            IDCI_DFM_DIDDRAGDROP = (int)IcpServerDictionaryCommand.DidDragDrop,
        }

        /// <summary>
        /// Column management event; values above MCET_Min are cast to <see cref="ManageColumnsEventType"/>.
        /// </summary>
        internal enum MANAGE_COLUMNS_EVENT_TYPE
        {
            /// <summary>
            /// No event members are declared here. Zero is only the bound that every cast event
            /// value lies above.
            /// </summary>
            MCET_Min = 0,
        }

        /// <summary>
        /// Folder settings request; values above GFSET_Min are cast to <see cref="GetFolderSettingsEventType"/>.
        /// </summary>
        internal enum GET_FOLDER_SETTINGS_EVENT_TYPE
        {
            GFSET_Min = 0,
        }

        /// <summary>
        /// File dialog event (1 to 11), cast to <see cref="FileDialogEventType"/>. The first seven
        /// follow the IFileDialogEvents methods in order; OnClosed is the last.
        /// </summary>
        internal enum FILE_DIALOG_EVENT_TYPE
        {
            /// <summary>
            /// Only some events are named, so the numbers jump (5, 7, 11). The gaps must stay as
            /// they are, because FileDialogEventType is cast from these numbers and its OnClosed is
            /// also 11.
            /// </summary>
            FDET_Min = 0,
            FDET_OnShareViolation = 5,
            FDET_OnOverwrite = 7,
            FDET_OnClosed = 11,
        }

        /// <summary>
        /// Context menu callback messages (shlobj_core.h DFM_*).
        /// </summary>
        internal enum DFM_MESSAGE
        {
            /// <summary>
            /// These are the shell's own DFM_* numbers. Changing one makes the message no longer
            /// match what the shell sends.
            /// </summary>
            DFM_MERGECONTEXTMENU = 1,
            DFM_MERGECONTEXTMENU_TOP = 10,
            DFM_MERGECONTEXTMENU_BOTTOM = 17,
        }

        /// <summary>
        /// The kind of request the proxy makes; each raises the event of the same name.
        /// </summary>
        internal enum IPC_REQUEST
        {
            /// <summary>
            /// Numbering starts at 1, so a zero Request matches no case in OnCall and gets
            /// E_NOTIMPL. The rest count up from here: DictionaryCommand is 2, FolderEnumInit is 3,
            /// and so on to ImageGetLocation at 21. Inserting a member renumbers every later one.
            /// </summary>
            Command = 1,
            DictionaryCommand,
            FolderEnumInit,
            FolderEnumNext,
            FolderGetColumn,
            FolderGetDefaultColumnState,
            FolderGetPaneState,
            FolderParseDisplayName,
            ItemCompare,
            ItemGetAttributes,
            ItemGetDisplayName,
            ItemGetProperty,
            ItemGetPropertyValue,
            ItemSetPropertyValue,
            ItemIsPropertyWritable,
            ItemStreamInit,
            ItemStreamRead,
            ItemStreamSeek,
            ItemStreamStat,
            IconGetLocation,
            ImageGetLocation,
        }

        /// <summary>
        /// The header of every request; ClientPrincipalName stays owned by the proxy.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct IPC_CALL
        {
            /// <summary>
            /// The layout is sequential because OnCall receives this header by reference from
            /// native code. The field order and widths must match the proxy's struct, or every
            /// later field is read at the wrong offset. OnCall switches on this value.
            /// </summary>
            public IPC_REQUEST Request;
            /// <summary>
            /// Passed unchanged to the constructor of every event's arguments, together with
            /// Handle, InterfaceId, ObjectId and ClientProcessId.
            /// </summary>
            public long ContextCookie;
            public IntPtr Handle;
            public Guid InterfaceId;
            public Guid ObjectId;
            /// <summary>
            /// Reaches handlers as e.ClientProcessId. ExplorerCommandServer uses it, together with
            /// the cookie, to look up a command through IpcCookie.
            /// </summary>
            public int ClientProcessId;
            /// <summary>
            /// OnCall copies it at once with PtrToStringUni into a managed string. A zero pointer
            /// gives a null name.
            /// </summary>
            public IntPtr ClientPrincipalName;
            /// <summary>
            /// Copied only into the arguments of requests that address a per-object state: Command,
            /// enumeration, property and stream requests. Dictionary commands carry their own
            /// cookie under "IpcCookie" in their nested input.
            /// </summary>
            public long Cookie;
        }

        /// <summary>
        /// The information the proxy passes with an on-demand (cloud files) callback, laid out as
        /// CF_CALLBACK_INFO (cfapi.h); the strings and the process information stay owned by the
        /// proxy for the duration of the callback.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct SB_CALLBACK_INFO
        {
            /// <summary>
            /// The field order and widths follow CF_CALLBACK_INFO. Removing or resizing one field
            /// shifts every field after it.
            /// </summary>
            public int StructSize;
            public long ConnectionKey;
            public IntPtr CallbackContext;
            public IntPtr VolumeGuidName;
            /// <summary>
            /// FullPath reads this pointer and NormalizedPath as UTF-16 strings each time it is
            /// used. It is valid only while the proxy keeps the callback information alive.
            /// </summary>
            public IntPtr VolumeDosName;
            public int VolumeSerialNumber;
            public long SyncRootFileId;
            public IntPtr SyncRootIdentity;
            public int SyncRootIdentityLength;
            public long FileId;
            public long FileSize;
            public IntPtr FileIdentity;
            public int FileIdentityLength;
            public IntPtr NormalizedPath;
            public long TransferKey;
            public byte PriorityHint;
            public IntPtr CorrelationVector;
            /// <summary>
            /// Zero when the proxy has no process information. ProcessInfo then returns null
            /// instead of reading the structure.
            /// </summary>
            public IntPtr ProcessInfoPointer;
            public long RequestKey;

            /// <summary>
            /// The volume's DOS name followed by the path normalized to the volume.
            /// </summary>
            public string FullPath => Marshal.PtrToStringUni(VolumeDosName) + Marshal.PtrToStringUni(NormalizedPath);

            /// <summary>
            /// The process that caused the callback, when the proxy knows it.
            /// </summary>
            public SB_PROCESS_INFO? ProcessInfo => ProcessInfoPointer == IntPtr.Zero ? (SB_PROCESS_INFO?)null : new SB_PROCESS_INFO(Marshal.PtrToStructure<CF_PROCESS_INFO>(ProcessInfoPointer));
        }

        /// <summary>
        /// Read from ProcessInfoPointer with Marshal.PtrToStructure. Its string members are
        /// pointers into memory owned by the proxy, so SB_PROCESS_INFO copies the ones it keeps.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct CF_PROCESS_INFO
        {
            public int StructSize;
            public int ProcessId;
            public IntPtr ImagePath;
            public IntPtr PackageName;
            public IntPtr ApplicationId;
            public IntPtr CommandLine;
            public int SessionId;
        }

        /// <summary>
        /// A managed copy of CF_PROCESS_INFO. The constructor turns each kept pointer into a string
        /// at once, so the values stay usable after the callback has returned.
        /// </summary>
        internal readonly struct SB_PROCESS_INFO
        {
            internal SB_PROCESS_INFO(CF_PROCESS_INFO info)
            {
                ProcessId = info.ProcessId;
                // PtrToStringUni returns null for a zero pointer. An image path, package name or
                // application id that the proxy leaves empty therefore reads as null.
                ImagePath = Marshal.PtrToStringUni(info.ImagePath);
                PackageName = Marshal.PtrToStringUni(info.PackageName);
                ApplicationId = Marshal.PtrToStringUni(info.ApplicationId);
            }

            public int ProcessId { get; }
            public string ImagePath { get; }
            public string PackageName { get; }
            public string ApplicationId { get; }
        }

        /// <summary>
        /// The call argument points at the proxy's header. The input and output arguments are
        /// IUnknown pointers to the two native dictionaries, and either may be zero; ToDictionary
        /// then supplies an empty dictionary.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int ServerCallback(ref IPC_CALL call, IntPtr input, IntPtr output);

        /// <summary>
        /// With the Unicode character set, ipcFormat crosses as a UTF-16 string. The callback
        /// crosses as a raw function pointer, not as a delegate.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate int ServerStartProc(string ipcFormat, IntPtr callback);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int ServerStopProc(SERVER_STOP_FLAGS flags, int timeout);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate void ServerTraceProc(TraceLevel level, string text);

        /// <summary>
        /// The native side gets only a pointer, so the length travels separately. A null array
        /// crosses as a null pointer with size 0.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int RefreshShellViewsProc(byte[] idList, int size, RefreshViewsOptions options);

        /// <summary>
        /// MarshalAs Bool passes waitForCompletion as a four-byte Win32 BOOL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int ResetShellThumbnailProc([MarshalAs(UnmanagedType.Bool)] bool waitForCompletion, byte[] idList, int size);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int CreateFileSystemBindDataProc([MarshalAs(UnmanagedType.Interface)] out IFileSystemBindData2 data);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int CreateDataObjectProc([MarshalAs(UnmanagedType.Interface)] out IDataObject dataObject);

        /// <summary>
        /// The four dictionary procedures are internal so that other types of the assembly can call
        /// the proxy's dictionary code through this server. Their fields are filled by
        /// HookNativeProcs like the private ones.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int DictionaryCreateProc([MarshalAs(UnmanagedType.Interface)] out IpcDictionary.IZenteVanDictionary dictionary);

        /// <summary>
        /// UnmanagedType.Struct on an object marshals the value as a VARIANT, in both the serialize
        /// and the deserialize direction.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int DictionarySerializeValueProc([MarshalAs(UnmanagedType.Interface)] IStream stream, [MarshalAs(UnmanagedType.Struct)] object value);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int DictionaryDeserializeValueProc([MarshalAs(UnmanagedType.Interface)] IStream stream, [MarshalAs(UnmanagedType.Struct)] out object value);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int DictionaryDeserializeProc([MarshalAs(UnmanagedType.Interface)] IStream stream, [MarshalAs(UnmanagedType.Interface)] out IpcDictionary.IZenteVanDictionary dictionary);

        /// <summary>
        /// HRESULT_FROM_WIN32(RPC_S_DUPLICATE_ENDPOINT): another process listens on the endpoint.
        /// </summary>
        private const int RPC_E_DUPLICATE_ENDPOINT = unchecked((int)0x800706CC);

        /// <summary>
        /// Relative to the chosen root. Under HKEY_CURRENT_USER this gives a per-user COM
        /// registration; under HKEY_LOCAL_MACHINE, a per-machine one.
        /// </summary>
        private const string ClassesKeyName = @"Software\Classes\CLSID\";
        private const string ExplorerKeyName = @"Software\Microsoft\Windows\CurrentVersion\Explorer\";
        /// <summary>
        /// Explorer's overlay handler list. InstallOverlayIcons and UninstallOverlayIcons always
        /// use it under HKEY_LOCAL_MACHINE.
        /// </summary>
        private const string OverlayIdentifiersKeyName = ExplorerKeyName + "ShellIconOverlayIdentifiers";

        /// <summary>
        /// Guards the hooking of the native procedures and every read or change of _startCount.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Read without the lock in HookNativeProcs and Trace. It is set only after every procedure
        /// field is assigned, so a reader that sees true also sees the delegates.
        /// </summary>
        private volatile bool _hooked;
        /// <summary>
        /// How many server objects have started on this proxy and not yet stopped. Only the change
        /// from 0 to 1 calls the proxy's ServerStart, and only the change back to 0 calls its
        /// ServerStop.
        /// </summary>
        private int _startCount;
        private ServerCallback _callback;
        private ServerStartProc _serverStart;
        private ServerStopProc _serverStop;
        private ServerTraceProc _serverTrace;
        private RefreshShellViewsProc _refreshShellViews;
        private ResetShellThumbnailProc _resetShellThumbnail;
        private CreateFileSystemBindDataProc _createFileSystemBindData;
        private CreateDataObjectProc _createDataObject;

        /// <summary>
        /// Filled by HookNativeProcs. They are null until HookNativeProcs has run.
        /// </summary>
        internal DictionaryCreateProc _dictionaryCreate;
        internal DictionarySerializeValueProc _dictionarySerializeValue;
        internal DictionaryDeserializeValueProc _dictionaryDeserializeValue;
        internal DictionaryDeserializeProc _dictionaryDeserialize;

        internal IpcServer(NativeProxy proxy)
        {
            // A null proxy is rejected here, because every procedure and forwarded property goes
            // through Proxy.
            Proxy = proxy ?? throw new ArgumentNullException(nameof(proxy));
        }

        /// <summary>
        /// With no handler attached, a request returns the HResult its arguments were created with.
        /// The answer is skipped when that HResult is E_NOTIMPL.
        /// </summary>
        public event EventHandler<IpcServerCommandEventArgs> Command;
        public event EventHandler<IpcServerDictionaryCommandEventArgs> DictionaryCommand;
        public event EventHandler<IpcServerFolderEnumInitEventArgs> FolderEnumInit;
        public event EventHandler<IpcServerFolderEnumNextEventArgs> FolderEnumNext;
        public event EventHandler<IpcServerFolderGetColumnEventArgs> FolderGetColumn;
        public event EventHandler<IpcServerFolderGetDefaultColumnStateEventArgs> FolderGetDefaultColumnState;
        public event EventHandler<IpcServerFolderGetPaneStateEventArgs> FolderGetPaneState;
        public event EventHandler<IpcServerFolderParseDisplayNameEventArgs> FolderParseDisplayName;
        public event EventHandler<IpcServerItemCompareEventArgs> ItemCompare;
        public event EventHandler<IpcServerItemGetAttributesEventArgs> ItemGetAttributes;
        public event EventHandler<IpcServerItemGetDisplayNameEventArgs> ItemGetDisplayName;
        public event EventHandler<IpcServerItemGetPropertyEventArgs> ItemGetProperty;
        public event EventHandler<IpcServerItemGetPropertyValueEventArgs> ItemGetPropertyValue;
        public event EventHandler<IpcServerItemSetPropertyValueEventArgs> ItemSetPropertyValue;
        public event EventHandler<IpcServerItemIsPropertyWritableEventArgs> ItemIsPropertyWritable;
        public event EventHandler<IpcServerItemStreamInitEventArgs> ItemStreamInit;
        public event EventHandler<IpcServerItemStreamReadEventArgs> ItemStreamRead;
        public event EventHandler<IpcServerItemStreamSeekEventArgs> ItemStreamSeek;
        public event EventHandler<IpcServerItemStreamStatEventArgs> ItemStreamStat;
        public event EventHandler<IpcServerIconGetLocationEventArgs> IconGetLocation;
        public event EventHandler<IpcServerImageGetLocationEventArgs> ImageGetLocation;

        /// <summary>
        /// Gets the server of the default native proxy.
        /// </summary>
        public static IpcServer Default => NativeProxy.Default.IpcServer;

        public NativeProxy Proxy { get; }

        public ILogger Logger { get; set; }

        /// <summary>
        /// Gets or sets whether handlers serve calls impersonating the calling client.
        /// </summary>
        public bool ImpersonateClient { get; set; }

        /// <summary>
        /// These properties forward to the proxy on each read, so they always show the proxy's
        /// current values.
        /// </summary>
        public string Location => Proxy.Location;
        public string DisplayName => Proxy.DisplayName;
        public string RefreshButtonText => Proxy.RefreshButtonText;
        public string BuildConfiguration => Proxy.BuildConfiguration;
        public string IpcErrorText => Proxy.IpcErrorText;
        public SFGAO Attributes => Proxy.Attributes;
        public Guid ProxyId => Proxy.ProxyId;
        public Guid FolderId => Proxy.FolderId;
        public Guid LocationFolderId => Proxy.LocationFolderId;
        public Guid InterfaceId => Proxy.InterfaceId;
        public Guid GenericHandlerId => Proxy.GenericHandlerId;
        public Guid LibId => Proxy.LibId;
        public Guid TraceId => Proxy.TraceId;

        /// <summary>
        /// Takes the native procedures from the proxy DLL once; later calls do nothing.
        /// </summary>
        public void HookNativeProcs()
        {
            // Fast path without the lock. Once hooked, later callers never wait on _lock.
            if (_hooked)
                return;

            lock (_lock)
            {
                // Checked again under the lock, because another thread may have finished hooking
                // while this one waited.
                if (_hooked)
                    return;

                _serverStart = Proxy.GetProc<ServerStartProc>(NativeProxy.Exports.ServerStart);
                _serverStop = Proxy.GetProc<ServerStopProc>(NativeProxy.Exports.ServerStop);
                _serverTrace = Proxy.GetProc<ServerTraceProc>(NativeProxy.Exports.ServerTrace);
                _refreshShellViews = Proxy.GetProc<RefreshShellViewsProc>(NativeProxy.Exports.RefreshShellViews);
                _resetShellThumbnail = Proxy.GetProc<ResetShellThumbnailProc>(NativeProxy.Exports.ResetShellThumbnail);
                _createFileSystemBindData = Proxy.GetProc<CreateFileSystemBindDataProc>(NativeProxy.Exports.CreateFileSystemBindData);
                _createDataObject = Proxy.GetProc<CreateDataObjectProc>(NativeProxy.Exports.CreateDataObject);
                _dictionaryCreate = Proxy.GetProc<DictionaryCreateProc>(NativeProxy.Exports.DictionaryCreate);
                _dictionarySerializeValue = Proxy.GetProc<DictionarySerializeValueProc>(NativeProxy.Exports.DictionarySerializeValue);
                _dictionaryDeserializeValue = Proxy.GetProc<DictionaryDeserializeValueProc>(NativeProxy.Exports.DictionaryDeserializeValue);
                _dictionaryDeserialize = Proxy.GetProc<DictionaryDeserializeProc>(NativeProxy.Exports.DictionaryDeserialize);
                // Set last, so a thread that sees _hooked true never finds a procedure field still
                // null.
                _hooked = true;
            }
        }

        /// <summary>
        /// Starts serving the proxy's calls on the endpoint ipcFormat names. Several server objects
        /// of this process may share one IpcServer: only the first start reaches the proxy. When
        /// another process already listens on the endpoint, this fails unless
        /// throwOnDuplicateEndPoint is false.
        /// </summary>
        public void Start(string ipcFormat, bool throwOnDuplicateEndPoint)
        {
            // The procedures are taken before counting, so _serverStart is set by the time the
            // first start reaches it.
            HookNativeProcs();
            lock (_lock)
            {
                // Example: the first caller sees 0, raises the count to 1 and goes on to the
                // proxy. A second caller sees 1, raises it to 2 and returns at once.
                if (_startCount++ > 0)
                    return;

                // The delegate is kept in a field so the proxy's function pointer stays valid.
                _callback = _callback ?? OnCall;
                int hr = _serverStart(ipcFormat, Marshal.GetFunctionPointerForDelegate(_callback));
                // When another process already serves the endpoint and throwing is turned off, a
                // warning is traced and the method returns. The count stays at 1, so later Starts
                // do not try the proxy again until the Stops bring the count back to 0.
                if (hr == RPC_E_DUPLICATE_ENDPOINT && !throwOnDuplicateEndPoint)
                {
                    Trace(TraceLevel.Warning, "IPC endpoint '" + ipcFormat + "' is already served by another process.");
                    return;
                }
                // Any negative HRESULT is a failure. Positive success codes pass as a started
                // server.
                if (hr < 0)
                {
                    // The count is reset before throwing, so the next Start tries the proxy again
                    // instead of counting itself as already started.
                    _startCount = 0;
                    NativeProxy.ThrowOnError(hr, "SHB0056: The IPC server could not start listening");
                }
            }
        }

        /// <summary>
        /// Stops serving for one server object; the proxy stops when the last one stops, or at once
        /// with SERVER_STOP_STOP_LISTENING. Waits up to timeout milliseconds for calls in progress
        /// when SERVER_STOP_WAIT_FOR_CALLS is set.
        /// </summary>
        public void Stop(SERVER_STOP_FLAGS flags, int timeout)
        {
            lock (_lock)
            {
                // The server was never started, or is already fully stopped. Extra Stop calls
                // return here and do not reach the proxy.
                if (_startCount == 0)
                    return;

                // Forced stop: the count drops to 0 and the proxy stops, even while other server
                // objects still count themselves as started.
                if ((flags & SERVER_STOP_FLAGS.SERVER_STOP_STOP_LISTENING) != 0)
                {
                    _startCount = 0;
                }
                else if (--_startCount > 0)
                {
                    // Example: after two starts, the first Stop lowers 2 to 1 and returns here.
                    // The second lowers 1 to 0 and reaches the proxy.
                    return;
                }

                // The flags are passed unchanged, so SERVER_STOP_WAIT_FOR_CALLS makes the proxy
                // wait up to the given timeout.
                NativeProxy.ThrowOnError(_serverStop(flags, timeout), "SHB0057: The IPC server could not stop");
            }
        }

        /// <summary>
        /// Gets whether the proxy's folder class is registered, per user or per machine.
        /// </summary>
        public bool ServerInstalled()
        {
            // The "B" format gives the braced GUID. Registry key names ignore case, so this
            // lower-case form finds the upper-case key that Install writes.
            var name = ClassesKeyName + FolderId.ToString("B") + @"\InprocServer32";
            // The per-user registration is checked first, then the per-machine one. Either is
            // enough.
            foreach (var root in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (var key = root.OpenSubKey(name, false))
                {
                    // A missing key gives null here, which IsNullOrEmpty treats like an empty
                    // default value. Only a non-empty InprocServer32 path counts as installed.
                    if (!string.IsNullOrEmpty(key?.GetValue(null) as string))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Hands the runtime key and product to the proxy, which checks the key.
        /// </summary>
        public void InitializeProxy(string rtk, string prod)
        {
            Proxy.Initialize(rtk, prod);
        }

        /// <summary>
        /// Registers the proxy as the virtual folder: its COM class, its junction under the
        /// namespace location, and the settings the proxy reads from the project key.
        /// </summary>
        public void Install(string rtk, bool perUserInstallation, string displayName, string namespaceLocation,
            string refreshButtonText, string ipcErrorText, string iconLocation, string ipcFormat,
            string serverStartCommandLine, string serverStartOperation, string serverStartArguments,
            string serverStartWorkingDirectory, uint serverStartShowOption, uint serverStartTimeToWait,
            uint enumerationBatchSize, ulong attributes)
        {
            // Initialization runs before anything is written, so registration starts only after
            // the proxy has taken the key.
            InitializeProxy(rtk, null);

            // An empty location falls back to MyComputer. Uninstall uses the same fallback when no
            // Location value is found.
            if (string.IsNullOrEmpty(namespaceLocation))
                namespaceLocation = NamespaceLocations.MyComputer;

            var root = perUserInstallation ? Registry.CurrentUser : Registry.LocalMachine;
            // The upper-case braced CLSID names both the class key and the namespace junction key.
            var clsid = FolderId.ToString("B").ToUpperInvariant();
            using (var key = RegisterClass(root, clsid, displayName))
            {
                // DefaultIcon is written only when an icon location is given. Otherwise an
                // existing DefaultIcon subkey is left as it is.
                if (!string.IsNullOrEmpty(iconLocation))
                {
                    using (var icon = key.CreateSubKey("DefaultIcon"))
                        icon.SetValue(null, iconLocation);
                }

                // Only the low 32 bits fit the DWORD. For example, 0x1A0000000 becomes 0xA0000000
                // here, while the project key keeps all 64 bits as a QWORD.
                using (var folder = key.CreateSubKey("ShellFolder"))
                    folder.SetValue("Attributes", unchecked((int)(uint)attributes), RegistryValueKind.DWord);
            }

            // The junction lives under the namespace location, for example
            // Explorer\<location>\NameSpace\{CLSID}. Its default value is the display name.
            using (var junction = root.CreateSubKey(ExplorerKeyName + namespaceLocation + @"\NameSpace\" + clsid))
                junction.SetValue(null, displayName ?? string.Empty);

            // CreateProjectKey writes DllPath, IpcFormat and the ServerStart values. The folder's
            // own values are then added to the same key.
            using (var project = CreateProjectKey(root, ipcFormat, serverStartCommandLine, serverStartOperation, serverStartArguments,
                serverStartWorkingDirectory, serverStartShowOption, serverStartTimeToWait))
            {
                // DisplayName also marks the folder as installed. DeleteProjectValues keeps the
                // project key while this value is present.
                project.SetValue("DisplayName", displayName ?? string.Empty);
                // Uninstall reads this value back to find the junction it must remove.
                project.SetValue("Location", namespaceLocation);
                project.SetValue("RefreshButtonText", refreshButtonText ?? string.Empty);
                project.SetValue("IpcErrorText", ipcErrorText ?? string.Empty);
                project.SetValue("IconLocation", iconLocation ?? string.Empty);
                // The unchecked cast keeps all 32 bits, so a batch size above int.MaxValue is
                // stored as the same DWORD bit pattern.
                project.SetValue("EnumerationBatchSize", unchecked((int)enumerationBatchSize), RegistryValueKind.DWord);
                project.SetValue("Attributes", unchecked((long)attributes), RegistryValueKind.QWord);
            }

            NotifyAssociationChanged();
        }

        /// <summary>
        /// Removes what Install registered; customGUID names another folder class to remove
        /// instead of this proxy's folder.
        /// </summary>
        public void Uninstall(bool perUserInstallation, string customGUID)
        {
            // A customGUID that is not a valid GUID string makes the Guid constructor throw before
            // anything is deleted.
            var folderId = string.IsNullOrEmpty(customGUID) ? FolderId : new Guid(customGUID);
            var clsid = folderId.ToString("B").ToUpperInvariant();
            var root = perUserInstallation ? Registry.CurrentUser : Registry.LocalMachine;

            // Location is read from this proxy's project key even when customGUID names another
            // class.
            string location = null;
            using (var project = root.OpenSubKey(Proxy.ProjectKeyName, false))
                location = project?.GetValue("Location") as string;

            // With throwOnMissingSubKey false, keys that are already gone raise no exception, so
            // Uninstall can run more than once.
            root.DeleteSubKeyTree(ClassesKeyName + clsid, false);
            root.DeleteSubKeyTree(ExplorerKeyName + (location ?? NamespaceLocations.MyComputer) + @"\NameSpace\" + clsid, false);
            // The project values are removed only for this proxy's own folder class. A custom
            // class removal leaves them in place.
            if (folderId == FolderId)
            {
                DeleteProjectValues(root, "DisplayName", "Location", "RefreshButtonText", "IpcErrorText", "IconLocation",
                    "EnumerationBatchSize", "Attributes");
            }

            NotifyAssociationChanged();
        }

        /// <summary>
        /// Registers the proxy's Explorer command handler class under canonicalName; the verbs
        /// point at it through their ExplorerCommandHandler values.
        /// </summary>
        public void InstallCommand(string rtk, bool perUserInstallation, string canonicalName, string ipcFormat,
            string serverStartCommandLine, string serverStartOperation, string serverStartArguments,
            string serverStartWorkingDirectory, uint serverStartShowOption, uint serverStartTimeToWait)
        {
            InitializeProxy(rtk, null);

            var root = perUserInstallation ? Registry.CurrentUser : Registry.LocalMachine;
            // Only the class key is needed. The empty block just disposes the key that
            // RegisterClass returns.
            using (RegisterClass(root, Proxy.ExplorerCommandHandlerId.ToString("B").ToUpperInvariant(), canonicalName))
            {
            }

            using (var project = CreateProjectKey(root, ipcFormat, serverStartCommandLine, serverStartOperation, serverStartArguments,
                serverStartWorkingDirectory, serverStartShowOption, serverStartTimeToWait))
            {
                // This value marks the command as installed for DeleteProjectValues.
                project.SetValue("CommandCanonicalName", canonicalName ?? string.Empty);
            }
        }

        public void UninstallCommand(bool perUserInstallation)
        {
            var root = perUserInstallation ? Registry.CurrentUser : Registry.LocalMachine;
            root.DeleteSubKeyTree(ClassesKeyName + Proxy.ExplorerCommandHandlerId.ToString("B").ToUpperInvariant(), false);
            // Removes the command's marker. The project key itself goes too if no folder or
            // overlay marker remains.
            DeleteProjectValues(root, "CommandCanonicalName");
        }

        /// <summary>
        /// Registers the proxy's overlay icon handlers (per machine, as Explorer reads them) under
        /// the identifiers iconSetName0, iconSetName1... (numbered from 0, as the setup program expects)
        /// </summary>
        public void InstallOverlayIcons(string rtk, string iconSetName, string ipcFormat, string serverStartCommandLine,
            string serverStartOperation, string serverStartArguments, string serverStartWorkingDirectory,
            uint serverStartShowOption, uint serverStartTimeToWait)
        {
            InitializeProxy(rtk, null);

            // Overlay handlers are always registered per machine, whatever the caller's other
            // installs use.
            var root = Registry.LocalMachine;
            // The list index becomes the number suffix. For example, set name "Sync" with three
            // ids gives identifiers Sync0, Sync1 and Sync2, and class names that match them.
            var ids = Proxy.GetOverlayIconIds();
            for (int i = 0; i < ids.Count; i++)
            {
                var clsid = ids[i].ToString("B").ToUpperInvariant();
                using (RegisterClass(root, clsid, iconSetName + i))
                {
                }

                // The identifier key's default value is the handler's CLSID; Explorer reaches the
                // handler through it.
                using (var identifier = root.CreateSubKey(OverlayIdentifiersKeyName + @"\" + iconSetName + i))
                    identifier.SetValue(null, clsid);
            }

            using (var project = CreateProjectKey(root, ipcFormat, serverStartCommandLine, serverStartOperation, serverStartArguments,
                serverStartWorkingDirectory, serverStartShowOption, serverStartTimeToWait))
            {
                project.SetValue("OverlayIconSetName", iconSetName ?? string.Empty);
            }

            NotifyAssociationChanged();
        }

        public void UninstallOverlayIcons()
        {
            var root = Registry.LocalMachine;
            // Guid.ToString gives the lower-case form, while Install wrote upper-case CLSIDs. The
            // comparisons below therefore go through EqualsIgnoreCase.
            var ids = Proxy.GetOverlayIconIds().Select(id => id.ToString("B")).ToList();
            // Opened writable because matching subkeys are deleted. When the key does not exist,
            // only the class keys and project values are removed.
            using (var identifiers = root.OpenSubKey(OverlayIdentifiersKeyName, true))
            {
                if (identifiers != null)
                {
                    // Every identifier is checked by its CLSID, not by its name. Removal therefore
                    // does not depend on the set name used at install. GetSubKeyNames returns an
                    // array, so deleting while looping is allowed.
                    foreach (var name in identifiers.GetSubKeyNames())
                    {
                        string clsid;
                        using (var identifier = identifiers.OpenSubKey(name, false))
                            clsid = identifier?.GetValue(null) as string;

                        if (clsid != null && ids.Any(id => id.EqualsIgnoreCase(clsid)))
                            identifiers.DeleteSubKeyTree(name, false);
                    }
                }
            }

            // The class keys are removed by id, whether or not an identifier pointed at them.
            foreach (var id in ids)
                root.DeleteSubKeyTree(ClassesKeyName + id.ToUpperInvariant(), false);

            DeleteProjectValues(root, "OverlayIconSetName");
            NotifyAssociationChanged();
        }

        /// <summary>
        /// Writes to the logger, and to the proxy's trace once the native procedures are hooked.
        /// </summary>
        public void Trace(TraceLevel level, string value)
        {
            // The logger always gets the message, even before the proxy is hooked.
            Logger?.Log(level, value);
            // Before hooking, _serverTrace is still null, so the native trace is skipped instead
            // of called.
            if (_hooked)
            {
                _serverTrace(level, value);
            }
        }

        /// <summary>
        /// Asks the proxy to refresh the shell views showing a folder (all views when idList is
        /// null).
        /// </summary>
        public void RefreshShellViews(byte[] idList, RefreshViewsOptions options)
        {
            // The procedures are hooked on demand, so this works without a prior Start.
            HookNativeProcs();
            // The size comes from the array. A null array sends size 0, which the summary
            // describes as all views.
            NativeProxy.ThrowOnError(_refreshShellViews(idList, idList?.Length ?? 0, options), "SHB0058: Shell views could not be refreshed");
        }

        /// <summary>
        /// Asks the proxy to drop the cached thumbnail of an item (all of them when idList is null).
        /// </summary>
        public void ResetShellThumbnail(bool waitForCompletion, byte[] idList)
        {
            HookNativeProcs();
            // The same hook-then-call pattern as RefreshShellViews. Here a null idList sends size
            // 0 for all thumbnails.
            NativeProxy.ThrowOnError(_resetShellThumbnail(waitForCompletion, idList, idList?.Length ?? 0), "SHB0058: Shell thumbnails could not be reset");
        }

        public IFileSystemBindData2 CreateFileSystemBindData2()
        {
            HookNativeProcs();
            // The proxy creates the COM object; a failing HRESULT throws before the out value is
            // returned.
            NativeProxy.ThrowOnError(_createFileSystemBindData(out var data), "SHB0059: File system bind data could not be created");
            return data;
        }

        public IDataObject CreateIDataObject()
        {
            HookNativeProcs();
            NativeProxy.ThrowOnError(_createDataObject(out var dataObject), "SHB0059: A data object could not be created");
            return dataObject;
        }

        /// <summary>
        /// Gets the cloud files placeholder state of a file, or SB_PLACEHOLDER_STATE_INVALID when
        /// it cannot be read.
        /// </summary>
        public SB_PLACEHOLDER_STATE GetOnDemandFileState(string path)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            var data = new WIN32_FIND_DATA();
            var handle = FindFirstFileW(path, ref data);
            // FindFirstFileW returns INVALID_HANDLE_VALUE (-1) when nothing matches or the path
            // cannot be read. That case maps to the invalid state instead of throwing.
            if (handle == new IntPtr(-1))
                return SB_PLACEHOLDER_STATE.SB_PLACEHOLDER_STATE_INVALID;

            // Only the find data is needed, so the search handle is closed before the state is
            // derived from it.
            FindClose(handle);
            return CfGetPlaceholderStateFromFindData(ref data);
        }

        private RegistryKey RegisterClass(RegistryKey root, string clsid, string name)
        {
            // CreateSubKey opens the key if it already exists, so installing again overwrites
            // values instead of failing.
            var key = root.CreateSubKey(ClassesKeyName + clsid);
            key.SetValue(null, name ?? string.Empty);
            using (var server = key.CreateSubKey("InprocServer32"))
            {
                // ServerInstalled looks for this non-empty default value.
                server.SetValue(null, Proxy.DllPath);
                // The proxy's classes are registered as apartment threaded.
                server.SetValue("ThreadingModel", "Apartment");
            }
            // The key is returned open, and the caller must dispose it. Callers that need nothing
            // more dispose it in an empty using block.
            return key;
        }

        private RegistryKey CreateProjectKey(RegistryKey root, string ipcFormat, string commandLine, string operation,
            string arguments, string workingDirectory, uint showOption, uint timeToWait)
        {
            // Every install writes into the same project key, so folder, command and overlay
            // values can coexist there.
            var project = root.CreateSubKey(Proxy.ProjectKeyName);
            project.SetValue("DllPath", Proxy.DllPath);
            project.SetValue("IpcFormat", ipcFormat ?? string.Empty);
            // Save writes the six ServerStart values, with null strings stored as empty strings
            // and the uints as DWORD bit patterns.
            new ServerStart
            {
                CommandLine = commandLine,
                Operation = operation,
                Arguments = arguments,
                WorkingDirectory = workingDirectory,
                ShowOption = showOption,
                TimeToWait = timeToWait
            }.Save(project);
            return project;
        }

        /// <summary>
        /// Removes one extension's values from the project key, and the key itself once no
        /// extension (folder, command, overlay icons) is left in it.
        /// </summary>
        private void DeleteProjectValues(RegistryKey root, params string[] names)
        {
            bool empty;
            using (var project = root.OpenSubKey(Proxy.ProjectKeyName, true))
            {
                // With no project key there is nothing to remove, and no key is deleted.
                if (project == null)
                    return;

                // With throwOnMissingValue false, values that are already absent are skipped
                // quietly.
                foreach (var name in names)
                    project.DeleteValue(name, false);

                var values = project.GetValueNames();
                // Only the three markers keep the key alive; values such as DllPath and IpcFormat
                // do not. For example, after UninstallCommand removes CommandCanonicalName with no
                // folder or overlay installed, empty becomes true.
                empty = !values.Contains("DisplayName") && !values.Contains("CommandCanonicalName") && !values.Contains("OverlayIconSetName");
            }

            // The tree is deleted only after the using block has closed the key handle.
            if (empty)
                root.DeleteSubKeyTree(Proxy.ProjectKeyName, false);
        }

        private static void NotifyAssociationChanged()
        {
            // With flags 0 and no items, SHCNE_ASSOCCHANGED tells the shell that associations
            // changed, so it rereads the registrations.
            SHChangeNotify(SHCNE_ASSOCCHANGED, 0, IntPtr.Zero, IntPtr.Zero);
        }

        #region Request dispatch

        /// <summary>
        /// Serves one request: builds its event arguments from the header and the input
        /// dictionary, raises the event, and writes the handler's answer to the output dictionary.
        /// A handler's exception becomes the request's HRESULT.
        /// </summary>
        private int OnCall(ref IPC_CALL call, IntPtr input, IntPtr output)
        {
            // A local copy of the header. Unlike the ref parameter, it could be captured by a
            // lambda, and it stays readable in the catch block.
            var c = call;
            try
            {
                // The wrappers are disposed only after Raise returns, so each answer is written
                // while the output dictionary is still open.
                using (var i = ToDictionary(input))
                using (var o = ToDictionary(output))
                {
                    var name = Marshal.PtrToStringUni(c.ClientPrincipalName);
                    switch (c.Request)
                    {
                        case IPC_REQUEST.Command:
                            // The handler's Value is always written back, alongside the HResult,
                            // unless the result is E_NOTIMPL.
                            return Raise(Command, new IpcServerCommandEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                Cookie = c.Cookie,
                                IdList = GetIdList(i, "IdList"),
                                Command = i.GetValue<IcpServerCommand>("Command"),
                                Value = i.GetValue<long>("Value"),
                            }, e => o.SetValue("Value", e.Value));

                        case IPC_REQUEST.DictionaryCommand:
                            // A missing or unconvertible "Input" becomes an empty dictionary, so
                            // handlers can read from it without a null check.
                            var command = new IpcServerDictionaryCommandEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                IdList = GetIdList(i, "IdList"),
                                Command = i.GetValue<IcpServerDictionaryCommand>("Command"),
                                Input = IpcDictionary.FromValue(i.GetValue<object>("Input")) ?? new IpcDictionary(),
                            };
                            // The command's parameters and answer travel as dictionaries nested
                            // under "Input" and "Output"; the input is released once answered.
                            using (command.Input)
                                return Raise(DictionaryCommand, command, e => o.SetValue("Output", e.Output));

                        // There is no answer writer; the handler's result travels only as the
                        // HResult.
                        case IPC_REQUEST.FolderEnumInit:
                            return Raise(FolderEnumInit, new IpcServerFolderEnumInitEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                Cookie = c.Cookie,
                                IdList = GetIdList(i, "IdList"),
                                Hwnd = i.GetValue<IntPtr>("Hwnd"),
                                Options = i.GetValue<SHCONTF>("Options"),
                            }, null);

                        // RequestedCount says how many children the proxy asks for in this batch.
                        case IPC_REQUEST.FolderEnumNext:
                            return Raise(FolderEnumNext, new IpcServerFolderEnumNextEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                Cookie = c.Cookie,
                                RequestedCount = i.GetValue<int>("RequestedCount"),
                            }, e =>
                            {
                                // Each child id list is sent as its raw bytes in an object array.
                                // A null ChildIds writes no value at all.
                                if (e.ChildIds != null)
                                    o.SetValue("ChildIds", e.ChildIds.Select(id => (object)id.Data).ToArray());
                            });

                        // An absent ColumnIndex reads as -1. SetProperty then writes the property
                        // key only when the handler set one.
                        case IPC_REQUEST.FolderGetColumn:
                            return Raise(FolderGetColumn, new IpcServerFolderGetColumnEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                IdList = GetIdList(i, "IdList"),
                                ColumnIndex = i.GetValue("ColumnIndex", -1),
                            }, e => SetProperty(o, "Property", e.Property));

                        case IPC_REQUEST.FolderGetDefaultColumnState:
                            return Raise(FolderGetDefaultColumnState, new IpcServerFolderGetDefaultColumnStateEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                IdList = GetIdList(i, "IdList"),
                                ColumnIndex = i.GetValue("ColumnIndex", -1),
                            }, e => o.SetValue("State", (int)e.State));

                        case IPC_REQUEST.FolderGetPaneState:
                            return Raise(FolderGetPaneState, new IpcServerFolderGetPaneStateEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                IdList = GetIdList(i, "IdList"),
                                Pane = i.GetValue<Guid>("Pane"),
                            }, e => o.SetValue("State", (int)e.State));

                        // A bind context is created only when the input carries "BindMode".
                        // Otherwise handlers see null.
                        case IPC_REQUEST.FolderParseDisplayName:
                            return Raise(FolderParseDisplayName, new IpcServerFolderParseDisplayNameEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                IdList = GetIdList(i, "IdList"),
                                BindContext = i.ContainsKey("BindMode") ? new ShellBindContext { Mode = i.GetValue<STGM>("BindMode") } : null,
                                Hwnd = i.GetValue<IntPtr>("Hwnd"),
                                DisplayName = i.GetValue<string>("DisplayName"),
                                AttributesMask = i.GetValue<SFGAO>("AttributesMask"),
                            }, e =>
                            {
                                o.SetValue("Attributes", (long)e.Attributes);
                                o.SetValue("Eaten", e.Eaten);
                                // The relative id list is written only when the handler parsed
                                // one; Attributes and Eaten are always written.
                                if (e.RelativeIdList != null)
                                    o.SetValue("RelativeIdList", e.RelativeIdList.Data);
                            });

                        // There is no answer writer, so the comparison result can reach the proxy
                        // only through the HResult.
                        case IPC_REQUEST.ItemCompare:
                            return Raise(ItemCompare, new IpcServerItemCompareEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                IdList1 = GetIdList(i, "IdList1"),
                                IdList2 = GetIdList(i, "IdList2"),
                                Options = i.GetValue<SHCIDS>("Options"),
                            }, null);

                        case IPC_REQUEST.ItemGetAttributes:
                            return Raise(ItemGetAttributes, new IpcServerItemGetAttributesEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                IdList = GetIdList(i, "IdList"),
                                AttributesMask = i.GetValue<SFGAO>("AttributesMask"),
                            }, e => o.SetValue("Attributes", (long)e.Attributes));

                        case IPC_REQUEST.ItemGetDisplayName:
                            return Raise(ItemGetDisplayName, new IpcServerItemGetDisplayNameEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                IdList = GetIdList(i, "IdList"),
                                DesignName = i.GetValue<SHGDNF>("DesignName"),
                            }, e => o.SetValue("Name", e.Name));

                        case IPC_REQUEST.ItemGetProperty:
                            return Raise(ItemGetProperty, new IpcServerItemGetPropertyEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                Cookie = c.Cookie,
                                IdList = GetIdList(i, "IdList"),
                                Index = i.GetValue<int>("Index"),
                            }, e => SetProperty(o, "Property", e.Property));

                        // A null Value writes nothing, so the proxy finds no "Value" entry.
                        case IPC_REQUEST.ItemGetPropertyValue:
                            return Raise(ItemGetPropertyValue, new IpcServerItemGetPropertyValueEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                Cookie = c.Cookie,
                                IdList = GetIdList(i, "IdList"),
                                Property = GetProperty(i, "Property"),
                            }, e =>
                            {
                                if (e.Value != null)
                                    o.SetValue("Value", e.Value.Value);
                            });

                        // Whatever raw value arrives is wrapped in a PropVariant for the handler.
                        case IPC_REQUEST.ItemSetPropertyValue:
                            return Raise(ItemSetPropertyValue, new IpcServerItemSetPropertyValueEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                Cookie = c.Cookie,
                                IdList = GetIdList(i, "IdList"),
                                Property = GetProperty(i, "Property"),
                                Value = new PropVariant(i.GetValue<object>("Value")),
                            }, null);

                        case IPC_REQUEST.ItemIsPropertyWritable:
                            return Raise(ItemIsPropertyWritable, new IpcServerItemIsPropertyWritableEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                Cookie = c.Cookie,
                                IdList = GetIdList(i, "IdList"),
                                Property = GetProperty(i, "Property"),
                            }, e => o.SetValue("IsWritable", e.IsWritable));

                        case IPC_REQUEST.ItemStreamInit:
                            return Raise(ItemStreamInit, new IpcServerItemStreamInitEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                Cookie = c.Cookie,
                                IdList = GetIdList(i, "IdList"),
                            }, null);

                        case IPC_REQUEST.ItemStreamRead:
                            return Raise(ItemStreamRead, new IpcServerItemStreamReadEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                Cookie = c.Cookie,
                                RequestedCount = i.GetValue<int>("RequestedCount"),
                            }, e =>
                            {
                                // The count is clamped to the buffer. For example, ReadCount 10
                                // with a 4-byte Output gives 4, a negative ReadCount gives 0, and
                                // a null Output gives 0.
                                var count = e.Output == null ? 0 : Math.Max(0, Math.Min(e.ReadCount, e.Output.Length));
                                o.SetValue("ReadCount", count);
                                // Data is sent only for a positive count. The whole array is sent
                                // when fully used; otherwise its first count bytes are copied. For
                                // example, a 4096-byte buffer with ReadCount 100 sends 100 bytes.
                                if (count > 0)
                                    o.SetValue("Data", count == e.Output.Length ? e.Output : e.Output.Take(count).ToArray());
                            });

                        // The integer origin is cast straight to SeekOrigin. This works because
                        // STREAM_SEEK_SET, CUR and END (0, 1, 2) equal Begin, Current and End.
                        case IPC_REQUEST.ItemStreamSeek:
                            return Raise(ItemStreamSeek, new IpcServerItemStreamSeekEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                Cookie = c.Cookie,
                                Offset = i.GetValue<long>("Offset"),
                                Origin = (SeekOrigin)i.GetValue<int>("Origin"),
                            }, e =>
                            {
                                // NewPosition is written only when the handler set it.
                                if (e.NewPosition.HasValue)
                                    o.SetValue("NewPosition", e.NewPosition.Value);
                            });

                        case IPC_REQUEST.ItemStreamStat:
                            return Raise(ItemStreamStat, new IpcServerItemStreamStatEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                Cookie = c.Cookie,
                            }, e => SetStat(o, e.Stat));

                        // Incoming GILIN flags come from "Options", and the handler's GILOUT flags
                        // go back under the same key name.
                        case IPC_REQUEST.IconGetLocation:
                            return Raise(IconGetLocation, new IpcServerIconGetLocationEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                IdList = GetIdList(i, "IdList"),
                                InOptions = i.GetValue<GILIN>("Options"),
                            }, e =>
                            {
                                o.SetValue("Options", (int)e.OutOptions);
                                o.SetValue("IconFilePath", e.IconFilePath);
                                o.SetValue("IconIndex", e.IconIndex);
                            });

                        case IPC_REQUEST.ImageGetLocation:
                            return Raise(ImageGetLocation, new IpcServerImageGetLocationEventArgs(c.ContextCookie, c.Handle, c.InterfaceId, c.ObjectId, c.ClientProcessId, name)
                            {
                                IdList = GetIdList(i, "IdList"),
                                Width = i.GetValue<int>("Width"),
                                Height = i.GetValue<int>("Height"),
                                ColorDepth = i.GetValue<int>("ColorDepth"),
                                Options = i.GetValue<IEIFLAG>("Options"),
                            }, e =>
                            {
                                o.SetValue("Options", (int)e.Options);
                                o.SetValue("ImageFilePath", e.ImageFilePath);
                                o.SetValue("Priority", e.Priority);
                            });

                        // Request kinds with no case here answer E_NOTIMPL without raising an
                        // event.
                        default:
                            return unchecked((int)0x80004001); // E_NOTIMPL
                    }
                }
            }
            catch (Exception ex)
            {
                // The trace names the request kind, so a failing handler can be told apart in the
                // log.
                Trace(TraceLevel.Error, c.Request + ": " + ex);
                // A negative HResult from the exception passes through as the request's result.
                // Zero or positive values become E_FAIL, so the proxy never reads a handler
                // exception as success.
                return ex.HResult < 0 ? ex.HResult : unchecked((int)0x80004005); // E_FAIL
            }
        }

        /// <summary>
        /// Raises the event, writes the answer of a handled request (one whose HResult is not
        /// E_NOTIMPL), and releases the arguments, which undoes any impersonation.
        /// </summary>
        private int Raise<T>(EventHandler<T> handler, T e, Action<T> answer) where T : IpcServerEventArgs
        {
            // The arguments are disposed even when a handler throws; the exception then reaches
            // OnCall's catch.
            using (e)
            {
                handler?.Invoke(this, e);
                // The answer is written for every HResult except E_NOTIMPL, failures included, and
                // not when no answer writer is given.
                if (answer != null && e.HResult != unchecked((int)0x80004001))
                    answer(e);
                return e.HResult;
            }
        }

        private static IpcDictionary ToDictionary(IntPtr unknown)
        {
            if (unknown == IntPtr.Zero)
                return new IpcDictionary();
            // Wraps the proxy's IUnknown as its dictionary interface. A zero pointer yields an
            // empty dictionary instead, so readers and writers need no null checks.
            return new IpcDictionary((IpcDictionary.IZenteVanDictionary)Marshal.GetObjectForIUnknown(unknown));
        }

        private static ShellItemIdList GetIdList(IpcDictionary dictionary, string key)
        {
            var data = dictionary.GetValue<byte[]>(key);
            // An absent key gives null instead of an empty id list.
            return data != null ? new ShellItemIdList(data) : null;
        }

        private static PropertyKey GetProperty(IpcDictionary dictionary, string key)
        {
            var text = dictionary.GetValue<string>(key);
            // A missing or unparsable property name falls back to PropertyKey.Null instead of
            // null.
            return (text != null ? PropertyKey.FromString(text, false) : null) ?? PropertyKey.Null;
        }

        private static void SetProperty(IpcDictionary dictionary, string key, PropertyKey value)
        {
            // A null key writes no value, so the proxy finds the entry missing.
            if (!value.IsNull)
                dictionary.SetValue(key, value.ToValueString());
        }

        private static void SetStat(IpcDictionary dictionary, STATSTG stat)
        {
            // Writes every STATSTG field under its own key, with the enum-typed type and mode
            // fields converted to int.
            dictionary.SetValue("Name", stat.pwcsName);
            dictionary.SetValue("Type", (int)stat.type);
            dictionary.SetValue("Size", stat.cbSize);
            dictionary.SetValue("ModificationTime", stat.mtime);
            dictionary.SetValue("CreationTime", stat.ctime);
            dictionary.SetValue("AccessTime", stat.atime);
            dictionary.SetValue("Mode", (int)stat.grfMode);
            dictionary.SetValue("LocksSupported", stat.grfLocksSupported);
            dictionary.SetValue("Clsid", stat.clsid);
            dictionary.SetValue("StateBits", stat.grfStateBits);
        }

        #endregion

        /// <summary>
        /// The shell's SHCNE_ASSOCCHANGED event number, used only by NotifyAssociationChanged.
        /// </summary>
        private const int SHCNE_ASSOCCHANGED = 0x08000000;

        [DllImport("shell32.dll")]
        private static extern void SHChangeNotify(int wEventId, int uFlags, IntPtr dwItem1, IntPtr dwItem2);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindFirstFileW(string fileName, ref WIN32_FIND_DATA data);

        [DllImport("kernel32.dll")]
        private static extern bool FindClose(IntPtr handle);

        /// <summary>
        /// Derives the cloud files placeholder state from the find data alone, without opening the
        /// file.
        /// </summary>
        [DllImport("cldapi.dll")]
        private static extern SB_PLACEHOLDER_STATE CfGetPlaceholderStateFromFindData(ref WIN32_FIND_DATA findData);
    }
}
