namespace callback.ZenteVan
{
    /// <summary>
    /// Whom a <see cref="ShellFolder"/> is registered for; the component starts with the current
    /// user (1).
    /// </summary>
    public enum ShellFolderScopes
    {
        isCurrentUser = 1,
    }
}
