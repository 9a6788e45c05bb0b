using System;

namespace callback.ZenteVan.Core
{
	/// <summary>Represents the data of the <see cref="ShellNotification"/> class.</summary>
	public sealed class NotifyEventArgs : EventArgs, IWithIdList
	{
		/// <summary>
		/// ExtendedEvent is read from the payload of extended events; otherwise it keeps its default value.
		/// </summary>
		internal NotifyEventArgs(ShellItemIdList idList, WindowsShell.SHCNE @event)
		{
			IdList = idList;
			Event = @event;
			// Extended events carry their data in the payload of the first identifier; for other
			// events, or an empty list, ExtendedEventData stays null.
			if (Event == WindowsShell.SHCNE.SHCNE_EXTENDED_EVENT && idList != null && idList.Count > 0)
			{
				ExtendedEventData = idList[0].Payload;
				if (ExtendedEventData != null && ExtendedEventData.Length >= sizeof(int))
					ExtendedEvent = (WindowsShell.SHCNEE)BitConverter.ToInt32(ExtendedEventData, 0);
			}
		}

		/// <summary>Gets the shell item identifier list that indicates the item(s) affected by this notification.</summary>
		public ShellItemIdList IdList { get; }

		/// <summary>Gets the notification type.</summary>
		public WindowsShell.SHCNE Event { get; }

		/// <summary>Gets the extended notification type.</summary>
		public WindowsShell.SHCNEE ExtendedEvent { get; }

		/// <summary>Constructs a string containing the full path for the specified shell item.</summary>
		/// <returns>The full path for the shell item, or <strong>null</strong> if no path could be constructed.</returns>
		public string Path { get { return IdList?.GetPath(); } }

		/// <summary>Gets the file system path to the item(s) affected by this notification.</summary>
		public string FileSystemPath { get { return IdList?.GetFileSystemPath(); } }

		/// <summary>Returns underlying data of the extended notification event.</summary>
		public byte[] ExtendedEventData { get; }
	}
}
