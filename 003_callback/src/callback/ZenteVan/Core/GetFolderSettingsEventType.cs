namespace callback.ZenteVan.Core
{
    /// <summary>
    /// The folder settings request reported by the shell proxy. The values are those of
    /// IpcServer.GET_FOLDER_SETTINGS_EVENT_TYPE, which the server casts to this type.
    /// </summary>
    public enum GetFolderSettingsEventType
    {
    }
}
