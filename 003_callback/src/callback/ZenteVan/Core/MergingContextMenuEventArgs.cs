using System;
using System.Collections.Generic;

namespace callback.ZenteVan.Core
{
	/// <summary>Contains information about a merging context menu event.</summary>
	public class MergingContextMenuEventArgs : EventArgs
	{
		#region Constructors

		/// <summary>Initializes a new instance of the <see cref="MergingContextMenuEventArgs"/> class.</summary>
		internal MergingContextMenuEventArgs(ShellMenuMergeType mergeType, ShellFolder folder, List<ShellItem> items, List<ShellItemIdList> pidls, ShellMenu existingMenu, ShellMenu appendMenu)
		{
			// Options and Hwnd are not set by this constructor; the code that creates the args
			// fills them in afterwards.
			MergeType = mergeType;
			Folder = folder;
			// Both lists are wrapped read-only, not copied, so null lists throw here and the
			// caller's later edits remain visible.
			Items = items.AsReadOnly();
			PIDLs = pidls.AsReadOnly();
			ExistingMenu = existingMenu;
			AppendMenu = appendMenu;
		}
		#endregion

		/// <summary>Gets the merge type.</summary>
		public ShellMenuMergeType MergeType { get; }

		/// <summary>Gets the folder containing the items to which this context menu is associated.</summary>
		public ShellFolder Folder { get; }

		/// <summary>Gets the shell items that are contained within the parent folder and to which this context menu is associated.</summary>
		public IReadOnlyList<ShellItem> Items { get; }

		/// <summary>Gets the list of shell item identifier lists that represent the items to which this context menu is associated.</summary>
		public IReadOnlyList<ShellItemIdList> PIDLs { get; }

		/// <summary>Gets the shell menu that is added to.</summary>
		/// <remarks>The value of this property is <strong>null</strong> when the <see cref="MergeType"/> property is not equal to <see cref="ShellMenuMergeType.Outer"/>.</remarks>
		public ShellMenu ExistingMenu { get; }

		/// <summary>Gets the shell menu that is merged into the existing menu.</summary>
		public ShellMenu AppendMenu { get; }

		/// <summary>Gets or sets a set of bit flags that determine how the context menu will be merged.</summary>
		public WindowsShell.CMF Options { get; internal set; }

		/// <summary>Gets or sets the identifier of the parent window.</summary>
		public IntPtr Hwnd { get; internal set; }
	}
}
