using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using callback.ZenteVan.Core.Ipc;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// Answers the native proxy's Explorer command handler: the initialize, prepare and invoke
    /// requests for a command arrive over the IPC server as dictionary commands and are raised as
    /// ExplorerCommandInitialize, ExplorerCommandPrepare and ExplorerCommandInvoke.
    /// </summary>
    /// <remarks>
    /// Each request carries the command's cookie ("IpcCookie"), its verb and sub-command index
    /// ("Verb", "SubCommandIndex"), the selected items ("Items", id lists) and, for prepare, the
    /// member asked for ("Member").
    /// </remarks>
    public class ExplorerCommandServer : ShellFolderServer
    {
        private const string ItemsName = "Items";

        /// <summary>
        /// The commands by cookie, for the lookups that come without a client process id.
        /// </summary>
        private static readonly ConcurrentDictionary<long, ExplorerCommand> _commands = new ConcurrentDictionary<long, ExplorerCommand>();

        public event EventHandler<ExplorerCommandEventArgs> ExplorerCommandInitialize;
        public event EventHandler<ExplorerCommandPrepareEventArgs> ExplorerCommandPrepare;
        public event EventHandler<ExplorerCommandInvokeEventArgs> ExplorerCommandInvoke;

        /// <summary>
        /// Gets the item id lists sent under a name with the command of a cookie, or null when the
        /// command or the name is unknown.
        /// </summary>
        public static IReadOnlyList<ShellItemIdList> GetItems(long cookie, string name)
        {
            if (name == null || !_commands.TryGetValue(cookie, out var command))
                return null;

            lock (command._idLists)
            {
                return command._idLists.TryGetValue(name, out var list) ? list : null;
            }
        }

        /// <summary>
        /// Gets how many items were sent with the command of a cookie, and the id list of the
        /// first one (null when there is none).
        /// </summary>
        public static void GetCountAndFirst(long cookie, out int count, out byte[] pidl)
        {
            var items = GetItems(cookie, ItemsName);
            count = items?.Count ?? 0;
            pidl = count > 0 ? items[0].Data : null;
        }

        public virtual void Start(ExplorerCommandConfiguration configuration)
        {
            Start((ShellFolderConfiguration)configuration);
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override void Start(ShellFolderConfiguration configuration)
        {
            if (configuration == null)
            {
                configuration = new ExplorerCommandConfiguration();
            }

            if (!(configuration is ExplorerCommandConfiguration))
            {
                throw new ArgumentException(null, nameof(configuration));
            }

            base.Configuration = configuration;

            // As for the other servers: an explicit NativeDllPath loads that proxy and stores it
            // on the configuration; otherwise the proxy of this license is used.
            var nativeProxy = configuration.NativeProxy;
            if (nativeProxy == null)
            {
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

            _ipcServer.Command += IpcServer_Command;
            _ipcServer.DictionaryCommand += IpcServer_DictionaryCommand;
            _ipcServer.Start(configuration.IpcFormat, configuration.ThrowOnDuplicateEndPoint);
        }

        public override void Stop(ServerStopOptions options)
        {
            var ipcServer = _ipcServer;
            if (ipcServer != null)
            {
                ipcServer.Stop((IpcServer.SERVER_STOP_FLAGS)options, 30000);
                ipcServer.Command -= IpcServer_Command;
                ipcServer.DictionaryCommand -= IpcServer_DictionaryCommand;
            }
        }

        internal override void IpcServer_Command(object sender, IpcServerCommandEventArgs e)
        {
            base.IpcServer_Command(sender, e);

            // The proxy releases a command instance with Dispose; the base removes its cookie.
            if (e.Command == IcpServerCommand.Dispose)
            {
                _commands.TryRemove(e.Cookie, out _);
            }
        }

        protected virtual void OnExplorerCommandInitialize(object sender, ExplorerCommandEventArgs e)
        {
            ExplorerCommandInitialize?.Invoke(sender, e);
        }

        protected virtual void OnExplorerCommandPrepare(object sender, ExplorerCommandPrepareEventArgs e)
        {
            ExplorerCommandPrepare?.Invoke(sender, e);
        }

        protected virtual void OnExplorerCommandInvoke(object sender, ExplorerCommandInvokeEventArgs e)
        {
            ExplorerCommandInvoke?.Invoke(sender, e);
        }

        private void IpcServer_DictionaryCommand(object sender, IpcServerDictionaryCommandEventArgs e)
        {
            if (e.Command != IcpServerDictionaryCommand.CommandInitialize &&
                e.Command != IcpServerDictionaryCommand.CommandPrepare &&
                e.Command != IcpServerDictionaryCommand.CommandInvoke)
                return;

            if (NativeProxy.IsImpersonatingClient)
            {
                e.Impersonate(false);
            }

            var cookie = e.Input.GetValue<long>("IpcCookie");
            var command = GetCommand(cookie, e);
            switch (e.Command)
            {
                case IcpServerDictionaryCommand.CommandInitialize:
                    // A handler may turn a sub-command into a command of its own verb; the proxy
                    // takes both back.
                    OnExplorerCommandInitialize(this, new ExplorerCommandEventArgs(command, cookie));
                    e.Output.SetValue("Verb", command.Verb ?? string.Empty);
                    e.Output.SetValue("SubCommandIndex", command.SubCommandIndex);
                    e.HResult = 0; // S_OK
                    break;

                case IcpServerDictionaryCommand.CommandPrepare:
                    var prepare = new ExplorerCommandPrepareEventArgs(command, cookie, e.Input.GetNullifiedValue("Member"));
                    OnExplorerCommandPrepare(this, prepare);
                    if (!prepare.Handled)
                    {
                        e.Output.SetValue("Title", command.Title);
                        e.Output.SetValue("Icon", command.Icon);
                        e.Output.SetValue("ToolTip", command.ToolTip);
                        e.Output.SetValue("Flags", (int)command.Flags);
                        e.Output.SetValue("State", (int)command.State);
                        e.Output.SetValue("SubCommandsCount", command.SubCommandsCount);
                    }
                    e.HResult = 0; // S_OK
                    break;

                case IcpServerDictionaryCommand.CommandInvoke:
                    var invoke = new ExplorerCommandInvokeEventArgs(command, cookie);
                    OnExplorerCommandInvoke(this, invoke);
                    // An invocation nobody handled keeps the E_NOTIMPL the request started with.
                    if (invoke.Handled)
                    {
                        e.HResult = 0; // S_OK
                    }
                    break;
            }
        }

        /// <summary>
        /// Gets the command of a cookie, made from the request on first use, and keeps the items
        /// the request sent with it.
        /// </summary>
        private static ExplorerCommand GetCommand(long cookie, IpcServerDictionaryCommandEventArgs e)
        {
            var command = IpcCookie.GetShellCommand(cookie, e.ClientProcessId, true);
            if (command == null)
            {
                command = new ExplorerCommand
                {
                    Verb = e.Input.GetNullifiedValue("Verb"),
                    SubCommandIndex = e.Input.GetValue("SubCommandIndex", -1)
                };
                IpcCookie.AssociateExplorerCommand(cookie, e.ClientProcessId, command);
            }
            _commands[cookie] = command;

            if (e.Input.TryGetValue(ItemsName, out var value))
            {
                var items = new List<ShellItemIdList>();
                if (value is byte[] one)
                {
                    if (one.Length > 0)
                        items.Add(new ShellItemIdList(one));
                }
                else if (value is object[] many)
                {
                    foreach (var o in many)
                    {
                        if (o is byte[] data && data.Length > 0)
                            items.Add(new ShellItemIdList(data));
                    }
                }

                lock (command._idLists)
                {
                    command._idLists[ItemsName] = items;
                }
            }
            return command;
        }
    }
}
