namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// How a window is shown (the SW_ values of ShowWindow).
    /// </summary>
    public enum ShowWindowCommand
    {
        /// <summary>
        /// SW_SHOWNORMAL: activates and shows the window in its normal size and position.
        /// </summary>
        Normal = 1,
    }
}
