namespace callback.ZenteVan.Core.Ipc
{
    /// <summary>
    /// A value that IpcDictionary stores in another form: Convert gives the value (a number,
    /// string, byte array, array or dictionary) that crosses to the native proxy.
    /// </summary>
    internal interface IIpcDictionaryConvertible
    {
        object Convert();
    }
}
