using System.Collections.Generic;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// One Explorer command (IExplorerCommand) of the native proxy, as the handlers see it: the
    /// verb and sub-command it stands for, and what the shell shows for it.
    /// </summary>
    public class ExplorerCommand
    {
        /// <summary>
        /// The item id lists sent with the command, by input name.
        /// </summary>
        internal readonly Dictionary<string, IReadOnlyList<ShellItemIdList>> _idLists = new Dictionary<string, IReadOnlyList<ShellItemIdList>>();

        public string Verb { get; set; }

        /// <summary>
        /// The index of the sub-command under Verb, or -1 for the command itself.
        /// </summary>
        public int SubCommandIndex { get; set; } = -1;

        public string Title { get; set; }

        /// <summary>
        /// The icon resource ("path,index").
        /// </summary>
        public string Icon { get; set; }

        public string ToolTip { get; set; }

        public EXPCMDFLAGS Flags { get; set; }

        public EXPCMDSTATE State { get; set; }

        public int SubCommandsCount { get; set; }
    }
}
