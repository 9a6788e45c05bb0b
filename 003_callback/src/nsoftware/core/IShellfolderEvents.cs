/*
 * Callbacks raised for shell folder work: listing, item info and data, columns, menus, drag and
 * drop, moves, deletes and renames. Outputs travel through array parameters rather than out or
 * ref, so the handler writes into arrays the caller supplies and the caller reads them after the
 * call returns. Most calls also carry a resultCode array for the handler's status.
 */
namespace nsoftware.core
{
	public interface IShellfolderEvents
	{
		void FireError(int errorCode,string description);

		void FireCompareItems(string item1Id,string item2Id,string formatId,int propertyId,int options,bool[] handled,int[] result);

		void FireDrag(int taskId,string targetId,int dragType,int keyState,int[] AllowedEffects,string[] formats,int[] resultCode);

		/// <summary>
		/// Unlike FireDrag, formats here is a single string rather than an array, so the handler
		/// cannot write a value back through it.
		/// </summary>
		void FireDrop(int taskId,string targetId,int keyState,int[] AllowedEffects,string formats,int[] resultCode);

		void FireGetItemId(string parentId,string displayName,string[] itemId,int[] resultCode);

		/// <summary>
		/// The handler fills buffer and reports how many bytes it wrote through bytesToRead.
		/// </summary>
		void FireGetDragData(int taskId,int formatId,byte[] buffer,int[] bytesToRead,int[] resultCode);

		void FireGetInfoBar(string folderId,string[] guid,string[] text);

		void FireGetInfoTip(string itemId,string[] infoTip);

		/// <summary>
		/// start is a long offset into the item's data; length is an array so a different count can
		/// come back.
		/// </summary>
		void FireGetItemData(string itemId,long start,int[] length,byte[] buffer,int[] resultCode);

		/// <summary>
		/// Seven outputs in one call: attributes and size as long arrays, the strings and icon
		/// index as arrays.
		/// </summary>
		void FireGetItemInfo(string itemId,long[] attributes,long[] size,string[] displayName,string[] fileSystemPath,string[] iconPath,int[] iconIndex,int[] resultCode);

		void FireGetNameLimits(string folderId,int[] maxLength,string[] allowedCharacters,string[] disallowedCharacters);

		void FireListItems(int taskId,string parentId,int flags,int[] resultCode);

		void FireGetProperties(int taskId,string itemId,int[] resultCode);

		void FireGetColumns(int taskId,string folderId,int[] resultCode);

		void FireMergeMenu(int taskId,string folderId,string existingMenuVerbs,int flags,int[] resultCode);

		void FireMergeMenuTop(int taskId,string folderId,string existingMenuVerbs,int flags,bool[] showNewMenu,int[] resultCode);

		void FireMergeMenuBottom(int taskId,string folderId,string existingMenuVerbs,int flags,int[] resultCode);

		/// <summary>
		/// Besides FireError, the only folder callback with no array parameter, so it returns
		/// nothing to the caller.
		/// </summary>
		void FireInvokeMenu(string verb,string folderId);

		void FireMoveItem(string itemId,string destId,string DestPath,byte[] DestPIDL,int[] resultCode);

		void FireDeleteItem(string itemId,bool toRecycleBin,int[] resultCode);

		void FireRenameItem(string itemId,string newName,int[] resultCode);
	}
}
