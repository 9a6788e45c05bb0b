/*
 * Names the operations in the IPC command set: menu merging, verbs and commands, drag and drop,
 * rename, move and recycle, info bars, data objects, file dialog, columns and overlay icons.
 */
namespace callback.ZenteVan.Core.Ipc
{
    internal enum IcpServerDictionaryCommand
    {
        /// <summary>
        /// Values are implicit positions. Unused is 0, MergeContextMenu is 1 and
        /// OverlayIconIsMemberOf is 47. Inserting or reordering a member renumbers every member
        /// after it, so add new members at the end.
        /// </summary>
        Unused,
        MergeContextMenu,
        MergeMenu,
        UnmergeMenu,
        GetVerb,
        InvokeCommand,
        MapCommandName,
        SetNameOf,
        RemoveItem,
        DragEnter,
        DragOver,
        DragLeave,
        Drop,
        RecycleItem,
        RenameItem,
        MoveItem,
        GetInfoBar,
        GetInfoBarMenu,
        HandleInfoBarMenu,
        DidDragDrop,
        FileDialogEvent,
        GetFolderSettings,
        ModifyContextMenuFlags,
        QueryContextMenu,
        ManageColumns,
        GetUri,
        GetCustomColumnDetailsOf,
        SelectAndEditItem,
        GetDataObject,
        DragDropGetParams,
        GetValidCharacters,
        GetMaxLength,
        GetFileDialogProperties,
        BeginDragDrop,
        Refresh,
        DataObjectEnumFormatEtc,
        DataObjectSetData,
        DataObjectGetData,
        DataObjectQueryData,
        QueryStatus,
        Exec,
        ApplyPropertiesToItemGet,
        ApplyPropertiesToItemSet,
        CommandInitialize,
        CommandPrepare,
        CommandInvoke,
        OverlayIconGetInfo,
        OverlayIconIsMemberOf
    }
}
