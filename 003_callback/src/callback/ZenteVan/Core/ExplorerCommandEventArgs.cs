using System;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// An Explorer command request; Cookie names the command instance in the native proxy and the
    /// items sent with it (see ExplorerCommandServer.GetItems).
    /// </summary>
    public class ExplorerCommandEventArgs : EventArgs
    {
        internal ExplorerCommandEventArgs(ExplorerCommand command, long cookie)
        {
            Command = command;
            Cookie = cookie;
        }

        public ExplorerCommand Command { get; }

        public long Cookie { get; }

        /// <summary>
        /// Set by a handler that has answered the request itself.
        /// </summary>
        public bool Handled { get; set; }
    }
}
