/*
 * Serves a shell namespace folder for its owning CShellFolder, turning shell-side requests into
 * the owner's events and keeping the state those requests share. Drag-and-drop events become Drag,
 * Drop and GetDragData calls on the owner. These calls use single-element arrays as in/out
 * parameters, and a temporary drag task is registered for the length of each event. Information
 * bars are stored per folder id and keyed by GUID string. Cached shell items are looked up by id
 * list or by user-provided id, and removing a folder also drops all its cached descendants. Each
 * shared map is locked separately: _mapIdInfoBar on itself, the id/PIDL maps on _mapsLock, and the
 * cache on _cacheByIdList.
 */
using callback.ZenteVan.Core;
using callback.ZenteVan.Core.Utilities;
using nsoftware.core.j2cs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using WindowsShell = callback.ZenteVan.Core.WindowsShell;
using WindowsPropertySystem = callback.ZenteVan.Core.WindowsPropertySystem;

namespace nsoftware.core
{
	#region CShellFolderServer

	internal class CShellFolderServer : ShellFolderServer
	{
		#region Private Members

		private CShellFolder _owner;

		/// <summary>
		/// Root folder object reused by GetFolderAsRoot while the requested id list stays the same;
		/// LookupItemInCache also returns it for an empty user id.
		/// </summary>
		internal CShellRootFolder _root = null;

		//Error constants
		internal const int ERROR_FILE_NOT_FOUND = 2;
		/// <summary>
		/// Win32 error codes under their usual names; ERROR_INSUFFICIENT_BUFFER drives the two-call
		/// GetDragData exchange in UpdateDragEventFormats.
		/// </summary>
		internal const int ERROR_HANDLE_EOF = 38;
		internal const int ERROR_INVALID_PARAMETER = 87;
		internal const int ERROR_INSUFFICIENT_BUFFER = 122;
		internal const int ERROR_WRONG_MODE = 614;
		internal const int ERROR_SERVICE_NOT_ACTIVE = 1062;
		internal const int ERROR_CONNECTION_ACTIVE = 1230;
		internal const int ERROR_INTERNAL_ERROR = 1359;
		internal override bool FireCompareItemsEvent
		{
			get { return _owner._fireCompareItemsEvent; }
		}

		//Properties
		internal WindowsPropertySystem.PropertyKey _sizePropertyKey = WindowsPropertySystem.System.Size;
		internal Dictionary<WindowsPropertySystem.PropertyKey, CShellColumnInfo> _customColumns = new Dictionary<WindowsPropertySystem.PropertyKey, CShellColumnInfo>();

		//Id/PIDL maps
		internal Dictionary<string, ShellItemIdList> _mapIdToPIDL = new Dictionary<string, ShellItemIdList>();
		/// <summary>
		/// Two-way mapping between user ids and id lists; FindItemByUserID reads it under
		/// _mapsLock.
		/// </summary>
		internal Dictionary<ShellItemIdList, string> _mapPIDLToId = new Dictionary<ShellItemIdList, string>();
		internal object _mapsLock = new object();

		//InformationBars
		internal Dictionary<string, Dictionary<string, InformationBar>> _mapIdInfoBar = new Dictionary<string, Dictionary<string, InformationBar>>();

		//Task list
		internal CShellFolderTasks ShellTaskList = new CShellFolderTasks();
		#endregion

		#region Constructor

		public CShellFolderServer(CShellFolder owner)
		{
			_owner = owner;
			_reportFileSystemPathToProxy = false; // by default
		}

		#endregion

		/// <summary>
		/// Creates the folder's bar dictionary on first use. A bar whose GUID is already present
		/// only gets its message replaced, so each GUID appears at most once per folder.
		/// </summary>
		public void ShowInformationBar(string folderId, Guid guid, string text)
		{
			lock (_mapIdInfoBar)
			{
				Dictionary<string, InformationBar> backedDictionary;
				string guidStr = guid.ToString();
				bool exists = true;
				if (!_mapIdInfoBar.TryGetValue(folderId, out backedDictionary))
				{
					backedDictionary = new Dictionary<string, InformationBar>();
					_mapIdInfoBar.Add(folderId, backedDictionary);
					exists = false;
				}
				InformationBar infoBar;
				if (exists && backedDictionary.TryGetValue(guidStr, out infoBar))
				{ 
					infoBar.Message = text;
				}
				else
				{
					InformationBar tmp = new InformationBar();
					tmp.Guid = guid;
					tmp.Message = text;
					backedDictionary.Add(guidStr, tmp);
				}
			}
		}
		/// <summary>
		/// Hiding clears the message but keeps the bar entry, unlike RemoveInformationBar; unknown
		/// folders or GUIDs are ignored.
		/// </summary>
		public void HideInformationBar(string folderId, Guid guid)
		{
			lock (_mapIdInfoBar)
			{
			    Dictionary<string, InformationBar> backedDictionary;
			    InformationBar infoBar;
			    if (_mapIdInfoBar.TryGetValue(folderId, out backedDictionary) && backedDictionary.TryGetValue(guid.ToString(), out infoBar))
			    {
				    infoBar.Message = string.Empty;
			    }
            }
        }
        public void RemoveInformationBar(string folderId, Guid guid)
        {
            lock (_mapIdInfoBar)
            {
	            Dictionary<string, InformationBar> backedDictionary;
	            if (_mapIdInfoBar.TryGetValue(folderId, out backedDictionary))
	            {
		            backedDictionary.Remove(guid.ToString());
	            }
            }
        }
        /// <summary>
        /// Returns a new list, so callers can use it after the lock is released; a folder with no
        /// bars gives an empty list, never null.
        /// </summary>
        public List<InformationBar> GetInformationBars(string folderId)
        {
            lock (_mapIdInfoBar)
            {
	            Dictionary<string, InformationBar> backedDictionary;
	            if (_mapIdInfoBar.TryGetValue(folderId, out backedDictionary))
	            {
		            return new List<InformationBar>(backedDictionary.Values.ToList());
	            }
            }
            return new List<InformationBar>(); // no results
        }
		#region Abstract Methods Override

		/// <summary>
		/// The root object is rebuilt only when none exists or a different id list is requested; a
		/// new root takes its SFGAO flags from the owner's attributes.
		/// </summary>
		protected override ShellFolder GetFolderAsRoot(ShellItemIdList idList)
		{
			if (_root == null || !_root.IdList.Equals(idList))
			{
				//create the root folder object
				_root = new CShellRootFolder(this, _owner, idList);
				_root.SetPropertyValue(WindowsPropertySystem.System.SFGAOFlags, (WindowsShell.SFGAO)(int)(_owner.GetAttributes()));
			}
			return _root;
		}

		/// <summary>
		/// Handles one drag/drop step for the owner. f, ke and rf are single-element arrays passed
		/// to the owner's event methods as in/out values. f carries the newline-separated format
		/// list, ke the allowed effect going in and the chosen effect coming out, and rf the
		/// handler's error code.
		/// </summary>
		protected override void OnDragDropTarget(DragDropTargetEventArgs e)
		{
			string[] f = new string[1]; f[0] = string.Empty;
			int[] rf = new int[1];
			int[] ke = new int[1]; ke[0] = (int)e.AllowedEffect;

			base.OnDragDropTarget(e);

			//register a new drag task
			CShellDragTask drag;
			// The drag task gives the event an id that GetDragData requests refer to; the finally
			// block removes it whatever happens.
			lock (ShellTaskList)
			{
				drag = ShellTaskList.AddDragTask();
				drag.DataObject = e.DataObject;
			}

			try
			{
				lock (_owner._dragDataItemsLock)
				{
					// renew drag items on new 'drag cycle' which starts with 'begin' event
					if (_owner._dragDataItems == null || _owner._dragDataItems.Cookie != e.Cookie || e.Type == DragDropTargetEventType.Begin)
					{
						_owner._dragDataItems = new CDragItemList(_owner, e.DataObject);
						_owner._dragDataItems.Cookie = e.Cookie;
					}

					//get the sourceId
					string sourceId;
					if (e.Item is CShellSimpleFolder)
					{
						sourceId = ((CShellSimpleFolder)e.Item).UserProvidedId;
					}
					else if (e.Item is CShellSimpleItem)
					{
						sourceId = ((CShellSimpleItem)e.Item).UserProvidedId;
					}
					else //this can happen when the target is not a shell folder item
					{
						sourceId = string.Empty;
					}

					switch (e.Type)
					{
						case DragDropTargetEventType.Prepare:
							break;
						case DragDropTargetEventType.Begin:
							break;
						case DragDropTargetEventType.DragEnter:
						case DragDropTargetEventType.DragOver:
						case DragDropTargetEventType.DragLeave:
							f[0] = CollectDragFormats(e);
							_owner.FireDrag(drag.Id, sourceId, (int)e.Type, e.KeyState, ke, f, rf);
							break;
						case DragDropTargetEventType.DragDrop:
							f[0] = CollectDragFormats(e);
							_owner.FireDrop(drag.Id, sourceId, e.KeyState, ke, f[0], rf);
							break;
					}

					// On Begin, f[0] is still empty when Drag fires, so the handler can fill it
					// with the formats it wants to supply. If the handler reports no error and
					// sets a list, the data object is replaced with those formats.
					if (e.Type == DragDropTargetEventType.Begin)
					{
						_owner.FireDrag(drag.Id, sourceId, (int)e.Type, e.KeyState, ke, f, rf);
						if (rf[0] == 0 && !String.IsNullOrEmpty(f[0]))
						{
							UpdateDragEventFormats(e, drag.Id, f[0]);
						}
					}
				}
				// Leave and Prepare keep the event's effect; every other step takes whatever
				// effect the handler left in ke[0].
				if (e.Type != DragDropTargetEventType.DragLeave && e.Type != DragDropTargetEventType.Prepare)
				{
					e.Effect = (DragDropEffects)ke[0];
				}
			}
			finally
			{
				//remove the drag task
				lock (ShellTaskList)
				{
					ShellTaskList.Remove(drag.Id);
				}
			}

			// A handler error becomes a Win32-style HRESULT: for example, rf 87 gives 0x80070057.
			if (rf[0] != 0)
			{
				_owner.FireError(rf[0], string.Format("Application reported error {0} when handling the drag operation", rf[0]));
				e.HResult = unchecked((int)0x80070000 | rf[0]);
			}
		}

		/// <summary>
		/// Replaces the event's data with data fetched from the owner for each format token; a
		/// token is either a number or a format name registered on the fly. Fetching takes two
		/// GetDragData calls. The first passes no buffer and must answer ERROR_INSUFFICIENT_BUFFER
		/// with the size in cbData[0], and the second passes a buffer of that size. A first call
		/// that succeeds, or a reported size of zero, adds nothing for that format.
		/// </summary>
		private void UpdateDragEventFormats(DragDropTargetEventArgs e, int taskId, string formatsStr)
		{
			if (string.IsNullOrEmpty(formatsStr))
			{
				return;
			}

			JavaStringTokenizer tokenizer = new JavaStringTokenizer(formatsStr, "\n");
			string formatName;
			int format;
			int[] cbData = new int[1];
			int[] rf = new int[1];
			byte[] buff = null;

			// Existing formats are dropped first, so only formats the handler supplies remain.
			e.DataObject.Clear();
			e._formats.Clear();

			while (tokenizer.HasMoreTokens())
			{
				formatName = tokenizer.NextToken();

				if (!int.TryParse(formatName, out format))
				{
					// Names become format numbers through registration; a result of -1 skips the
					// token.
					format = ShellDataObjectFormat.RegisterClipboardFormat(formatName);
					if (format == -1)
					{
						continue;
					}
				}

				rf[0] = 0;
				cbData[0] = 0;
				buff = null;
				_owner.FireGetDragData(taskId, format, buff, cbData, rf);

				if (rf[0] == CShellFolderServer.ERROR_INSUFFICIENT_BUFFER)
				{
					if (cbData[0] > 0)
					{
						rf[0] = 0;
						buff = new byte[cbData[0]];
						_owner.FireGetDragData(taskId, format, buff, cbData, rf);
						if (rf[0] == 0)
						{
							// A negative number parsed from the token is added under its text
							// instead of as a format number.
							if (format > -1)
							{
								e.AddFormat(format, buff);
							}
							else
							{
								e.AddFormat(formatName, buff);
							}
						}
						else
						{
							_owner.FireError(rf[0], String.Format("Application reported error {0} when handling GetDragData for format {1}", rf[0], format));
						}
					}
				}
				else if (rf[0] != 0)
				{
					_owner.FireError(rf[0], String.Format("Application reported error {0} when handling GetDragData for format {1}", rf[0], format));
				}
			}
		}

		/// <summary>
		/// Builds the newline-separated format list shown to handlers. For a data object with
		/// CF_HDROP and a format named Shell IDList Array, the result is CF_HDROP, a newline, then
		/// Shell IDList Array, with no trailing newline.
		/// </summary>
		private string CollectDragFormats(DragDropTargetEventArgs e)
		{
			if (e.DataObject == null) { return String.Empty; }
			System.Text.StringBuilder sb = new StringBuilder();
			foreach (ShellDataObjectFormat fmt in e.DataObject)
			{
				string name = string.Empty;

				const uint CF_HDROP = 15;
				const uint CF_BITMAP = 2;
				const uint CF_TEXT = 1;
				const uint CF_UNICODETEXT = 13;

				// Four standard formats get fixed names. Other formats use their own name, then
				// their number, and an unnamed format 0 is left out.
				switch (fmt.Format)
				{
					case (int)CF_HDROP: name = "CF_HDROP"; break;
					case (int)CF_BITMAP: name = "CF_BITMAP"; break;
					case (int)CF_TEXT: name = "CF_TEXT"; break;
					case (int)CF_UNICODETEXT: name = "CF_UNICODETEXT"; break;
					default: break;
				}

				if (name.Length == 0)
				{
					name = fmt.Name;
				}

				if (name.Length == 0)
				{
					if (fmt.Format == 0)
					{
						continue;
					}
					name = ((int)fmt.Format).ToString();
				}

				sb.Append(name);
				sb.Append('\n');
			}
			// Drops the newline after the last name.
			if (sb.Length > 0)
			{
				sb.Remove(sb.Length - 1, 1);
			}
			return sb.ToString();
		}

		#region Cache

		protected override ShellItem GetFromCache(ShellItemIdList idList)
		{
			lock (_cacheByIdList)
			{
				return LookupItemInCache(idList);
			}
		}

		/// <summary>
		/// The setter ignores its value, so the reported state comes only from _isCacheEnabled.
		/// </summary>
		protected override bool IsCacheEnabled
		{
			get
			{
				return this._isCacheEnabled;
			}
			set
			{
			}
		}

		#endregion

		#endregion

		#region internal

		/// <summary>
		/// Turns a nonzero handler result into an exception; zero means success.
		/// </summary>
		internal static void ValidateResultCode(int resultCode)
		{
			if (resultCode != 0)
			{
				throw new ZenteVanCoreException("Application error " + resultCode.ToString());
			}
		}

		/// <summary>
		/// Both overloads report the error to the owner before throwing, so the owner's error event
		/// fires even when the exception is caught.
		/// </summary>
		internal void ReportErrorAndThrow(int code, Exception ex)
		{
		    _owner.FireError(code, ex.Message);
			throw new ZenteVanCoreException(ex.Message, ex);
		}

		internal void ReportErrorAndThrow(int code, string errorMessage)
		{
		    _owner.FireError(code, errorMessage);
			throw new ZenteVanCoreException(errorMessage);
		}

		internal ShellItem FindItemByPIDL(ShellItemIdList idList)
		{
			return LookupItemInCache(idList);
		}

		/// <summary>
		/// Tries the id-to-PIDL map first. A known non-empty id list is looked up directly and its
		/// result returned even if null; only unmapped ids fall back to scanning the cache.
		/// </summary>
		internal ShellItem FindItemByUserID(string userProvidedId)
		{
			ShellItemIdList idList = null;
			lock (_mapsLock)
			{
				if (!_mapIdToPIDL.TryGetValue(userProvidedId, out idList))
				{
					idList = null;
				}
			}
			if (idList != null && idList.Count > 0)
			{
				return LookupItemInCache(idList);
			}
			return LookupItemInCache(userProvidedId);
		}

		#region Cache

		internal ShellItem LookupItemInCache(ShellItemIdList idList)
		{
			if (idList == null)
			{
				throw new ArgumentNullException("idList");
			}
			else
			{
				lock (_cacheByIdList)
				{
					ShellItem item = null;
					if (_cacheByIdList.TryGetValue(idList, out item))
					{
						return item;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// An empty id means the root. Any other id is matched by a linear scan of cached simple
		/// folders and items, returning the first match.
		/// </summary>
		internal ShellItem LookupItemInCache(string userProvidedId)
		{
			if (userProvidedId == null)
			{
				throw new ArgumentNullException("userProvidedId");
			}
			else if (userProvidedId.Length == 0)
			{
				return _root; //only root is allowed to have an 'empty' user id
			}
			else
			{
				lock (_cacheByIdList)
				{
					foreach (ShellItem item in _cacheByIdList.Values)
					{
						if (item is CShellSimpleFolder)
						{
							if (((CShellSimpleFolder)item).UserProvidedId.Equals(userProvidedId))
							{
								return item;
							}
						}
						else if (item is CShellSimpleItem)
						{
							if (((CShellSimpleItem)item).UserProvidedId.Equals(userProvidedId))
							{
								return item;
							}
						}
					}
				}
			}
			return null;
		}

		protected override void AddToCache(ShellItem item)
		{
			AddItemToCache(item);
		}

		/// <summary>
		/// Adds or overwrites the entry keyed by the item's id list; returns false only for a null
		/// item.
		/// </summary>
		internal bool AddItemToCache(ShellItem item)
		{
			if (item != null)
			{
				lock (_cacheByIdList)
				{
					_cacheByIdList.AddOrUpdate(item.IdList, item, (k, old) =>
					{
						return item;
					});
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Removing a folder also removes every cached descendant, and the removed item is
		/// returned.
		/// </summary>
		protected override ShellItem RemoveFromCache(ShellItemIdList idList)
		{
			ShellItem item = LookupItemInCache(idList);
			if (item != null)
			{
				RemoveItemFromCacheRecursively(item);
			}
			return item;
		}

		internal bool RemoveItemFromCache(ShellItem item)
		{
			lock (_cacheByIdList)
			{
				return _cacheByIdList.TryRemove(item.IdList, out item);
			}
		}

		/// <summary>
		/// Swaps cachedItem's cache entry for item when something other than item is cached under
		/// cachedItem's id list; if nothing is cached there, nothing happens. Afterwards, a
		/// non-empty user id held by only one of the two objects is copied to the other, so an item
		/// created without an id inherits the id of the entry it replaces.
		/// </summary>
		internal void ReplaceCachedItem(ShellItem cachedItem, ShellItem item)
		{
			lock (_cacheByIdList)
			{
				ShellItem it = null;
				if (_cacheByIdList.TryGetValue(cachedItem.IdList, out it) && it == item)
				{
					return; //item already cached
				}
				else if (it != null)
				{
					_cacheByIdList.TryRemove(cachedItem.IdList, out it);
					_cacheByIdList.TryAdd(item.IdList, item);

					string id1;
					if (cachedItem is CShellSimpleFolder)
					{
						id1 = ((CShellSimpleFolder)cachedItem).UserProvidedId;
					}
					else if (cachedItem is CShellSimpleItem)
					{
						id1 = ((CShellSimpleItem)cachedItem).UserProvidedId;
					}
					else
					{
						id1 = string.Empty;
					}

					string id2;
					if (item is CShellSimpleFolder)
					{
						id2 = ((CShellSimpleFolder)item).UserProvidedId;
					}
					else if (item is CShellSimpleItem)
					{
						id2 = ((CShellSimpleItem)item).UserProvidedId;
					}
					else
					{
						id2 = string.Empty;
					}

					if (id1.Length > 0 && id2.Length == 0)
					{
						if(item is CShellSimpleFolder)
						{
							((CShellSimpleFolder)item).UserProvidedId = id1;
						}
						else if (item is CShellSimpleItem)
						{
							((CShellSimpleItem)item).UserProvidedId = id1;
						}
					}
					else if (id2.Length > 0 && id1.Length == 0)
					{
						if (cachedItem is CShellSimpleFolder)
						{
							((CShellSimpleFolder)cachedItem).UserProvidedId = id2;
						}
						else if (cachedItem is CShellSimpleItem)
						{
							((CShellSimpleItem)cachedItem).UserProvidedId = id2;
						}
					}
				}
			}
		}

		/// <summary>
		/// Holds the cache lock while collecting and removing descendants, so other users of that
		/// lock see the removal as one step.
		/// </summary>
		internal bool RemoveItemFromCacheRecursively(ShellItem item)
		{
			lock (_cacheByIdList)
			{
				List<ShellItem> children = new List<ShellItem>();
				if (item.IsFolder)
				{
					IntCollectChildren(item, children);
					foreach (ShellItem child in children)
					{
						ShellItem nouse;
						_cacheByIdList.TryRemove(child.IdList, out nouse);
					}
				}
				return _cacheByIdList.TryRemove(item.IdList, out item);
			}
		}

		/// <summary>
		/// Depth-first walk of simple folders' _children; children of other folder types are not
		/// collected.
		/// </summary>
		private void IntCollectChildren(ShellItem parent, List<ShellItem> items)
		{
			if (parent is CShellSimpleFolder)
			{
				foreach (ShellItem child in (parent as CShellSimpleFolder)._children.Values)
				{
					items.Add(child);
					//child my be a folder, then collect its children too
					if (child.IsFolder)
					{
						IntCollectChildren(child, items);
					}
				}
			}
		}

		#endregion

		#endregion

	}

	#endregion
}
