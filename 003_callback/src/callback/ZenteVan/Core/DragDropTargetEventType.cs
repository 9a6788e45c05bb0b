namespace callback.ZenteVan.Core
{
    /// <summary>
    /// The step of a drag and drop onto a shell folder.
    /// </summary>
    public enum DragDropTargetEventType
    {
        Begin,
        Prepare,
        DragEnter,
        DragOver,
        DragLeave,
        DragDrop,
    }
}
