namespace callback.ZenteVan.Core
{
    /// <summary>
    /// The command is invoked on the items sent with it; a handler that runs it sets Handled.
    /// </summary>
    public class ExplorerCommandInvokeEventArgs : ExplorerCommandEventArgs
    {
        internal ExplorerCommandInvokeEventArgs(ExplorerCommand command, long cookie)
            : base(command, cookie)
        {
        }
    }
}
