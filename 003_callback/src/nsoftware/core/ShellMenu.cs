/*
 * Keeps a list of context-menu verbs, each either top level or one level under a parent verb, and
 * stores it in the registry under the project key's MenuItems subkey, where each value name is a
 * verb and its data is the parent verb. Top-level verbs are also tied to the command handler GUID
 * under the shell keys for all files, directories and drives, while subitems are not. Do_Activate
 * starts an explorer command server, attaches three handlers and then reloads the stored items.
 * When the shell initializes, prepares or invokes a command, the handlers map its verb and
 * subcommand index to an item. Under _selectedItemsLock they refresh the shared selected-item list
 * for the shell's cookie and raise update or invoke events on the sink. The selected-item classes
 * resolve each entry's PIDL and file path only when first needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

using callback.ZenteVan.Core;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.Client;
using RegistryValueKind = Microsoft.Win32.RegistryValueKind;

namespace nsoftware.core {
	// ***** class CShellMenu: Extended context menu support
	internal class CShellMenu : CShellBase {
		/// <summary>
		/// CMenuItem objects in registration order; verbs are matched case-insensitively through
		/// FindMenuItem, and Do_RegisterMenuItem adds an item only after it has been written to the
		/// registry.
		/// </summary>
		private ArrayList _menuItems;
		/// <summary>
		/// Shared by the event handlers and GetSelectedItems; it is replaced whenever the shell's
		/// cookie or selection count changes.
		/// </summary>
		private CShellMenuSelectedItemList _selectedItems = null;

		/// <summary>
		/// Guards the creation and replacement of _selectedItems, and is held while the sink's
		/// update and invoke events run.
		/// </summary>
		internal object _selectedItemsLock = new object();

		/// <summary>
		/// Stays null when the constructor's object does not implement IShellmenuEvents; events are
		/// then not raised, and the license and runtime key lookups return empty strings.
		/// </summary>
		private readonly IShellmenuEvents sink;

		/// <summary>
		/// syncObj goes to the base class; the item list always starts empty and is filled by
		/// registration or by LoadItemsFromRegistry.
		/// </summary>
		internal CShellMenu(object sink, object syncObj) : base(syncObj) {
			IShellmenuEvents s = sink as IShellmenuEvents;
			if (s != null) {
				this.sink = s;
			}

			_menuItems = new ArrayList();
		}

		#region Implementation

		/// <summary>
		/// Used when SetCanonicalName receives a null or empty value.
		/// </summary>
		private const string DEF_CANONICAL_VALUE = "OBSARIO Shell context menu extension";

		// Core implementation
		callback.ZenteVan.Core.ExplorerCommandServer server = null;
		/// <summary>
		/// Written as the default value of each top-level verb's shell key and passed to
		/// InstallCommand.
		/// </summary>
		private string canonicalName = DEF_CANONICAL_VALUE;
		/// <summary>
		/// Set through Do_Config; Do_Install registers this package file, and Do_Uninstall removes
		/// the package named by sparsePackageName.
		/// </summary>
		private string sparsePackageFile = "";
		private string sparsePackageName = "";


		/// <summary>
		/// Builds the verb's key under the shell keys for all files (*), directories and drives;
		/// for verb "Zip" the first entry is SOFTWARE\Classes\*\shell\Zip.
		/// </summary>
		private string[] GetSubKeyNames(string verb) {
			return new string[] {
				@"SOFTWARE\Classes\*\shell\" + verb,
				@"SOFTWARE\Classes\Directory\shell\" + verb,
				@"SOFTWARE\Classes\Drive\shell\" + verb
			};
		}

		/// <summary>
		/// With an empty verb the paths end at the "shell" keys themselves, so the verb subtree can
		/// be deleted from under each of them.
		/// </summary>
		private string[] GetSubKeyNamesForDeletion() {
			return GetSubKeyNames(string.Empty);
		}

		/// <summary>
		/// Uses HKCU for per-user installs and HKLM otherwise. An ArgumentException while deleting
		/// one subtree is ignored so the loop goes on to the next key; any other exception returns
		/// false, possibly after some keys were already removed.
		/// </summary>
		private bool DeleteFileAssociation(string verb, string commandGUID) {
			callback.ZenteVan.Core.Utilities.RegistryKey reg = _perUserInstallation ?
					callback.ZenteVan.Core.Utilities.Registry.CurrentUser :
					callback.ZenteVan.Core.Utilities.Registry.LocalMachine;

			string[] subKeys = GetSubKeyNamesForDeletion();

			try {
				foreach (string subKeyName in subKeys) {
					callback.ZenteVan.Core.Utilities.RegistryKey key = reg.OpenSubKey(subKeyName, true);
					if (key != null) {
						try {
							key.DeleteSubKeyTree(verb, true);
						} catch (ArgumentException) {
						}
						finally {
							key.Close();
						}
					}
				}
				return true;
			} catch (Exception) {
				return false;
			}
		}

		/// <summary>
		/// Returns true only if all three shell keys exist and each has an ExplorerCommandHandler
		/// value exactly equal to commandGUID. A missing key, an empty or different value, or any
		/// exception gives false, which makes LoadItemsFromRegistry rewrite the association.
		/// </summary>
		private bool CheckFileAssociation(string verb, string commandGUID) {
			callback.ZenteVan.Core.Utilities.RegistryKey reg = _perUserInstallation ?
					callback.ZenteVan.Core.Utilities.Registry.CurrentUser :
					callback.ZenteVan.Core.Utilities.Registry.LocalMachine;

			string[] subKeys = GetSubKeyNames(verb);

			try {
				foreach (string subKeyName in subKeys) {
					callback.ZenteVan.Core.Utilities.RegistryKey key = reg.OpenSubKey(subKeyName, false);
					if (key != null) {
						try {
							string itemGUID = key.GetValue("ExplorerCommandHandler") as string;
							if (string.IsNullOrEmpty(itemGUID) || !itemGUID.Equals(commandGUID)) {
								return false;
							}
						}
						finally {
							key.Close();
						}

					} else {
						return false;
					}
				}
				return true;
			} catch (Exception) {
				return false;
			}
		}

		/// <summary>
		/// Creates or opens each of the three shell keys, setting the default value to
		/// canonicalName and ExplorerCommandHandler to commandGUID. Failures surface as
		/// CoreException 60, so on the paths shown it returns only true.
		/// </summary>
		private bool UpdateFileAssociation(string verb, string commandGUID) {
			callback.ZenteVan.Core.Utilities.RegistryKey reg = _perUserInstallation ?
					callback.ZenteVan.Core.Utilities.Registry.CurrentUser :
					callback.ZenteVan.Core.Utilities.Registry.LocalMachine;

			string[] subKeys = GetSubKeyNames(verb);

			try {
				foreach (string subKeyName in subKeys) {
					callback.ZenteVan.Core.Utilities.RegistryKey key = reg.CreateSubKey(subKeyName, true);
					try {
						key.SetValue("", canonicalName, RegistryValueKind.String);
						key.SetValue("ExplorerCommandHandler", commandGUID, RegistryValueKind.String);
					}
					finally {
						key.Close();
					}
				}
				return true;
			} catch (Exception) {
				throw new CoreException(60, "SHB0060: Writing to the Windows registry failed.");
			}
		}

		/// <summary>
		/// Returns false for an empty or unknown verb, or when the MenuItems key is missing. The
		/// stored parent verb is read before its value is deleted, and shell associations are
		/// removed only for top-level items. If the verb has no stored value, the result is true
		/// and nothing is deleted.
		/// </summary>
		private bool DeleteItemFromRegistry(string verb) {
			bool success = true;

			if (string.IsNullOrEmpty(verb)) {
				return false;
			}

			if (FindMenuItem(verb) == null) {
				return false;
			}

			string parentVerb = null;

			// Called before any registry work; it throws CoreException 20 when no native proxy is
			// found.
			string commandGUID = GetCommandGUID();

			callback.ZenteVan.Core.Utilities.RegistryKey reg = _perUserInstallation ?
					callback.ZenteVan.Core.Utilities.Registry.CurrentUser :
					callback.ZenteVan.Core.Utilities.Registry.LocalMachine;

			// The persisted item list read back by LoadItemsFromRegistry; it sits under the
			// product GUID, so it depends on the license ID.
			string keyPath = ProjectsRegKeyName + GetProductGUID() + @"\MenuItems";

			try {
				bool keyExists = false;
				callback.ZenteVan.Core.Utilities.RegistryKey key = reg.OpenSubKey(keyPath, true);
				if (key != null) {
					try {
						keyExists = key.ValueExists(verb);
						if (keyExists) {
							object itemValue = key.GetValue(verb, null);
							if (itemValue is string) {
								parentVerb = (string)itemValue;
							}
							key.DeleteValue(verb);
						}
					}
					finally {
						key.Close();
					}

				} else {
					success = false;
				}

				// Do not remove subitem's association with the verb of the parent command, only
				// reset its parent to avoid deleting some top-level command
				if (success && keyExists && string.IsNullOrEmpty(parentVerb)) {
					success = DeleteFileAssociation(verb, commandGUID);
				}

				return success;
			} catch (System.IO.IOException) {
				return false;
			} catch (Exception) {
				throw new CoreException(60, "SHB0060: Writing to the Windows registry failed.");
			}
		}

		/// <summary>
		/// Stores verb=parentVerb under MenuItems so the items survive restarts. Top-level items
		/// then get shell associations. The method returns false only for an empty own verb, and
		/// every registry failure becomes CoreException 60.
		/// </summary>
		private bool WriteItemToRegistry(CMenuItem item) {
			bool success = false;

			string verb = item.GetOwnVerb();
			if (string.IsNullOrEmpty(verb)) {
				return false;
			}

			string parentVerb = item.GetParentVerb();

			string commandGUID = GetCommandGUID();

			callback.ZenteVan.Core.Utilities.RegistryKey reg = _perUserInstallation ?
					callback.ZenteVan.Core.Utilities.Registry.CurrentUser :
					callback.ZenteVan.Core.Utilities.Registry.LocalMachine;

			string keyPath = ProjectsRegKeyName + GetProductGUID() + "\\MenuItems";

			try {
				// Write the item into the registry - to enable restoring
				// after the system restart or component crash
				RegistryKey key = reg.CreateSubKey(keyPath, true);
				// A null key is turned into the same registry error as the outer catch produces.
				if (key == null) {
					throw new CoreException(60, "SHB0060: Writing to the Windows registry failed.");
				}

				try {
					// Top-level items are stored with an empty parent, and LoadItemsFromRegistry
					// reads an empty parent as top level.
					key.SetValue(verb, parentVerb, RegistryValueKind.String);
				}
				finally {
					key.Close();
				}

				// Subitems need no registration in the OS - all subcommands are subordinate
				// to the verb of their parent command, which is associated with the extension class
				if (string.IsNullOrEmpty(parentVerb)) {
					success = UpdateFileAssociation(verb, commandGUID);

				} else {
					success = true;
				}
				return success;
			} catch (Exception) {
				throw new CoreException(60, "SHB0060: Writing to the Windows registry failed.");
			}
		}

		/// <summary>
		/// Runs after the server starts in Do_Activate. Example: values Tools="" and Zip="Tools"
		/// give two items, and only Tools has its associations checked and repaired. A missing key,
		/// or any exception raised inside including the CoreException 60, is reported as
		/// CoreException 63.
		/// </summary>
		private	void LoadItemsFromRegistry() {
			string commandGUID = GetCommandGUID();
			// Computed once; when the list started empty, the duplicate lookup is skipped because
			// registry value names are already unique.
			bool hasItems = _menuItems.Count > 0;

			callback.ZenteVan.Core.Utilities.RegistryKey reg = _perUserInstallation ?
					callback.ZenteVan.Core.Utilities.Registry.CurrentUser :
					callback.ZenteVan.Core.Utilities.Registry.LocalMachine;

			string keyPath = ProjectsRegKeyName + GetProductGUID() + @"\MenuItems";

			try {
				callback.ZenteVan.Core.Utilities.RegistryKey key = reg.OpenSubKey(keyPath, false);
				if (key != null) {
					try {
						foreach (string verb in key.GetValueNames()) {
							string parentVerb = "";
							// Data that is not a string leaves parentVerb empty, so that verb is
							// treated as top level.
							object value = key.GetValue(verb, "");
							if (value != null && value is string) {
								parentVerb = (string)value;
							}
							CMenuItem item = null;
							if (hasItems) {
								item = FindMenuItem(verb);
							}
							if (item == null) {
								_menuItems.Add(new CMenuItem(verb, parentVerb));
							}

							if (string.IsNullOrEmpty(parentVerb)) {
								if (!CheckFileAssociation(verb, commandGUID)) {
									if (!UpdateFileAssociation(verb, commandGUID)) {
										throw new CoreException(60, "SHB0060: Writing to the Windows registry failed.");
									}
								}
							}
						}
					}
					finally {
						key.Close();
					}
				} else {
					throw new CoreException(63, "SHB0063: No menu items have been registered.");
				}
			} catch (Exception) {
				throw new CoreException(63, "SHB0063: No menu items have been registered.");
			}
		}

		// *****	class CShellMenu: Base class overrides

		public override string GetProxyID() {
			// The license ID is used only when a sink is present.
			string id = "";
			if (sink != null) {
				id = GetLicenseId();
			}
			return id;
		}

		/// <summary>
		/// Passes the license ID, or an empty string when there is no sink, to the base overload;
		/// the result names the project key that holds MenuItems.
		/// </summary>
		public override string GetProductGUID() {
			string id = "";
			if (sink != null) {
				id = GetLicenseId();
			}
			return GetProductGUID(id);
		}

		// Implemented by specializations
		protected override string GetRTK() {
			// The runtime key comes from the sink's RuntimeLicense property through
			// GetPropertyValue.
			if (sink != null) {
				return GetPropertyValue(sink, "RuntimeLicense");
			} else {
				return "";
			}
		}

		/// <summary>
		/// Reports installed when the CLSID key for the command GUID exists in the chosen hive.
		/// Registry errors give false, but GetCommandGUID is called outside the try blocks, so its
		/// CoreException propagates.
		/// </summary>
		protected override bool IsInstalled() {
			if (string.IsNullOrEmpty(GetProductGUID())) {
				return false;
			}

			string keyName = @"Software\Classes\CLSID\" + GetCommandGUID();

			if (_perUserInstallation) {
				try {
					RegistryKey key = callback.ZenteVan.Core.Utilities.Registry.CurrentUser.OpenSubKey(keyName, false);
					if (key != null) {
						key.Close();
						return true;
					} else {
						return false;
					}
				} catch {
					return false;
				}
			} else {
				try {
					RegistryKey key = callback.ZenteVan.Core.Utilities.Registry.LocalMachine.OpenSubKey(keyName, false);
					if (key != null) {
						key.Close();
						return true;
					} else {
						return false;
					}
				} catch {
					return false;
				}
			}
		}

		// Helpers

		private CMenuItem FindMenuItem(string verb) {
			// Compares verbs in lower case, so "ZIP" finds "zip". A null or empty verb instead
			// returns the first top-level item, which the initialize handler relies on when the
			// shell passes no verb.
			string verlower = string.IsNullOrEmpty(verb) ? null : verb.ToLower();
			foreach (CMenuItem item in _menuItems) {
				if (verlower != null && item.GetOwnVerb().ToLower().Equals(verlower) ||
					verlower == null && string.IsNullOrEmpty(item.GetParentVerb())) {
					return item;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the children of verb in registration order; this order sets the subcommand
		/// indexes the event handlers use. verb must not be null.
		/// </summary>
		private List<CMenuItem> ListSubItems(string verb) {
			string verlower = verb.ToLower();
			List<CMenuItem> subItems = new List<CMenuItem>();
			foreach (CMenuItem i in _menuItems) {
				if (i.GetParentVerb().ToLower() == verlower) {
					subItems.Add(i);
				}
			}
			return subItems;
		}

		/// <summary>
		/// Uses the same case-insensitive parent comparison as ListSubItems, but stops at the first
		/// match.
		/// </summary>
		private bool MenuItemHasSubCommands(string verb) {
			string verlower = verb.ToLower();
			foreach (CMenuItem item in _menuItems) {
				if (item.GetParentVerb().ToLower() == verlower) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Joins the hex form of each PIDL with newlines and drops the trailing one, so two PIDLs
		/// give "AABB\nCCDD" and an empty list gives "".
		/// </summary>
		private string SerializePIDLs(IReadOnlyList<callback.ZenteVan.Core.ShellItemIdList> shellItems) {
			StringBuilder sb = new StringBuilder();
			foreach (callback.ZenteVan.Core.ShellItemIdList id in shellItems) {
				sb.Append(BinaryToHex(id.Data));
				sb.Append('\n');
			}
			if (sb.Length > 0) {
				sb.Remove(sb.Length - 1, 1);
			}
			return sb.ToString();
		}

		// *****	Config helpers

		protected internal override string Do_Config(ConfigSetting config) {
			// Property names are matched case-insensitively. A query returns the current value and
			// a set returns "". commandguid can only be queried, and unknown names go to the base
			// class.
			string lowercaseProperty = config.GetProperty().ToLowerInvariant();
			if (lowercaseProperty == "canonicalname") {
				if (config.IsQuery()) {
					return GetCanonicalName();
				} else {
					SetCanonicalName(config.GetValueAsString());
				}
			} else if (lowercaseProperty == "commandguid") {
				if (config.IsQuery()) {
					return GetCommandGUID();
				} else {
					// The command GUID is internally generated, no way to set it.
					return "";
				}
			} else if (lowercaseProperty == "sparsepackagefile") {
				if (config.IsQuery())
					return sparsePackageFile;
				sparsePackageFile = config.GetValueAsString();
			} else if (lowercaseProperty == "sparsepackagename") {
				if (config.IsQuery())
					return sparsePackageName;
				sparsePackageName = config.GetValueAsString();
			} else {
				return base.Do_Config(config);
			}

			return "";
		}

		// *****	ShellMenu methods

		public string Do_GetSelectedItem(long taskId, int index, int format) {
			// Rejects an unknown task, an out-of-range index, or a format outside 0..fnPath.
			// fnPath resolves the PIDL to a file-system path in a 261-character buffer and returns
			// "" for items with no such path; the other formats return the PIDL as hex.
			IReadOnlyList<callback.ZenteVan.Core.ShellItemIdList> items = ExplorerCommandServer.GetItems(taskId, "Items");
			if (items == null || index < 0 || index >= items.Count || format < 0 || format > (int)FileNameFormats.fnPath) {
				return string.Empty;
			}

			byte[] pidl = items[index].Data;
			if (pidl == null || pidl.Length == 0) {
				return string.Empty;
			}

			if (format == (int)FileNameFormats.fnPath) {
				StringBuilder path = new StringBuilder(260 + 1);
				if (SHGetPathFromIDListW(pidl, path)) {
					return path.ToString();
				} else {
					return "";
				}
			} else {
				return BinaryToHex(pidl);
			}
		}

		/// <summary>
		/// The sparse package is registered first; if that fails, an error event fires and the
		/// exception is thrown before the command is installed. A negative wait time becomes 5000
		/// ms, so -1 turns into 5 * 1000.
		/// </summary>
		public void Do_Install() {
			try {
				try {
					callback.ZenteVan.Core.Utilities.SparsePackageManager.RegisterSparsePackage(sparsePackageFile);
				} catch (callback.ZenteVan.Core.ZenteVanCoreException e) {
					FireError(e.Code, e.Message);
					throw new CoreException(e.Code, e.Message);
				} catch(Exception e) {
					FireError(-1, e.Message);
					throw new CoreException(-1, e.Message);
				}

				if (!string.IsNullOrEmpty(_pathToDLL)) {
					AdjustDllPath();
				}
				callback.ZenteVan.Core.ShellFolderServer.InstallCommand(
						GetRTK(),
						_pathToDLL,
						_perUserInstallation,
						canonicalName,
						_ipcFormat,
						_serverStartCommandLine,
						_serverStartOperation,
						_serverStartArguments,
						_serverStartWorkingDirectory,
						(uint)_serverStartShowOption,
						(uint)(_serverStartTimeToWait < 0 ? 5 * 1000 : _serverStartTimeToWait));
			} catch (callback.ZenteVan.Core.ZenteVanCoreException e) {
				throw new CoreException(e.Code, e.Message);
			}
		}

		/// <summary>
		/// Accepts "Parent::Child": "Tools::Zip" gives parent Tools and verb Zip, while "a::b::c"
		/// or "::Zip" (one part after empty entries are removed) throws 87. Duplicates are checked
		/// case-insensitively across all items. The parent must exist and be top level, since only
		/// one level of nesting is allowed.
		/// </summary>
		public void Do_RegisterMenuItem(string Verb) {
			string parentVerb = "";
			if (Verb.Contains("::")) {
				string[] commandParts = Verb.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
				if (commandParts.Length != 2 || commandParts[0].Length == 0 || commandParts[1].Length == 0) {
					throw new CoreException(87, string.Format("SHB0087: The Verb parameter '{0}' contains a separator, but the value could not be parsed", Verb));
				}

				parentVerb = commandParts[0];
				Verb = commandParts[1];
			}

			// An empty verb matches the first top-level item here, so it fails with 62 when any
			// top-level item exists.
			if (FindMenuItem(Verb) != null) {
				throw new CoreException(62, "SHB0062: A menu item with the same verb is already registered");
			}

			if (!string.IsNullOrEmpty(parentVerb)) {
				CMenuItem item = FindMenuItem(parentVerb);
				if (item == null) {
					throw new CoreException(64, string.Format("SHB0064: A parent with the given verb '{0}' has not been found", parentVerb));
				}

				if (!string.IsNullOrEmpty(item.GetParentVerb())) {
					throw new CoreException(65, string.Format("SHB0065: A parent with the given verb '{0}' is a subitem. Only one level of subitems is supported.", parentVerb));
				}
			}

			CMenuItem newItem = new CMenuItem(Verb, parentVerb);

			// The in-memory list changes only after the registry write succeeds, which keeps the
			// two in step.
			if (WriteItemToRegistry(newItem)) {
				_menuItems.Add(newItem);
			}
		}

		/// <summary>
		/// Allows one server per instance, and the handlers are attached before Start. Activation
		/// needs either a DLL path or a proxy that can be found. If Start or loading throws the
		/// core library's exception, server is cleared so Do_Activate can be called again.
		/// </summary>
		public void Do_Activate() {
			if (server != null) {
				throw new CoreException(61, "SHB0061: This Shellmenu instance has already been activated.");
			}

			server = new callback.ZenteVan.Core.ExplorerCommandServer();
			server.ExplorerCommandInitialize += OnExplorerCommandInitialize;
			server.ExplorerCommandPrepare += OnExplorerCommandPrepare;
			server.ExplorerCommandInvoke += OnExplorerCommandInvoke;

			ExplorerCommandConfiguration config = new callback.ZenteVan.Core.ExplorerCommandConfiguration();
			config.NativeDllPath = _pathToDLL;
			config.IpcFormat = _ipcFormat;
			config.ThrowOnDuplicateEndPoint = _throwOnDuplicateEndPoint;
			config.NativeProxy = FindProxy();

			if (string.IsNullOrEmpty(config.NativeDllPath) && config.NativeProxy == null) {
				server = null;
				throw new CoreException(20, "SHB0020: Cannot load native proxy DLL, and the path to the DLL was not specified.");
			}

			try {
				server.Start(config);
				LoadItemsFromRegistry();
			} catch (callback.ZenteVan.Core.ZenteVanCoreException e) {
				server = null;
				throw new CoreException(e.Code, e.Message);
			}
		}

		/// <summary>
		/// Does nothing when not active. Stop waits for calls in progress, and server is cleared
		/// only after Stop succeeds.
		/// </summary>
		public void Do_Deactivate() {
			if (server == null) {
				return; // Not activated
			}

			try {
				server.Stop(callback.ZenteVan.Core.ServerStopOptions.WaitForCallsToComplete);
				server = null;
			} catch (callback.ZenteVan.Core.ZenteVanCoreException e) {
				throw new CoreException(e.Code, e.Message);
			}
		}

		/// <summary>
		/// Failures are reported only through FireError and are not thrown. If UninstallCommand
		/// fails, the sparse package is not removed.
		/// </summary>
		public void Do_Uninstall() {
			try {
				if (!string.IsNullOrEmpty(_pathToDLL)) {
					AdjustDllPath();
				}
				callback.ZenteVan.Core.ShellFolderServer.UninstallCommand(
						GetRTK(),
						_pathToDLL,
						_perUserInstallation);
				callback.ZenteVan.Core.Utilities.SparsePackageManager.RemoveSparsePackage(sparsePackageName);
			} catch (callback.ZenteVan.Core.ZenteVanCoreException e) {
				FireError(e.Code, e.Message);
			} catch (Exception e) {
				FireError(-1, e.Message);
			}

		}

		/// <summary>
		/// Accepts the "Parent::Child" form but uses only the child part. An unknown verb is
		/// ignored, and a parent that still has children is refused with 66.
		/// </summary>
		public void Do_UnregisterMenuItem(string Verb) {
			if (string.IsNullOrEmpty(Verb)) {
				return;
			}

			if (Verb.Contains("::")) {
				string[] commandParts= Verb.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
				if (commandParts.Length != 2 || commandParts[0].Length == 0 || commandParts[1].Length == 0) {
					throw new CoreException(87, string.Format("SHB0087: The Verb parameter '{0}' contains a separator, but the value could not be parsed", Verb));
				}

				string parentVerb = commandParts[0];
				Verb = commandParts[1];
			}

			CMenuItem item = FindMenuItem(Verb);
			if (item == null) {
				return;
			}

			if (item != null && MenuItemHasSubCommands(Verb)) {
				throw new CoreException(66, string.Format("SHB0066: The menu item with the given verb '{0}' is a parent of some other item or items, and thus cannot be unregistered", Verb));
			}

			// A subitem leaves the list even if its registry deletion fails; a top-level item
			// stays until its deletion succeeds.
			if (DeleteItemFromRegistry(Verb) || !string.IsNullOrEmpty(item.GetParentVerb())) {
				_menuItems.Remove(item);
			}
		}

		public string GetCanonicalName() {
			return canonicalName;
		}

		/// <summary>
		/// Null or empty restores the default. The new name reaches the registry on the next
		/// UpdateFileAssociation or Do_Install.
		/// </summary>
		public void SetCanonicalName(string value) {
			if (string.IsNullOrEmpty(value)) {
				canonicalName = DEF_CANONICAL_VALUE;
			} else {
				canonicalName = value;
			}
		}

		// Client
		protected override string GetLicenseId() {
			// Falls back to "TRIAL" when the sink has no licensed ID.
			string id = ((callback.ZenteVan.ShellMenu)sink).licensedId;
			if (string.IsNullOrEmpty(id)) {
				id = "TRIAL";
			}
			return id;
		}

		/// <summary>
		/// Native procs are hooked before the proxy's handler ID is read. The ID is formatted with
		/// "B" (braces) in upper case, matching what UpdateFileAssociation writes and IsInstalled
		/// looks for. With no proxy it throws CoreException 20.
		/// </summary>
		public string GetCommandGUID() {
			callback.ZenteVan.Core.Client.NativeProxy proxy = FindProxy();
			string strGuid;
			if (proxy != null) {
				try
				{
					proxy.IpcServer.HookNativeProcs();
					Guid guid = proxy.ExplorerCommandHandlerId;
					strGuid = guid.ToString("B").ToUpperInvariant();
				} catch (callback.ZenteVan.Core.ZenteVanCoreException e) {
					throw new CoreException(e.Code, e.Message);
				}
			} else {
				throw new CoreException(20, "SHB0020: Cannot find a native proxy DLL.");
			}

			return strGuid;
		}

		// **** Interaction with the component class

		internal IList GetMenuItems() {
			// Returns a new array, so callers cannot change the list itself, though the items are
			// shared.
			return _menuItems.ToArray();
		}

		/// <summary>
		/// Creates an empty list (count 0) on first call. The handlers may replace it later, so
		/// callers get whichever list is current at the time of the call.
		/// </summary>
		internal IList GetSelectedItems() {
			lock (_selectedItemsLock) {
				if (_selectedItems == null) {
					_selectedItems = new CShellMenuSelectedItemList(this, 0);
				}
			}
			return _selectedItems;
		}
		#endregion

		// ***** Server side : event firing and delegate implementation

		public override void FireError(int errorCode, string description) {
			// Does nothing when there is no sink.
			if (sink != null) {
				sink.FireError(errorCode, description);
			}
		}

		/// <summary>
		/// An empty verb becomes the first top-level item's verb. With index -1, a top-level item
		/// caches its children, and Prepare and Invoke use that cache to map indexes. Otherwise the
		/// index is turned into the child's verb and reset to -1: for Tools with children [Zip,
		/// Unzip], index 1 becomes verb "Unzip".
		/// </summary>
		private void OnExplorerCommandInitialize(object sender, callback.ZenteVan.Core.ExplorerCommandEventArgs e) {
			CMenuItem item = FindMenuItem(e.Command.Verb);
			if (string.IsNullOrEmpty(e.Command.Verb)){
				e.Command.Verb = item.GetOwnVerb();
			}

			int subCommandIndex = e.Command.SubCommandIndex;
			if (subCommandIndex == -1) {
				if (item != null && string.IsNullOrEmpty(item.GetParentVerb())) {
					item.SubItems = ListSubItems(e.Command.Verb);
				}
			} else {
				if (item.SubItems != null) {
					CMenuItem subitem = null;
					if (item.SubItems.Count > subCommandIndex) {
						subitem = item.SubItems[subCommandIndex];
						e.Command.Verb = subitem.GetOwnVerb();
						e.Command.SubCommandIndex = -1;
					}
				}
			}
		}

		/// <summary>
		/// Resolves the item, or its cached child when the index is in range, then refreshes the
		/// selected list and raises InvokeMenu inside the lock. lock is reentrant, so sink code
		/// that calls GetSelectedItems on the same thread does not block. Errors fire an Error
		/// event and are rethrown, and Handled is set only after success.
		/// </summary>
		private void OnExplorerCommandInvoke(object sender, callback.ZenteVan.Core.ExplorerCommandInvokeEventArgs e) {
			if (sink != null) {
				// Raise the command invoked event
				try {
					byte[] pidl = null;
					int selectionCount = 0;
					CMenuItem item = FindMenuItem(e.Command.Verb);
					if (e.Command.SubCommandIndex >= 0 && item != null && item.SubItems != null && item.SubItems.Count > e.Command.SubCommandIndex) {
						item = item.SubItems[e.Command.SubCommandIndex];
					}
					if (item != null) {
						// The selection count sizes the selected-item list.
						ExplorerCommandServer.GetCountAndFirst(e.Cookie, out selectionCount, out pidl);
						// ***** Enter critical section
						lock (_selectedItemsLock) {
							// The existing list is kept when the cookie and count both match, so
							// items already resolved keep their cached values.
							if (_selectedItems == null || _selectedItems.Cookie != e.Cookie || _selectedItems.Count != selectionCount) {
								_selectedItems = new CShellMenuSelectedItemList(this, selectionCount);
							}
							_selectedItems.Cookie = e.Cookie;
							sink.FireInvokeMenu(item.GetOwnVerb(), e.Cookie);
						}
					}
				} catch (callback.ZenteVan.Core.ZenteVanCoreException ex) {
					FireError(ex.Code, ex.Message);
					throw new CoreException(ex.Code, ex.Message);
				} catch (Exception ex) {
					FireError(-1, ex.Message);
					throw new CoreException(-1, ex.Message);
				}
				e.Handled = true;
			}
		}

		/// <summary>
		/// A CanonicalName request returns at once and leaves the event untouched. Flags and
		/// SubCommands requests skip the user UpdateMenu event but still get the item's properties
		/// filled in. Handled is set to false before any properties are written.
		/// </summary>
		private void OnExplorerCommandPrepare(object sender, callback.ZenteVan.Core.ExplorerCommandPrepareEventArgs e) {
			bool ignorePrepare = false;
			if (e.PrepareMemberName == "CanonicalName") {
				// nothing to do; we keep the names externally
				return;
			}

			// Do not call the user code for certain properties
			if (e.PrepareMemberName == "Flags" || e.PrepareMemberName == "SubCommands") {
				ignorePrepare = true;
			}

			CMenuItem item = FindMenuItem(e.Command.Verb);
			if (e.Command.SubCommandIndex >= 0 && item != null && item.SubItems != null && item.SubItems.Count > e.Command.SubCommandIndex) {
				item = item.SubItems[e.Command.SubCommandIndex];
			}
			if (!ignorePrepare && sink != null && item != null) {
				// Raise the command prepared event
				try {
					byte[] pidl = null;
					int selectionCount = 0;

					callback.ZenteVan.Core.ExplorerCommandServer.GetCountAndFirst(e.Cookie, out selectionCount, out pidl);

					lock (_selectedItemsLock) {
						if (_selectedItems == null || _selectedItems.Cookie != e.Cookie || _selectedItems.Count != selectionCount) {
							_selectedItems = new CShellMenuSelectedItemList(this, selectionCount);
						}
						_selectedItems.Cookie = e.Cookie;
						sink.FireUpdateMenu(item.GetOwnVerb(), e.Cookie);
					}
				} catch (callback.ZenteVan.Core.ZenteVanCoreException ex) {
					FireError(ex.Code, ex.Message);
					throw new CoreException(ex.Code, ex.Message);
				} catch (Exception ex) {
					FireError(-1, ex.Message);
					throw new CoreException(-1, ex.Message);
				}
			}

			e.Handled = false;

			if (item != null) {
				int subCnt = 0;
				if (string.IsNullOrEmpty(item.GetParentVerb())) {
					// Relies on the initialize handler having cached SubItems for this top-level
					// item.
					subCnt = item.SubItems.Count;
				}

				// The item's own dropdown bits are overridden: three children add
				// HASSUBCOMMANDS|ISDROPDOWN, and none clears both bits.
				EXPCMDFLAGS Flags = (EXPCMDFLAGS)item.GetFlags();
				if (subCnt > 0) {
					Flags |= EXPCMDFLAGS.ECF_HASSUBCOMMANDS | EXPCMDFLAGS.ECF_ISDROPDOWN;
				} else {
					Flags &=  ~(EXPCMDFLAGS.ECF_HASSUBCOMMANDS | EXPCMDFLAGS.ECF_ISDROPDOWN);
				}

				e.Command.Title = item.GetCaption();
				e.Command.Icon = item.GetIcon();
				e.Command.ToolTip = item.GetTooltip();
				e.Command.Flags = Flags;
				// State is 0 when the item is visible and enabled; otherwise ECS_HIDDEN and
				// ECS_DISABLED are combined, so an item that is hidden but enabled gets ECS_HIDDEN
				// only.
				e.Command.State = (callback.ZenteVan.Core.EXPCMDSTATE)((item.GetVisible() ? 0 : callback.ZenteVan.Core.EXPCMDSTATE.ECS_HIDDEN) | (item.GetEnabled() ? 0 : callback.ZenteVan.Core.EXPCMDSTATE.ECS_DISABLED));
				e.Command.SubCommandsCount = subCnt;
				return;
			} else {
				// Just the principal command with subcommands, no additional props
				if (string.IsNullOrEmpty(e.Command.Verb)) {
					// With no matching item and an empty verb, only the enabled state is set.
					e.Command.State = callback.ZenteVan.Core.EXPCMDSTATE.ECS_ENABLED;
				}
			}
		}
	}

	// ***** class CShellMenuSelectedItem: Selected items support

	internal class CShellMenuSelectedItem : CSelectedItem {

		/// <summary>
		/// index is the element's position in the shell's selection for the owner list's cookie.
		/// </summary>
		protected internal CShellMenuSelectedItem(CBaseSelectedItemList owner, int index) : base(owner, index) {
		}

		/// <summary>
		/// Resolves the entry on first use from the owner's cookie. When the index is out of range
		/// or the PIDL is empty, it returns without marking itself initialized, so a later call
		/// tries again. _fileName stays "" when the PIDL has no file-system path.
		/// </summary>
		internal override void Initialize() {
			if (_initialized) {
				return;
			}

			_id = "";
			_fileName = "";
			_pidl = null;

			IReadOnlyList<callback.ZenteVan.Core.ShellItemIdList> pidls = callback.ZenteVan.Core.ExplorerCommandServer.GetItems(((CShellMenuSelectedItemList)_owner).Cookie, "Items");

			if (pidls == null || pidls.Count <= _index) {
				return;
			}

			byte[] pidl = pidls[_index].Data;
			if (pidl == null || pidl.Length == 0) {
				_pidl = pidl;
				return;
			}

			_pidl = pidl;

			StringBuilder path = new StringBuilder(260 + 1);
			if (SHGetPathFromIDListW(pidl, path)) {
				_fileName = path.ToString();
			}

			_initialized = true;
		}

		/// <summary>
		/// Makes a new element for the same owner and index, and CopyTo carries over its state.
		/// </summary>
		internal override CSelectedItem Clone()
		{
			CShellMenuSelectedItem result = new CShellMenuSelectedItem(_owner, _index);
			CopyTo(result);
			return result;
		}
	}

	// ***** class CShellMenuSelectedItemList: Selected item list

	internal class CShellMenuSelectedItemList : CBaseSelectedItemList {
		/// <summary>
		/// The menu that created the list.
		/// </summary>
		internal CShellMenu _owner;
		/// <summary>
		/// Identifies which shell selection the list reflects; the handlers set it after creating
		/// the list, and the elements read it while resolving.
		/// </summary>
		internal long Cookie { get; set; }

		/// <summary>
		/// count fixes how many elements the list holds, and createElement builds each one for its
		/// index.
		/// </summary>
		internal CShellMenuSelectedItemList(CShellMenu owner, int count) : base(count) {
			_owner = owner;
		}

		protected override CSelectedItem createElement(int index) {
			return new CShellMenuSelectedItem(this, index);
		}
	}
}
