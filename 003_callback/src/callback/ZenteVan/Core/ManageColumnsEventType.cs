namespace callback.ZenteVan.Core
{
    /// <summary>
    /// The column management event reported by the shell proxy. The values are those of
    /// IpcServer.MANAGE_COLUMNS_EVENT_TYPE, which the server casts to this type.
    /// </summary>
    public enum ManageColumnsEventType
    {
    }
}
