namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// Where a COM server is registered.
    /// </summary>
    public enum RegistrationMode
    {
        /// <summary>
        /// For the current user only (HKEY_CURRENT_USER), which needs UAC to be on.
        /// </summary>
        User = 1,
    }
}
