/*
 * Exposes shell icon-overlay requests as .NET events. Start resolves a native proxy from the
 * configuration, attaches to that proxy's IPC server and subscribes to its commands; Stop stops
 * the server and detaches. Each dictionary command that carries an integer IconNum is routed by
 * command kind to the GetOverlayInfo or IsMemberOf event, and the handler fills in the event args.
 * Results are copied into the command output, with HResult set to 0, only when a handler sets
 * Handled; otherwise the reply stays as the IPC layer built it.
 */
using System;
using callback.ZenteVan.Core.Ipc;

namespace callback.ZenteVan.Core
{

    #region EventArgs

    /// <summary>
    /// Carries one membership query. The item path and attributes come from the request, and the
    /// handler answers through Apply and Priority. Apply starts false and Priority starts at 0, so
    /// a handler that sets Handled without setting Apply reports that the overlay does not apply.
    /// </summary>
    public class OverlayIconsIsMemberOfEventArgs : OverlayIconsEventArgs
    {
        internal OverlayIconsIsMemberOfEventArgs(int iconNumber, string path, int attributes, long cookie) : base(iconNumber, cookie)
        {
            this.Path = path;
            this.Attributes = attributes;
            this.Priority = 0;
            this.Apply = false;
        }

        public int Attributes { get; }

        public string Path { get; }

        /// <summary>
        /// Code outside the assembly can't set this, so the reply carries 0 unless internal code
        /// changes it.
        /// </summary>
        public int Priority { get; internal set; }

        public bool Apply { get; set; }
    }

    #endregion


    public class OverlayIconsServer : ShellFolderServer
    {
        public event EventHandler<OverlayIconsGetOverlayInfoEventArgs> GetOverlayInfo;
        public event EventHandler<OverlayIconsIsMemberOfEventArgs> IsMemberOf;

        public virtual OverlayIconsConfiguration Configuration
        {
            get { return (OverlayIconsConfiguration)base.Configuration; }
        }

        public virtual void Start(OverlayIconsConfiguration configuration)
        {
            // The cast makes overload resolution pick the ShellFolderConfiguration override;
            // without it this call would bind to this same method and recurse.
            Start((ShellFolderConfiguration)configuration);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override void Start(ShellFolderConfiguration configuration)
        {
            // A null configuration gets defaults, and any other ShellFolderConfiguration type is
            // rejected, so the cast in the Configuration property cannot fail afterwards.
            if (configuration == null)
            {
                configuration = new OverlayIconsConfiguration();
            }

            if (!(configuration is OverlayIconsConfiguration))
            {
                throw new ArgumentException(null, nameof(configuration));
            }

            base.Configuration = configuration;

            var nativeProxy = configuration.NativeProxy;

            if (nativeProxy == null)
            {
                // A proxy built from NativeDllPath is stored back on the configuration, so a later
                // Start with the same configuration reuses it instead of adding another.
                if (configuration.NativeDllPath != null)
                {
                    nativeProxy = Client.NativeProxy.AddProxy(configuration);
                    configuration.NativeProxy = nativeProxy;
                }
                else
                {
                    nativeProxy = Client.NativeProxy.GetByLID(licenseID);
                }
            }

            if (nativeProxy == null)
            {
                throw new nsoftware.core.CoreException(20, "SHB0020: Cannot load native proxy DLL.");
            }

            _ipcServer = nativeProxy.IpcServer;
            _ipcServer.Logger = configuration.Logger;
            _ipcServer.ImpersonateClient = configuration.ImpersonateClient;

            // Handlers are attached before the server starts, so commands that arrive right at
            // start-up still reach them.
            _ipcServer.Command += IpcServer_Command;
            _ipcServer.DictionaryCommand += IpcServer_DictionaryCommand;
            _ipcServer.Start(configuration.IpcFormat, configuration.ThrowOnDuplicateEndPoint);
        }

        public override void Stop(ServerStopOptions options)
        {
            var ipcServer = _ipcServer;

            if (ipcServer != null)
            {
                // Handlers stay attached while the server stops and are detached only after Stop
                // returns.
                ipcServer.Stop((IpcServer.SERVER_STOP_FLAGS)options, 30000);
                ipcServer.Command -= IpcServer_Command;
                ipcServer.DictionaryCommand -= IpcServer_DictionaryCommand;
            }
        }

        internal override void IpcServer_Command(object sender, IpcServerCommandEventArgs e)
        {
            base.IpcServer_Command(sender, e);
        }

        private void IpcServer_DictionaryCommand(object sender, IpcServerDictionaryCommandEventArgs e)
        {
            if (NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            // Requests without an integer IconNum, and commands other than the two overlay kinds,
            // are ignored and get no output or HResult from this class.
            if (e.Input.TryGetValue("IconNum", out var value) && value is int)
            {
                var iconNumber = (int)(value);

                switch (e.Command)
                {
                    case IcpServerDictionaryCommand.OverlayIconGetInfo: this.OnOverlayIconsGetOverlayInfo(e, iconNumber); break;
                    case IcpServerDictionaryCommand.OverlayIconIsMemberOf: this.OnOverlayIconsIsMemberOf(e, iconNumber); break;
                }
            }
        }

        protected virtual void OnOverlayIconsGetOverlayInfo(object sender, OverlayIconsGetOverlayInfoEventArgs e)
        {
            this.GetOverlayInfo?.Invoke(sender, e);
        }

        /// <summary>
        /// The IPC command args, not this server, are passed as the sender to GetOverlayInfo
        /// handlers.
        /// </summary>
        private void OnOverlayIconsGetOverlayInfo(IpcServerDictionaryCommandEventArgs e, int iconNumber)
        {
            var args = new OverlayIconsGetOverlayInfoEventArgs(iconNumber, e.ContextCookie);
            args.Handled = false;
            this.OnOverlayIconsGetOverlayInfo(e, args);

            if (args.Handled)
            {
                e.Output["IconPath"] = args.IconPath;
                e.Output["IconIndex"] = args.IconIndex;
                e.HResult = 0;
            }
        }

        protected virtual void OnOverlayIconsIsMemberOf(object sender, OverlayIconsIsMemberOfEventArgs e)
        {
            this.IsMemberOf?.Invoke(sender, e);
        }

        private void OnOverlayIconsIsMemberOf(IpcServerDictionaryCommandEventArgs e, int iconNumber)
        {
            // Path must be a string and Attributes an int; if either is missing or has another
            // type, no IsMemberOf event is raised.
            if (e.Input.TryGetValue("Path", out var path) && path is string &&
                e.Input.TryGetValue("Attributes", out var attributes) && attributes is int)
            {
                var args = new OverlayIconsIsMemberOfEventArgs(iconNumber, path as string, (int)attributes, e.ContextCookie);
                args.Handled = false;
                this.OnOverlayIconsIsMemberOf(e, args);

                if (args.Handled)
                {
                    e.Output["UseIcon"] = args.Apply;
                    e.Output["Priority"] = args.Priority;
                    e.HResult = 0;
                }
            }
        }
    }
}
