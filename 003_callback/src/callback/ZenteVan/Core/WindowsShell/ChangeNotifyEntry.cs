namespace callback.ZenteVan.Core.WindowsShell
{
    /// <summary>
    /// One folder to watch for shell change notifications: the managed form of
    /// SHChangeNotifyEntry that ShellUtilities.ChangeNotifyRegister takes.
    /// </summary>
    public readonly struct ChangeNotifyEntry
    {
        public ChangeNotifyEntry(ShellItemIdList idList, bool isRecursive)
        {
            IdList = idList;
            IsRecursive = isRecursive;
        }

        /// <summary>The folder to watch; null watches nothing.</summary>
        public ShellItemIdList IdList { get; }

        /// <summary>True to also report changes under the folder's subfolders.</summary>
        public bool IsRecursive { get; }
    }
}
