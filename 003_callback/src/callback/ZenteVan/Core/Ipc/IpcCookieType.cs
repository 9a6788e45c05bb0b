/*
 * Classifies IPC cookies by kind of object, numbered implicitly from Native (0) to PIDLList (10).
 */
namespace callback.ZenteVan.Core.Ipc
{
    internal enum IpcCookieType
    {
        Native,
        OnDemandDataObject,
        ShellContent,
        ShellItemIEnumerator,
        PropertyStore,
        IpcStream,
        ShellMenu,
        ShellItemList,
        ExplorerCommand,
        OverlayIcon,
        PIDLList
    }
}
