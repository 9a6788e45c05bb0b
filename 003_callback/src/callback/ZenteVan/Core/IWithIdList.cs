namespace callback.ZenteVan.Core
{
    /// <summary>
    /// An object that stands for a shell item through its absolute id list (relative to the
    /// desktop).
    /// </summary>
    public interface IWithIdList
    {
        /// <summary>
        /// Gets the id list, or null when there is none.
        /// </summary>
        ShellItemIdList IdList { get; }
    }
}
