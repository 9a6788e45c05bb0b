namespace callback.ZenteVan.Core.WindowsShell
{
    /// <summary>
    /// The editor names given to <see cref="ShellBrowsableAttribute"/>.
    /// </summary>
    public static class ShellBrowseType
    {
        public const string ObjectEditor = "ObjectEditor";
    }
}
