namespace callback.ZenteVan.Core
{
    /// <summary>
    /// The operation an <see cref="ShellOperationEventArgs"/> asks a folder to carry out.
    /// </summary>
    public enum ShellOperation
    {
        SetNameOf,
        RemoveItem,
        RenameItem,
        MoveItem,
        RecycleItem,
        SetProperties,
    }
}
