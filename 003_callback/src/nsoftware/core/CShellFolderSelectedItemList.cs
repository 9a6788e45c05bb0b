/*
 * Supplies the selected-item list for a shell folder's selection. The list holds the selection's
 * PIDLs in SourcePIDLs and creates elements on demand, and each element resolves its id and path
 * from the PIDL at its own index. An element first looks the PIDL up in the folder server's cache
 * and takes the user-provided id and file-system path of a known item. Otherwise it asks the shell
 * for a file-system path and leaves the id empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using callback.ZenteVan.Core;
namespace nsoftware.core
{
	#region CShellFolderSelectedItem

	internal class CShellFolderSelectedItem : CSelectedItem
	{
		#region Constructors

		protected internal CShellFolderSelectedItem(CBaseSelectedItemList owner, int index)
			: base(owner, index)
		{
		}

		#endregion

		#region Implementations

		/// <summary>
		/// Runs once per element. SourcePIDLs must be set on the owning list before any element is
		/// initialized, because the element reads its PIDL from there by index.
		/// </summary>
		internal override void Initialize()
		{
			if (_initialized) { return; }

			// selected item may not have id (not cached items)
			_id = String.Empty;
            _fileName = String.Empty; //"FileName" and "Path" is the same here
            _pidl = null;
            ShellItemIdList idList = ((CShellFolderSelectedItemList)_owner).SourcePIDLs[_index];
		    _pidl = idList.Data;
			ShellItem item = ((CShellFolderSelectedItemList)_owner)._owner._server.FindItemByPIDL(idList);
			if (item != null)
			{
				if (item is CShellSimpleItem)
				{
					_id = ((CShellSimpleItem)item).UserProvidedId;
				}
				else if (item is CShellSimpleFolder)
				{
					_id = ((CShellSimpleFolder)item).UserProvidedId;
				}
				_fileName = item.FileSystemPath;
			}
			else
			{
				// Fallback for items not in the cache: the path comes from the shell, and if that
				// fails both id and name stay empty.
				StringBuilder sb = new StringBuilder(261);
				if (CShellBase.SHGetPathFromIDListW(_pidl, sb))
				{
					_fileName = sb.ToString();
				}
			}
			_initialized = true;
		}

		internal override CSelectedItem Clone()
		{
			CShellFolderSelectedItem clone = new CShellFolderSelectedItem(_owner, _index);
			this.CopyTo(clone);
			return clone;
		}

		#endregion
	}

	#endregion CShellFolderSelectedItem
	#region CShellFolderSelectedItemList

	internal class CShellFolderSelectedItemList : CBaseSelectedItemList
	{
		#region Internal Fields

		internal CShellFolder _owner;

		internal IReadOnlyList<ShellItemIdList> SourcePIDLs { get; set; }

		#endregion

		#region Constructors

		internal CShellFolderSelectedItemList(CShellFolder owner, int count): base(count)
		{
			_owner = owner;
		}

		#endregion

		/// <summary>
		/// Factory the base list uses to create the element for a given index.
		/// </summary>
		protected override CSelectedItem createElement(int index)
		{
			return new CShellFolderSelectedItem(this, index);
		}
	}

	#endregion CShellFolderSelectedItemList
}
