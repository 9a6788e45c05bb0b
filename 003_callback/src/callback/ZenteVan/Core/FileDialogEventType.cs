namespace callback.ZenteVan.Core
{
    /// <summary>
    /// The file dialog event reported by the shell proxy. The values are those of
    /// IpcServer.FILE_DIALOG_EVENT_TYPE (1 to 11), which the server casts to this type.
    /// </summary>
    public enum FileDialogEventType
    {
        OnClosed = 11,
    }
}
