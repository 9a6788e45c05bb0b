using System;
using System.Diagnostics;
using System.Threading.Tasks;
using callback.ZenteVan.Core.Ipc;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// The shell client context of the IPC call being served on the current thread: the context
    /// cookie and process of the Explorer window or file dialog that made the call. Each IPC
    /// request sets it when its event arguments are built, so it is valid on the thread serving
    /// that request; work moved to another thread takes a <see cref="Clone"/> along.
    /// </summary>
    public sealed class ShellContext
    {
        [ThreadStatic]
        private static ShellContext _current;

        private readonly long _contextCookie;
        private readonly int _clientProcessId;

        private ShellContext(long contextCookie, int clientProcessId)
        {
            _contextCookie = contextCookie;
            _clientProcessId = clientProcessId;
        }

        /// <summary>
        /// Gets the context of the current thread; outside an IPC call it is empty.
        /// </summary>
        public static ShellContext Current => _current ?? new ShellContext(0, 0);

        /// <summary>
        /// Gets whether there is no shell client context (no context cookie).
        /// </summary>
        public bool IsEmpty => _contextCookie == 0;

        public ShellContext Clone() => new ShellContext(_contextCookie, _clientProcessId);

        /// <summary>
        /// Finds the shell view of this context that shows <paramref name="folder"/>, or null.
        /// </summary>
        public Task<ZenteVanView> GetZenteVanViewAsync(ShellFolder folder)
        {
            if (folder == null)
                throw new ArgumentNullException(nameof(folder));

            if (IsEmpty)
                return Task.FromResult<ZenteVanView>(null);

            return ZenteVanView.GetFromContextAsync(folder.IdList, _contextCookie, ShellFolderServer.FolderId, _clientProcessId);
        }

        internal static void SetContext(IpcServerEventArgs e)
        {
            _current = new ShellContext(e.ContextCookie, e.ClientProcessId);
        }

        /// <summary>
        /// Called with the file dialog event being handled for a client process, and with null once
        /// the dialog closes. Nothing in this library reads them back, so nothing is kept.
        /// </summary>
        internal static void SetLastFileDialogEventArgs(int processId, FileDialogEventArgs args)
        {
        }

        /// <summary>
        /// Gets a process by id; null when the id is 0 or the process cannot be opened.
        /// </summary>
        public static Process LoadProcess(int processId)
        {
            if (processId == 0)
                return null;

            try
            {
                return Process.GetProcessById(processId);
            }
            catch
            {
                return null;
            }
        }
    }
}
