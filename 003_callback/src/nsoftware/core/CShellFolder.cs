/*
 * Connects the virtual shell folder component to its server. Settings are held in fields and
 * partly in the registry, and install and uninstall pass them to ShellFolderServer. Activation
 * starts a CShellFolderServer that calls back into this object. While active, the server's pending
 * tasks are completed by the task methods, each of which looks up its task by id under a lock on
 * the server's task list. Change reports update cached items and the id/PIDL maps, then send shell
 * change notifications. Server events are forwarded to the sink, and most settings can only change
 * while the component is inactive.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using callback.ZenteVan.Core;
using callback.ZenteVan.Core.WindowsShell;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.Client;
using callback.ZenteVan.Core.Utilities;
using WindowsPropertySystem = callback.ZenteVan.Core.WindowsPropertySystem;
using RegistryValueKind = Microsoft.Win32.RegistryValueKind;

namespace nsoftware.core
{
	/// <summary>
	/// The CShellFolder class implements the ShellFolder component: it installs,
	/// activates and updates the virtual shell folder server and forwards its events.
	/// </summary>
	class CShellFolder : CShellBase, IShellfolderEvents
	{

		// ***** PUBLIC METHODS *****

		public CShellFolder(object sink, object syncObj) : base(syncObj)
		{
			// The sink is cast with 'as', so an object that does not implement IShellfolderEvents
			// leaves it null. In that case every Fire method does nothing and GetRTK returns an
			// empty string.
			this.sink = sink as IShellfolderEvents;
		}

		protected internal override string Do_Config(ConfigSetting config)
		{
			// The property name is lowercased once and each branch compares it with a lowercased
			// literal, so matching ignores case. A query returns the current value and a set
			// returns an empty string.
			string property = config.GetProperty().ToLowerInvariant();
			if (property == "includeclipboardformats".ToLowerInvariant())
			{
				if (config.IsQuery())
				{
					return GetIncludeClipboardFormats();
				}

				// Settings that shape the running server may only change while inactive.
				// CheckInactive throws code 1230 otherwise.
				CheckInactive();
				SetIncludeClipboardFormats(config.GetValueAsString());
				return string.Empty;
			}

			if (property == "excludeclipboardformats".ToLowerInvariant())
			{
				if (config.IsQuery())
				{
					return GetExcludeClipboardFormats();
				}

				CheckInactive();
				SetExcludeClipboardFormats(config.GetValueAsString());
				return string.Empty;
			}

			if (property == "firecompareitems".ToLowerInvariant())
			{
				if (config.IsQuery())
				{
					return _fireCompareItemsEvent.ToString();
				}

				CheckInactive();
				_fireCompareItemsEvent = config.GetValueAsBoolean();
				return string.Empty;
			}

			// FolderClassGUID, ProductGUID and ProxyID are read-only: setting them is accepted and
			// ignored, returning an empty string.
			if (property == "folderclassguid".ToLowerInvariant())
			{
				if (config.IsQuery())
				{
					return GetFolderGUID();
				}

				return string.Empty;
			}

			if (property == "refreshbuttontext".ToLowerInvariant())
			{
				if (config.IsQuery())
				{
					return _refreshButtonText;
				}

				CheckInactive();
				_refreshButtonText = config.GetValueAsString();
				return string.Empty;
			}

			if (property == "ipcerrortext".ToLowerInvariant())
			{
				if (config.IsQuery())
				{
					return _ipcErrorText;
				}

				CheckInactive();
				_ipcErrorText = config.GetValueAsString();
				return string.Empty;
			}

			if (property == "productguid".ToLowerInvariant())
			{
				if (config.IsQuery())
				{
					return GetProductGUID();
				}

				return string.Empty;
			}

			if (property == "proxyid".ToLowerInvariant())
			{
				if (config.IsQuery())
				{
					return GetProxyID();
				}

				return string.Empty;
			}

			// Names not handled here go to the base class.
			return base.Do_Config(config);
		}

		protected override string GetRTK()
		{
			if (sink != null)
			{
				// The runtime license is read from the sink's RuntimeLicense property.
				return GetPropertyValue(sink, "RuntimeLicense");
			}
			else
			{
				return string.Empty;
			}
		}

		public void Do_Install()
		{
			CheckInactive();

			try
			{
				if (!string.IsNullOrEmpty(_pathToDLL))
				{
					// AdjustDllPath runs only when a DLL path was set. An empty path is passed on
					// unchanged.
					AdjustDllPath();
				}
				// A negative wait time becomes 5000 and a negative batch size becomes 0 before the
				// uint casts, so no negative value wraps to a huge unsigned number. For example, a
				// wait time of -1 is sent as 5000.
				ShellFolderServer.Install(GetRTK()
					, _pathToDLL
					, _perUserInstallation
					, _displayName
					, _namespaceLocation
					, _refreshButtonText
					, _ipcErrorText
					, _iconLocation
					, _ipcFormat
					, _serverStartCommandLine
					, _serverStartOperation
					, _serverStartArguments
					, _serverStartWorkingDirectory
					, (uint)_serverStartShowOption
					, (uint)(_serverStartTimeToWait < 0 ? 5000 : _serverStartTimeToWait)
					, (uint)(_enumerationBatchSize < 0 ? 0 : _enumerationBatchSize)
					, _attributes
					);
			}
			catch (ZenteVanCoreException e)
			{
				// Server-layer errors are first reported through the Error event, then rethrown as
				// CoreException with the same code and message.
				FireError(e.Code, e.Message);
				throw new CoreException(e.Code, e.Message);
			}
		}

		/// <summary>
		/// Installed means the key ProjectsRegKeyName plus the product GUID exists, under HKCU for
		/// a per-user installation or HKLM otherwise. An empty GUID means not installed, and any
		/// exception while opening counts as absent.
		/// </summary>
		protected override bool IsInstalled()
		{
			string guid = GetProductGUID();
			if (string.IsNullOrEmpty(guid))
			{
				return false;
			}
			if (_perUserInstallation)
			{
				try
				{
					RegistryKey key = Registry.CurrentUser.OpenSubKey(ProjectsRegKeyName + guid, false);
					if (key != null)
					{
						key.Close();
						return true;
					}
				}
				catch { } // The registry key does not exist.
			}
			else
			{
				try
				{
					RegistryKey key = Registry.LocalMachine.OpenSubKey(ProjectsRegKeyName + guid, false);
					if (key != null)
					{
						key.Close();
						return true;
					}
				}
				catch { } // The registry key does not exist.
			}
			return false;
		}

		public void Do_Uninstall()
		{
			CheckInactive();

			try
			{
				if (!string.IsNullOrEmpty(_pathToDLL))
				{
					AdjustDllPath();
				}
				// Uninstall identifies the product by _guidForUninstall, not by the current
				// product GUID.
				ShellFolderServer.Uninstall(GetRTK(), _guidForUninstall, _pathToDLL, _perUserInstallation);
			}
			catch (ZenteVanCoreException e)
			{
				FireError(e.Code, e.Message);
				throw new CoreException(e.Code, e.Message);
			}
		}

		public void Do_Activate()
		{
			CheckInactive();

			try
			{
				// A new server is created on each activation with this object as its callback
				// target. The task and refresh methods below work through it.
				_server = new CShellFolderServer(this);
				ShellFolderConfiguration config = new ShellFolderConfiguration();
				config.NativeDllPath = _pathToDLL;
				config.IpcFormat = _ipcFormat;
				config.ThrowOnDuplicateEndPoint = _throwOnDuplicateEndPoint;
				config.NativeProxy = FindProxy();
				// Activation needs either an explicit native DLL path or a proxy returned by
				// FindProxy. With neither, it throws code 20 before anything starts.
				if (string.IsNullOrEmpty(config.NativeDllPath) && (config.NativeProxy == null))
				{
					throw new CoreException(20, "SHB0020: Cannot locate native proxy DLL, and the path to the DLL was not set.");
				}
				_server.Start(config);
				// _active is set only after Start returns, so a failed start leaves the component
				// inactive.
				_active = true;
			}
			catch (ZenteVanCoreException e)
			{
				FireError(e.Code, e.Message);
				throw new CoreException(e.Code, e.Message);
			}
		}

		public void Do_Deactivate()
		{
			try
			{
				// _active is cleared only after Stop returns, so a failing Stop keeps the
				// component marked active.
				_server.Stop();
				_active = false;
			}
			catch (ZenteVanCoreException e)
			{
				FireError(e.Code, e.Message);
				throw new CoreException(e.Code, e.Message);
			}
		}

		public void Do_ListItem(int taskId, string id, long attributes, long size, string displayName, string fileSystemPath, string iconPath, int iconIndex)
		{
			CheckActive();

			// Locking the server's task list serializes this call with every other caller that
			// locks the same list, while the task is found and its results change.
			lock (_server.ShellTaskList)
			{
				// An unknown id makes FindTaskById fire Error and throw. A known task of the wrong
				// kind throws code 87 without firing Error.
				CShellFolderTask task = FindTaskById(taskId);
				if (task is CShellListShellItemsTask)
				{
					CShellItemInfo item = new CShellItemInfo();
					item.Attributes = attributes;
					item.DisplayName = displayName;
					item.FileSystemPath = fileSystemPath;
					item.Id = id;
					item.IconPath = iconPath;
					item.IconIndex = iconIndex;
					// The filled item is appended to the listing task's Results in the order the
					// calls arrive.
					item.Size = size;
					((CShellListShellItemsTask)task).Results.Add(item);
				}
				else
				{
					throw new CoreException(87, "Invalid task Id");
				}
			}
		}

		public void Do_AddMenuItem(int taskId, string verb, string parentVerb, string caption, bool defaultItem, bool enabled)
		{
			CheckActive();

			lock (_server.ShellTaskList)
			{
				CShellFolderTask task = FindTaskById(taskId);
				if (task is CShellListMenuItemsTask)
				{
					// Menu changes go to the folder that owns the task. Server exceptions keep
					// their code, and any other exception is wrapped.
					try
					{
						((CShellListMenuItemsTask)task).Folder.AddMenuItem((CShellListMenuItemsTask)task, verb, parentVerb, caption, defaultItem, enabled);
					}
					catch (ZenteVanCoreException e)
					{
						throw new CoreException(e.Code, e.Message);
					}
					catch (Exception e)
					{
						throw new CoreException(e);
					}
				}
				else
				{
					throw new CoreException(87, "Invalid task Id");
				}
			}
		}

		public void Do_AddColumn(int taskId, string propFormatGUID, int propId, int flags, string name, int defaultWidth, int viewFlags)
		{
			CheckActive();

			lock (_server.ShellTaskList)
			{
				CShellFolderTask task = FindTaskById(taskId);
				if (task is CShellListShellItemsTask)
				{
					try
					{
						// Columns attach to the item the listing task currently points at, which
						// must be a CShellSimpleFolder. Any other item fires Error 614 and throws.
						ShellItem cFolder = ((CShellListShellItemsTask)task).CurrentItem;
						if (cFolder == null)
						{
							throw new CoreException(87, "Invalid task Id");
						}
						if (!(cFolder is CShellSimpleFolder))
						{
							FireError(614, "ListColumn called not for a folder");
							throw new CoreException("ListColumn called not for a folder");
						}
						// A malformed GUID string makes the Guid constructor throw, and the
						// generic catch below wraps that in CoreException.
						PropertyKey key = new PropertyKey(new Guid(propFormatGUID), propId);
						((CShellSimpleFolder)cFolder).AddColumn(key, (SHCOLSTATE)flags);
						// A name makes this a custom column. Its display info is kept in the
						// server's _customColumns map, keyed by property key. The entry is created
						// on first use, so a repeated call for the same key overwrites name, width
						// and view flags. Without a name, only the column state is added to the
						// folder.
						if (!string.IsNullOrEmpty(name))
						{
							CShellColumnInfo ci = null;
							if (!_server._customColumns.TryGetValue(key, out ci) || (ci == null))
							{
								ci = new CShellColumnInfo();
								_server._customColumns.Add(key, ci);
							}
							ci.Name = name;
							ci.DefaultWidth = defaultWidth;
							ci.Flags = viewFlags;
						}
					}
					catch (ZenteVanCoreException e)
					{
						throw new CoreException(e.Code, e.Message);
					}
					catch (Exception e)
					{
						throw new CoreException(e);
					}
				}
				else
				{
					throw new CoreException(87, "Invalid task Id");
				}
			}
		}

		public void Do_AddIconColumn(int taskId, string iconSourceProperty, string iconUIProperty)
		{
			CheckActive();

			lock (_server.ShellTaskList)
			{
				CShellFolderTask task = FindTaskById(taskId);
				if (task is CShellListShellItemsTask)
				{
					try
					{
						ShellItem cFolder = ((CShellListShellItemsTask)task).CurrentItem;
						if (cFolder == null)
						{
							throw new CoreException(87, "Invalid task Id");
						}
						if (!(cFolder is CShellSimpleFolder))
						{
							FireError(614, "ListColumn called not for a folder");
							throw new CoreException("ListColumn called not for a folder");
						}

						CShellSimpleFolder f = (CShellSimpleFolder)cFolder;
						CShellIconColumn col = new CShellIconColumn();
						// Both names are resolved through the property system. An unresolved name
						// yields null, which the checks below report by firing Error 87 and
						// throwing.
						col.IconSourceProperty = PropertySystem.GetPropertyDescription(iconSourceProperty, false);
						col.IconUIProperty = PropertySystem.GetPropertyDescription(iconUIProperty, false);

						if (col.IconSourceProperty == null)
						{
							var emsg = string.Format("Property named '{0}' specified as IconSourceProperty was not found", iconSourceProperty);
							FireError(87, emsg);
							throw new CoreException(emsg);
						}
						if (col.IconUIProperty == null)
						{
							var emsg = string.Format("Property named '{0}' specified as IconUIProperty was not found", iconUIProperty);
							FireError(87, emsg);
							throw new CoreException(emsg);
						}

						f.AddIconColumn(col);
					}
					catch (ZenteVanCoreException e)
					{
						throw new CoreException(e.Code, e.Message);
					}
					catch (Exception e)
					{
						throw new CoreException(e);
					}
				}
				else
				{
					throw new CoreException(87, "Invalid task Id");
				}
			}
		}

		public void Do_AddProperty(int taskId, string propFormatGUID, int propId, int propType, long propNumValue, DateTime propDateValue, string propStringValue)
		{
			CheckActive();

			lock (_server.ShellTaskList)
			{
				CShellFolderTask task = FindTaskById(taskId);
				if (task is CShellListShellItemsTask)
				{
					// The listing task must currently point at an item, or the property has
					// nowhere to go.
					if (((CShellListShellItemsTask)task).CurrentItem == null)
					{
						throw new CoreException(87, "Invalid task Id");
					}
					try
					{
						object value = null;
						// The raw inputs become a typed value by propType. For example,
						// PROP_TYPE_BOOL with propNumValue 5 gives true, and PROP_TYPE_INT gives
						// the long itself. PROP_TYPE_ICON and unknown types reach default and get
						// a placeholder string. The icon case is then handled separately below.
						switch (propType)
						{
							case PROP_TYPE_BOOL:
								{
									value = propNumValue != 0;
									break;
								}
							case PROP_TYPE_INT:
								{
									value = propNumValue;
									break;
								}
							case PROP_TYPE_DATE:
								{
									value = propDateValue;
									break;
								}
							case PROP_TYPE_STRING:
								{
									value = propStringValue;
									break;
								}
							default:
								{
									value = "<invalid property type>";
									break;
								}
						}
						// Icon values take the number directly and are applied only to
						// CShellSimpleItem or CShellSimpleFolder; other item kinds ignore them.
						// Every other type stores the switch result under the parsed property key.
						if (propType == PROP_TYPE_ICON)
						{
							if (((CShellListShellItemsTask)task).CurrentItem is CShellSimpleItem)
							{
								((CShellSimpleItem)((CShellListShellItemsTask)task).CurrentItem).SetIconPropertyValue(propFormatGUID, propId, propNumValue);
							}
							else if (((CShellListShellItemsTask)task).CurrentItem is CShellSimpleFolder)
							{
								((CShellSimpleFolder)((CShellListShellItemsTask)task).CurrentItem).SetIconPropertyValue(propFormatGUID, propId, propNumValue);
							}
						}
						else
						{
							((CShellListShellItemsTask)task).CurrentItem.SetPropertyValue(new PropertyKey(new Guid(propFormatGUID),propId), value);
						}
					}
					catch (ZenteVanCoreException e)
					{
						throw new CoreException(e.Code, e.Message);
					}
					catch (Exception e)
					{
						throw new CoreException(e);
					}
				}
				else
				{
					throw new CoreException(87, "Invalid task Id");
				}
			}
		}

		public bool Do_RefreshItem(string itemId, int action, string newId, int refreshView)
		{
			ShellItem item = null;
			try
			{
				// Any failure of the cache lookup is treated as not found.
				item = _server.LookupItemInCache(itemId);
			}
			catch { item = null; }

			if (item == null)
			{
				throw new CoreException(87, "Invalid ItemId");
			}
			if (item.IsFolder)
			{
				throw new CoreException(87, "ItemId denotes a folder");
			}
			// New items are reported on their parent folder, so CREATE is rejected here.
			if (action == CHANGE_TYPE_CREATE)
			{
				throw new CoreException(87, "To report a new item, call RefreshFolder and pass the Id of the parent folder to that method.");
			}
			return IntRefreshItem(item, itemId, action, newId, refreshView);
		}

		public bool Do_RefreshFolder(string itemId, int action, string newId, int refreshView)
		{
			ShellItem item = null;
			try
			{
				item = _server.LookupItemInCache(itemId);
			}
			catch { item = null; }

			if (item == null)
			{
				throw new CoreException(87, "Invalid ItemId");
			}
			if (!item.IsFolder)
			{
				throw new CoreException(87, "ItemId denotes a non-folder item");
			}
			return IntRefreshItem(item, itemId, action, newId, refreshView);
		}

		/// <summary>
		/// Returns true once a notification has been sent. It returns false when nothing was done:
		/// for example, a CREATE whose new id the folder cannot resolve, an item without an id
		/// list, or flags that yield no event and no rename.
		/// </summary>
		public bool IntRefreshItem(ShellItem item, string itemId, int action, string newId, int refreshView)
		{
			try
			{
				// CREATE is recognised only when passed alone. Any other value is handled as a set
				// of bit flags below, and there a CREATE bit has no effect.
				if (action == CHANGE_TYPE_CREATE)
				{
					if (item is CShellSimpleFolder)
					{
						// The new child is looked up by its user-provided id wrapped as a string
						// key. Once found, both id maps are updated under _mapsLock so later id
						// and PIDL lookups resolve it. Then MKDIR or CREATE is broadcast for its
						// id list.
						var newItem = ((item as CShellSimpleFolder).GetItem(new StringKeyShellItemId(newId)));
						if (newItem != null)
						{
							lock (_server._mapsLock)
							{
								_server._mapIdToPIDL[newId] = newItem.IdList;
								_server._mapPIDLToId[newItem.IdList] = newId;
							}
							ShellUtilities.ChangeNotify(newItem.IsFolder ? SHCNE.SHCNE_MKDIR : SHCNE.SHCNE_CREATE, SHCNF.SHCNF_IDLIST, newItem.IdList);
							IntRefreshView(item, refreshView);
							return true;
						}
					}
					else
					{
						throw new CoreException(87, "ItemId denotes a non-folder item");
					}
				}
				else
				{
					uint evt = 0;
					bool isFolder = item is ShellFolder;
					if (item != null && item.IdList != null)
					{
						ShellItem cachedItem = null;
						if (((action & CHANGE_TYPE_UPDATE) != 0) || ((action & CHANGE_TYPE_ATTR) != 0))
						{
							// For UPDATE or ATTR, a different object cached under the same id list
							// is replaced by this item before the item is re-queried.
							cachedItem = _server.LookupItemInCache(item.IdList);
							if ((cachedItem != null) && (cachedItem != item))
							{
								_server.ReplaceCachedItem(cachedItem, item);
							}
						}
						if ((action & CHANGE_TYPE_UPDATE) != 0)
						{
							// evt collects shell change events as bits. If GetItemInfo reports the
							// item gone, DELETE is added. For example, action 2 on a vanished item
							// produces UPDATEITEM plus DELETE.
							evt |= isFolder ? (uint)SHCNE.SHCNE_UPDATEDIR : (uint)SHCNE.SHCNE_UPDATEITEM;
							if (!IntUpdateItemWithGetItemInfo(item))
							{
								action |= CHANGE_TYPE_DELETE;
							}
						}
						if ((action & CHANGE_TYPE_ATTR) != 0)
						{
							evt |= (uint)SHCNE.SHCNE_ATTRIBUTES;
							if (!IntUpdateItemWithGetItemInfo(item))
							{
								action |= CHANGE_TYPE_DELETE;
							}
						}
						if ((action & CHANGE_TYPE_DELETE) != 0)
						{
							evt |= isFolder ? (uint)SHCNE.SHCNE_RMDIR : (uint)SHCNE.SHCNE_DELETE;
						}
						if (evt != 0)
						{
							// For a root folder whose event set includes UPDATEDIR,
							// RefreshRootFolder is used instead of ChangeNotify. Any other event
							// bits set alongside it are then not sent.
							if ((item is CShellSimpleFolder) && (item as CShellSimpleFolder).IsRoot && (evt & (uint)SHCNE.SHCNE_UPDATEDIR) != 0)
							{
								// Refresh the Explorer windows that show the root folder directly.
								RefreshRootFolder(item.FullParsingName);
							}
							else
							{
								ShellUtilities.ChangeNotify((SHCNE)evt, SHCNF.SHCNF_IDLIST, item.IdList);
							}
							// After the notification, a deleted item is removed from its parent's
							// children while the parent folder is locked.
							if ((action & CHANGE_TYPE_DELETE) != 0)
							{
								CShellSimpleFolder folder = item.Parent as CShellSimpleFolder;
								if (folder != null)
								{
									lock (folder)
									{
										folder.DropChildItem(item, itemId);
									}
								}
							}
							IntRefreshView(item, refreshView);
							return true;
						}
						else if ((action & CHANGE_TYPE_RENAME) != 0)
						{
							// Rename items
							ShellItemIdList newIdList;
							// Rename is considered only when no other event bit was set. A new,
							// different id gives a new id list under the same parent and is stored
							// on the item, and both map entries are swapped under _mapsLock.
							// Otherwise the old id list is reused, so the old and new lists in the
							// notice are equal.
							if (!string.IsNullOrEmpty(newId) && !newId.Equals(itemId))
							{
								newIdList = new ShellItemIdList(item.IdList.Parent, new StringKeyShellItemId(newId));
								if (item is CShellSimpleFolder)
								{
									((CShellSimpleFolder)item).UserProvidedId = newId;
								}
								else if (item is CShellSimpleItem)
								{
									((CShellSimpleItem)item).UserProvidedId = newId;
								}
								lock (_server._mapsLock)
								{
									_server._mapIdToPIDL.Remove(itemId);
									_server._mapPIDLToId.Remove(item.IdList);
									// Add throws when newId or the new id list is already mapped,
									// and the catch below surfaces that as CoreException.
									_server._mapIdToPIDL.Add(newId, newIdList);
									_server._mapPIDLToId.Add(newIdList, newId);
								}
							}
							else
							{
								newIdList = item.IdList;
							}
							// The old id list goes first and a clone of the new one second.
							ShellUtilities.ChangeNotify((SHCNE)(item.IsFolder ? SHCNE.SHCNE_RENAMEFOLDER : SHCNE.SHCNE_RENAMEITEM), SHCNF.SHCNF_IDLIST, item.IdList, newIdList.Clone());
							IntRefreshView(item, refreshView);
							return true;
						}
					}
				}
			}
			catch (ZenteVanCoreException e)
			{
				throw new CoreException(e.Code, e.Message);
			}
			catch (Exception e)
			{
				throw new CoreException(e);
			}
			return false;
		}

		private void RefreshRootFolder(string rootPath)
		{
			// Shell.Application is driven from a new single-threaded apartment thread. The caller
			// does not wait for it, and every failure on that thread is swallowed.
			var watchdog = new Thread(() =>
			{
				try
				{
					Type shellType;
					dynamic shell;
					shellType = Type.GetTypeFromProgID("Shell.Application");
					if (shellType == null)
					{
						return;
					}
					shell = Activator.CreateInstance(shellType);
					if (shell == null)
					{
						return;
					}
					foreach (var window in shell.Windows())
					{
						// Null-conditional access makes windows without a folder document yield
						// null, and null never matches the root path.
						String startupPath = window?.Document?.Folder?.Self?.Path;
						if (String.Equals(startupPath, rootPath, StringComparison.OrdinalIgnoreCase))
						{
							window.Refresh();
						}
					}
				}
				catch (Exception)
				{
					return;
				}
			});
			watchdog.SetApartmentState(ApartmentState.STA);
			watchdog.Start();
		}

		/// <summary>
		/// Re-queries the item through the GetItemInfo event and applies the answer to the item. It
		/// returns false only when the handler's result code is 2, which the caller turns into a
		/// delete. Other codes are checked by ValidateResultCode, which may throw.
		/// </summary>
		private bool IntUpdateItemWithGetItemInfo(ShellItem item)
		{
			// Update item information using GetItemInfo request.
			long[] attributes = new long[] { (int)item.Attributes };
			// One-element arrays act as out parameters for the handler. They are prefilled with
			// the item's current attributes and size, and the size is -1 when it cannot be read.
			long[] size = new long[] { -1 };
			try
			{
				size[0] = item.GetPropertyValue<int>(WindowsPropertySystem.System.Size, -1);
			}
			catch { }
			int[] iconIndex = new int[1];
			string[] displayName = new string[1];
			string[] fileSystemPath = new string[1];
			string[] iconPath = new string[1];
			// The handler identifies the item by its user-provided id. Item kinds without one are
			// queried with an empty id.
			string id;
			if (item is CShellSimpleFolder)
			{
				id = ((CShellSimpleFolder)item).UserProvidedId;
			}
			else if (item is CShellSimpleItem)
			{
				id = ((CShellSimpleItem)item).UserProvidedId;
			}
			else
			{
				id = string.Empty;
			}
			int[] resultCode = new int[1];
			FireGetItemInfo(id, attributes, size, displayName, fileSystemPath, iconPath, iconIndex, resultCode);
			if (resultCode[0] == 2)
			{
				return false;
			}
			CShellFolderServer.ValidateResultCode(resultCode[0]);
			// The folder bit is forced on for folders and cleared for plain items, whatever the
			// handler returned. For example, attributes 0 returned for a folder still yield
			// SFGAO_FOLDER.
			if (item.IsFolder)
			{
				(item as CShellSimpleFolder).SetAttributes((SFGAO)(attributes[0] | (long)SFGAO.SFGAO_FOLDER));
			}
			else if (item is CShellSimpleItem)
			{
				((CShellSimpleItem)item).SetAttributes((SFGAO)(attributes[0] & ~(long)SFGAO.SFGAO_FOLDER));
				// The size property is set only for items without a file system path and with a
				// non-negative size.
				if (string.IsNullOrEmpty(fileSystemPath[0]) && (size[0] >= 0))
				{
					((CShellSimpleItem)item).SetPropertyValue(WindowsPropertySystem.System.Size, size[0]);
				}
			}
			// Display name and file system path are always overwritten with the handler's values,
			// even when they are null.
			item.DisplayName = displayName[0];
			if (item is CShellSimpleFolder)
			{
				((CShellSimpleFolder)item).SetFileSystemPath(fileSystemPath[0]);
			}
			else if (item is CShellSimpleItem)
			{
				((CShellSimpleItem)item).SetFileSystemPath(fileSystemPath[0]);
			}
			// An empty icon path leaves the current thumbnail as it is. Index 0 with a .jpg, .png
			// or .bmp extension loads the file as an image. Anything else is treated as an icon
			// resource at the given index.
			if (!string.IsNullOrEmpty(iconPath[0]))
			{
				ShellThumbnail thumbnail = null;
				string ext = Path.GetExtension(iconPath[0]).ToLowerInvariant();
				if ((iconIndex[0] == 0) && (ext.Equals(".jpg") || ext.Equals(".png") || ext.Equals(".bmp")))
				{
					thumbnail = new ShellThumbnail(iconPath[0]);
				}
				else
				{
					thumbnail = new ShellThumbnail(iconPath[0], iconIndex[0]);
				}
				if (item is CShellSimpleFolder)
				{
					((CShellSimpleFolder)item).SetThumbnail(thumbnail);
				}
				else if (item is CShellSimpleItem)
				{
					((CShellSimpleItem)item).SetThumbnail(thumbnail);
				}
			}
			return true;
		}

		internal string IntPIDLToId(ShellItemIdList pidl)
		{
			// Returns null when nothing is found or any exception occurs, and an empty string for
			// item kinds that carry no user-provided id.
			string id;
			// First, try to find a mapping within our lookup tables.
			lock (_server._mapsLock)
			{
				if (_server._mapPIDLToId.TryGetValue(pidl, out id))
				{
					return id;
				}
			}
			
			// If there is no mapping, then look up the item (this adds the item 
			// into cache, too), and return its user-provided id.
			try
			{
				ShellItem item = _server.FindItemByPIDL(pidl);
				if (item == null)
				{
					return null;
				}
				if (item is CShellSimpleFolder)
				{
					id = ((CShellSimpleFolder)item).UserProvidedId;
				}
				else if (item is CShellSimpleItem)
				{
					id = ((CShellSimpleItem)item).UserProvidedId;
				}
				else
				{
					id = string.Empty;
				}
				return id;
			}
			catch (Exception)
			{
				// Ignore all exceptions.
				return null;
			}
		}

		public string Do_PIDLToId(string encodedPIDL)
		{
			// The PIDL arrives hex-encoded. A string HexToBinary cannot decode gives null, and an
			// empty decoded buffer returns an empty string without a lookup.
			byte[] pidlBytes = HexToBinary(encodedPIDL);
			if (pidlBytes == null)
			{
				return null;
			}
			if (pidlBytes.Length == 0)
			{
				return string.Empty;
			}
			ShellItemIdList pidl = new ShellItemIdList(pidlBytes);
			if (pidl == null)
			{
				return null;
			}
			return IntPIDLToId(pidl);
		}

		private void IntRefreshView(ShellItem item, int refreshView)
		{
			// Zero and values above 3 do nothing. The public REF_VIEW values are shifted down by
			// one to a RefreshViewsOptions value: REF_VIEW_ITEM (1) becomes option 0 and
			// REF_VIEW_GRANDCHILDREN (3) becomes 2.
			if (refreshView == REF_VIEW_NONE)
			{
				return;
			}
			if (refreshView > REF_VIEW_GRANDCHILDREN)
			{
				return;
			}
			if (item != null)
			{
				item.RefreshShellViews((RefreshViewsOptions)refreshView - 1);
			}
		}

		public void Do_RefreshView(string itemId, int refreshView)
		{
			ShellItem item = null;
			try
			{
				// Here the item is found by user id, and an unknown id is ignored silently instead
				// of throwing.
				item = _server.FindItemByUserID(itemId);
			}
			catch { item = null; }
			if (item == null)
			{
				return;
			}
			try
			{
				IntRefreshView(item, refreshView);
			}
			catch (ZenteVanCoreException e)
			{
				throw new CoreException(e.Code, e.Message);
			}
			catch (Exception e)
			{
				throw new CoreException(e);
			}
		}

		public void Do_RegisterSchema(string fileName)
		{
			try
			{
				PropertySystem.RegisterPropertySchema(fileName);
			}
			catch (ZenteVanCoreException e)
			{
				throw new CoreException(e.Code, e.Message);
			}
			catch (Win32Exception e)
			{
				// Win32 errors keep their native error code.
				throw new CoreException(e.NativeErrorCode, e.Message);
			}
			catch (Exception e)
			{
				throw new CoreException(e);
			}
		}

		public void Do_RemoveMenuItem(int taskId, string verb)
		{
			CheckActive();

			lock (_server.ShellTaskList)
			{
				CShellFolderTask task = FindTaskById(taskId);
				if (task is CShellListMenuItemsTask)
				{
					try
					{
						((CShellListMenuItemsTask)task).Folder.RemoveMenuItem((CShellListMenuItemsTask)task, verb);
					}
					catch (ZenteVanCoreException e)
					{
						throw new CoreException(e.Code, e.Message);
					}
					catch (Exception e)
					{
						throw new CoreException(e);
					}
				}
				else
				{
					throw new CoreException(87, "Invalid task Id");
				}
			}
		}

		public void Do_ShowInfoBar(string folderId, string GUID, string text)
		{
			// Showing requires text, because IntShowHideInfoBar treats empty text as a request to
			// hide.
			if (string.IsNullOrEmpty(text))
			{
				throw new CoreException(87, "Empty text parameter");
			}
			try
			{
				IntShowHideInfoBar(folderId, GUID, text);
			}
			catch (ZenteVanCoreException e)
			{
				throw new CoreException(e.Code, e.Message);
			}
			catch (Exception e)
			{
				throw new CoreException(e);
			}
		}

		public void Do_HideInfoBar(string folderId, string GUID)
		{
			try
			{
				IntShowHideInfoBar(folderId, GUID, null);
			}
			catch (ZenteVanCoreException e)
			{
				throw new CoreException(e.Code, e.Message);
			}
			catch (Exception e)
			{
				throw new CoreException(e);
			}
		}

		internal void IntShowHideInfoBar(string folderId, string GUID, string text)
		{
			// A null folder id is treated as empty. The GUID must be present and parse, or code 87
			// is thrown.
			if (folderId == null)
			{
				folderId = string.Empty;
			}
			if (string.IsNullOrEmpty(GUID))
			{
				throw new CoreException(87, "Empty GUID parameter");
			}
			Guid infoBarGuid;
			if (!Guid.TryParse(GUID, out infoBarGuid))
			{
				throw new CoreException(87, "Wrong GUID value");
			}
			if (!string.IsNullOrEmpty(text))
			{
				_server.ShowInformationBar(folderId, infoBarGuid, text);
			}
			else
			{
				_server.HideInformationBar(folderId, infoBarGuid);
			}
			// After showing or hiding the bar, the folder's own view is refreshed with
			// REF_VIEW_ITEM so the change appears.
			Do_RefreshView(folderId, REF_VIEW_ITEM);
		}

		public void Do_UnregisterSchema(string fileName)
		{
			try
			{
				PropertySystem.UnregisterPropertySchema(fileName);
			}
			catch (ZenteVanCoreException e)
			{
				throw new CoreException(e.Code, e.Message);
			}
			catch (Win32Exception e)
			{
				throw new CoreException(e.NativeErrorCode, e.Message);
			}
			catch (Exception e)
			{
				throw new CoreException(e);
			}
		}

		protected override string GetLicenseId()
		{
			// The licensed id is read from the sink cast to the public ShellFolder type. An empty
			// id falls back to TRIAL.
			string lid = ((callback.ZenteVan.ShellFolder)sink).licensedId;
			if (string.IsNullOrEmpty(lid))
			{
				lid = "TRIAL";
			}
			return lid;
		}

		public bool GetActive()
		{
			return _active;
		}

		public long GetAttributes()
		{
			return (long)_attributes;
		}

		public void SetAttributes(long value)
		{
			// The unchecked cast keeps the bit pattern, so a negative long round-trips unchanged
			// through GetAttributes.
			_attributes = (ulong)value;
		}

		public string GetDisplayName()
		{
			return _displayName;
		}

		public void SetDisplayName(string val)
		{
			_displayName = val;
		}

		public string GetIconLocation()
		{
			return _iconLocation;
		}

		public void SetIconLocation(string val)
		{
			_iconLocation = val;
		}

		private string GetExcludeClipboardFormats()
		{
			return IntGetClipboardFormats(false);
		}

		private void SetExcludeClipboardFormats(string value)
		{
			IntSetClipboardFormats(value, false);
		}

		private string GetIncludeClipboardFormats()
		{
			return IntGetClipboardFormats(true);
		}

		private void SetIncludeClipboardFormats(string value)
		{
			IntSetClipboardFormats(value, true);
		}

		public string GetLocation()
		{
			return _namespaceLocation;
		}

		public void SetLocation(string val)
		{
			_namespaceLocation = val;
		}

		public override string GetProxyID()
		{
			string lid = string.Empty;
			if (sink != null)
			{
				lid = ((callback.ZenteVan.ShellFolder)sink).licensedId;
			}
			return lid;

		}

		public override string GetProductGUID()
		{
			// Without a sink, the product GUID is derived from an empty licensed id.
			string lid = string.Empty;
			if (sink != null)
			{
				lid = GetLicenseId();
			}
			return GetProductGUID(lid);
		}

		public string GetFolderGUID()
		{
			string lid = string.Empty;
			if (sink != null)
			{
				lid = ((callback.ZenteVan.ShellFolder)sink).licensedId;
			}
			// The folder GUID comes from the native proxy registered for the licensed id,
			// formatted with braces in upper case. It is null when no proxy matches.
			NativeProxy proxy = NativeProxy.GetByLID(lid);
			if (proxy != null)
			{
				return proxy.FolderId.ToString("B").ToUpperInvariant();
			}
			return null;
		}

		internal IList GetSelectedItems()
		{
			// The list is created once, under its lock, on first request. Later callers get the
			// same shared instance.
			lock (_selectedItemsLock)
			{
				if (_selectedItems == null)
				{
					_selectedItems = new CShellFolderSelectedItemList(this, 0);
				}
			}
			return _selectedItems;
		}

		internal IList GetDragData()
		{
			// Created lazily under its own lock, like the selected-items list, and shared after
			// that.
			lock (_dragDataItemsLock)
			{
				if (_dragDataItems == null)
				{
					_dragDataItems = new CDragItemList(this, null);
				}
			}
			return _dragDataItems;
		}

		// ***** FIRE EVENT METHODS *****

		public void FireDeleteItem(string itemId, bool toRecycleBin, int[] resultCode)
		{
			// Every Fire method forwards to the sink and does nothing without one. Array out
			// parameters such as resultCode then keep whatever values the caller prefilled.
			if (sink != null)
			{
				sink.FireDeleteItem(itemId, toRecycleBin, resultCode);
			}
		}

		public void FireDrag(int taskId, string targetId, int dragType, int keyState, int[] AllowedEffects, string[] formats, int[] resultCode)
		{
			if (sink != null)
			{
				sink.FireDrag(taskId, targetId, dragType, keyState, AllowedEffects, formats, resultCode);
			}
		}

		public void FireDrop(int taskId, string targetId, int keyState, int[] AllowedEffects, string formats, int[] resultCode)
		{
			if (sink != null)
			{
				sink.FireDrop(taskId, targetId, keyState, AllowedEffects, formats, resultCode);
			}
		}
	
		public override void FireError(int errorCode, string description)
		{
			// The override also routes errors raised by base-class code to the sink.
			if (sink != null)
			{
				sink.FireError(errorCode, description);
			}
		}

		public void FireCompareItems(string item1Id, string item2Id, string formatId, int propertyId, int options, bool[] handled, int[] result)
		{
			if (sink != null)
			{
				sink.FireCompareItems(item1Id, item2Id, formatId, propertyId, options, handled, result);
			}
		}

		public void FireInvokeMenu(string verb, string folderId)
		{
			if (sink != null)
			{
				sink.FireInvokeMenu(verb, folderId);
			}
		}

		public void FireGetDragData(int taskId, int formatId, byte[] buffer, int[] bytesToRead, int[] resultCode)
		{
			if (sink != null)
			{
				sink.FireGetDragData(taskId, formatId, buffer, bytesToRead, resultCode);
			}
		}

		public void FireGetNameLimits(string folderId, int[] maxLength, string[] allowedCharacters, string[] disallowedCharacters)
		{
			if (sink != null)
			{
				sink.FireGetNameLimits(folderId, maxLength, allowedCharacters, disallowedCharacters);
			}
		}

		public void FireGetInfoBar(string itemId, string[] guid, string[] text)
		{
			if (sink != null)
			{
				sink.FireGetInfoBar(itemId, guid, text);
			}
		}

		public void FireGetInfoTip(string itemId, string[] infoTip)
		{
			if (sink != null)
			{
				sink.FireGetInfoTip(itemId, infoTip);
			}
		}

		public void FireGetItemData(string itemId, long start, int[] length, byte[] buffer, int[] resultCode)
		{
			if (sink != null)
			{
				sink.FireGetItemData(itemId, start, length, buffer, resultCode);
			}
		}

		public void FireGetItemId(string parentId, string displayName, string[] itemId, int[] resultCode)
		{
			if (sink != null)
			{
				sink.FireGetItemId(parentId, displayName, itemId, resultCode);
			}
		}

		public void FireGetItemInfo(string itemId, long[] attributes, long[] size, string[] displayName, string[] fileSystemPath, string[] iconPath, int[] iconIndex, int[] resultCode)
		{
			if (sink != null)
			{
				sink.FireGetItemInfo(itemId, attributes, size, displayName, fileSystemPath, iconPath, iconIndex, resultCode);
			}
		}

		public void FireListItems(int taskId, string parentId, int flags, int[] resultCode)
		{
			if (sink != null)
			{
				sink.FireListItems(taskId, parentId, flags, resultCode);
			}
		}

		public void FireGetProperties(int taskId, string itemId, int[] resultCode)
		{
			if (sink != null)
			{
				sink.FireGetProperties(taskId, itemId, resultCode);
			}
		}

		public void FireGetColumns(int taskId, string folderId, int[] resultCode)
		{
			if (sink != null)
			{
				sink.FireGetColumns(taskId, folderId, resultCode);
			}
		}

		public void FireMergeMenu(int taskId, string folderId, string existingVerbs, int flags, int[] resultCode)
		{
			if (sink != null)
			{
				sink.FireMergeMenu(taskId, folderId, existingVerbs, flags, resultCode);
			}
		}

		public void FireMergeMenuBottom(int taskId, string folderId, string existingVerbs, int flags, int[] resultCode)
		{
			if (sink != null)
			{
				sink.FireMergeMenuBottom(taskId, folderId, existingVerbs, flags, resultCode);
			}
		}

		public void FireMergeMenuTop(int taskId, string folderId, string existingVerbs, int flags, bool[] showNewMenu, int[] resultCode)
		{
			if (sink != null)
			{
				sink.FireMergeMenuTop(taskId, folderId, existingVerbs, flags, showNewMenu, resultCode);
			}
		}

		public void FireMoveItem(string itemId, string destId, string destPath, byte[] destPIDL, int[] resultCode)
		{
			if (sink != null)
			{
				sink.FireMoveItem(itemId, destId, destPath, destPIDL, resultCode);
			}
		}

		public void FireRenameItem(string itemId, string newName, int[] resultCode)
		{
			if (sink != null)
			{
				sink.FireRenameItem(itemId, newName, resultCode);
			}
		}

		// ***** PRIVATE METHODS *****

		private void CheckActive()
		{
			if (!_active)
			{
				// Guards the task and menu methods, which need a running server and its task list.
				throw new CoreException(1062, "ShellFolder has not been activated");
			}
		}

		private void CheckInactive()
		{
			if (_active)
			{
				throw new CoreException(1230, "ShellFolder is currently active");
			}
		}

		private CShellFolderTask FindTaskById(int taskId)
		{
			CShellFolderTask task = null;
			// A missing server or task list counts as an invalid id. An indexer exception for an
			// unknown id is swallowed and treated like a null result.
			if ((_server != null) && (_server.ShellTaskList != null))
			{
				try
				{
					task = _server.ShellTaskList[taskId];
				}
				catch { }
			}
			if (task == null)
			{
				// Unlike the wrong-kind checks in the callers, an unknown id fires the Error event
				// before throwing.
				FireError(87, "Invalid task Id");
				throw new CoreException("Invalid task Id");
			}
			return task;
		}

		// Obtains the list of clipboard formats that are either not exported to the clipboard,
		// or the only ones that are exported (if 'included' parameter is true).
		private string IntGetClipboardFormats(bool included)
		{
			// A string value in the project key takes priority. If the key or value is missing, or
			// the value is not a string, the in-memory field is returned. IOException is ignored,
			// and any other exception becomes code 60.
			RegistryKey baseKey = _perUserInstallation ? Registry.CurrentUser : Registry.LocalMachine;
			string valueName = included ? "IncludedClipboardFormats" : "ExcludedClipboardFormats";
			string projKeyName = ProjectsRegKeyName + GetProductGUID();
			try
			{
				try
				{
					RegistryKey key = baseKey.OpenSubKey(projKeyName, false);
					if (key != null)
					{
						try
						{
							object value = key.GetValue(valueName, null);
							if (value is string)
							{
								return (string)value;
							}
						}
						finally
						{
							key.Close();
						}
					}
				}
				catch (IOException) { } // The registry value does not exist.
				return included ? _includedClipFormats : _excludedClipFormats;
			}
			catch (Exception)
			{
				throw new CoreException(60, "SHB0060: Writing to the Windows registry failed.");
			}
		}

		// Changes the list of clipboard formats that are either not exported to the clipboard,
		// or the only ones that are exported (if 'included' parameter is true).
		private void IntSetClipboardFormats(string value, bool included)
		{
			RegistryKey baseKey = _perUserInstallation ? Registry.CurrentUser : Registry.LocalMachine;
			string valueName = included ? "IncludedClipboardFormats" : "ExcludedClipboardFormats";
			string projKeyName = ProjectsRegKeyName + GetProductGUID();
			// The field is updated first, so the new value is kept in memory even when the project
			// key is absent.
			if (included)
			{
				_includedClipFormats = value;
			}
			else
			{
				_excludedClipFormats = value;
			}
			try
			{
				try
				{
					// The key is opened writable but never created, so without an existing project
					// key the value lives only in the field.
					RegistryKey key = baseKey.OpenSubKey(projKeyName, true);
					if (key != null)
					{
						try
						{
							key.SetValue(valueName, value, RegistryValueKind.String);
						}
						finally
						{
							key.Close();
						}
					}
				}
				catch (IOException) { } // The registry key does not exist.
			}
			catch (Exception)
			{
				throw new CoreException(60, "SHB0060: Writing to the Windows registry failed.");
			}
		}

		// ***** MEMBER VARIABLES *****

		private bool _active;
		/// <summary>
		/// Replaced on each activation. Its ShellTaskList is the lock object for every task
		/// callback.
		/// </summary>
		internal CShellFolderServer _server;
		private IShellfolderEvents sink;
		internal object _dragDataItemsLock = new object();
		internal CDragItemList _dragDataItems;
		internal object _selectedItemsLock = new object();
		internal CShellFolderSelectedItemList _selectedItems;
		private string _includedClipFormats = string.Empty;
		/// <summary>
		/// Default excluded clipboard formats, returned when the registry holds no value.
		/// </summary>
		private string _excludedClipFormats = "Embed Source";
		private string _refreshButtonText = "Refresh view";
		private string _ipcErrorText = "Virtual shell folder cannot communicate with its server.";
		/// <summary>
		/// Sent as the enumeration batch size on install; negative values are sent as 0.
		/// </summary>
		private int _enumerationBatchSize = 100;
		/// <summary>
		/// Default folder attributes passed to install. SetAttributes replaces the whole set.
		/// </summary>
		private ulong _attributes = (ulong)(SFGAO.SFGAO_FOLDER | SFGAO.SFGAO_HASSUBFOLDER | SFGAO.SFGAO_STORAGEANCESTOR | SFGAO.SFGAO_STREAM | SFGAO.SFGAO_DROPTARGET | SFGAO.SFGAO_STORAGE);
		private string _displayName = string.Empty;
		private string _iconLocation = string.Empty;
		private string _namespaceLocation = "MyComputer";
		private string _guidForUninstall = string.Empty;
		/// <summary>
		/// Changed through the FireCompareItems config setting, and only while inactive.
		/// </summary>
		internal bool _fireCompareItemsEvent = false;
		private bool _showRoot = true;

		// Supported value types for the Do_AddProperty method.
		private const int PROP_TYPE_BOOL = 1;
		/// <summary>
		/// Do_AddProperty maps 1 to 4 to bool, long, DateTime and string, while 5 sets an icon
		/// value on the current item.
		/// </summary>
		private const int PROP_TYPE_INT = 2;
		private const int PROP_TYPE_DATE = 3;
		private const int PROP_TYPE_STRING = 4;
		private const int PROP_TYPE_ICON = 5;

		// Flags for RefreshItem method.
		internal const int CHANGE_TYPE_CREATE = 1;
		/// <summary>
		/// CHANGE_TYPE values are bit flags. For example, 2 | 8 = 10 asks for update and attribute
		/// refresh together.
		/// </summary>
		internal const int CHANGE_TYPE_UPDATE = 2;
		internal const int CHANGE_TYPE_DELETE = 4;
		internal const int CHANGE_TYPE_ATTR	  = 8;
		internal const int CHANGE_TYPE_RENAME = 16;

		// Flags for RefreshView method.
		internal const int REF_VIEW_NONE = 0;
		/// <summary>
		/// IntRefreshView shifts these down by one to RefreshViewsOptions, and NONE skips the
		/// refresh.
		/// </summary>
		internal const int REF_VIEW_ITEM = 1;
		internal const int REF_VIEW_CHILDREN = 2;
		internal const int REF_VIEW_GRANDCHILDREN = 3;

	} // CShellFolder class

} // nsoftware.core namespace
