namespace callback.ZenteVan
{
    /// <summary>
    /// Whom a <see cref="ShellMenu"/> is registered for; the component starts with the current
    /// user (1).
    /// </summary>
    public enum ShellMenuScopes
    {
        isCurrentUser = 1,
    }
}
