namespace callback.ZenteVan.Core
{
    /// <summary>
    /// The shell asks for one member of the command (Title, Icon, ToolTip, CanonicalName, Flags,
    /// State or SubCommands). Unless Handled is set, the command's values are sent back.
    /// </summary>
    public class ExplorerCommandPrepareEventArgs : ExplorerCommandEventArgs
    {
        internal ExplorerCommandPrepareEventArgs(ExplorerCommand command, long cookie, string prepareMemberName)
            : base(command, cookie)
        {
            PrepareMemberName = prepareMemberName;
        }

        public string PrepareMemberName { get; }
    }
}
