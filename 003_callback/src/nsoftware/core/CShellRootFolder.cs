/*
 * Builds a root shell folder: each constructor rejects a null server and then runs init. Init sets
 * root attributes and flags, and defers computing the full display and parsing names until first
 * use. It then registers a temporary list-items task on the shared task list so the owner's
 * callbacks can report columns, name limits and an information bar for the root. The task is added
 * and removed under a lock on the list, and removal sits in finally so the task never outlives
 * init, even when a callback or result-code check throws.
 */
using callback.ZenteVan.Core;
using System;

namespace nsoftware.core
{
	internal class CShellRootFolder : CShellSimpleFolder
	{
		System.Lazy<String> _fullDisplayName;
		System.Lazy<String> _fullParsingName;

		public CShellRootFolder(CShellFolderServer server, CShellFolder owner, callback.ZenteVan.Core.ShellItemIdList idList) : base(owner, idList)
		{
			// The base constructor has already run by this check, and init reads the server
			// through _owner._server, not through this argument.
			if (server == null)
			{
				throw new ArgumentNullException(nameof(server));
			}
			init();
		}

		public CShellRootFolder(CShellFolderServer server, CShellFolder owner, callback.ZenteVan.Core.ShellItemIdList idList, String fileSystemPath) : base(owner, idList, fileSystemPath)
		{
			if (server == null)
			{
				throw new ArgumentNullException(nameof(server));
			}
			init();
		}

		private void init()
		{
			int[] resultCode = new int[1];
			// Root folder specific defaults
			Attributes = callback.ZenteVan.Core.WindowsShell.SFGAO.SFGAO_CANLINK |
				callback.ZenteVan.Core.WindowsShell.SFGAO.SFGAO_FOLDER |
				callback.ZenteVan.Core.WindowsShell.SFGAO.SFGAO_HASSUBFOLDER |
				callback.ZenteVan.Core.WindowsShell.SFGAO.SFGAO_STORAGEANCESTOR;
			// With the flag set to true, the Lazy values are computed once in a thread-safe way on
			// first access of FullDisplayName or FullParsingName.
			_fullDisplayName = new System.Lazy<String>(GetRootFullDisplayName, true);
			_fullParsingName = new System.Lazy<String>(GetRootFullParsingName, true);
			IsRoot = true;
			InitializeOptions |= callback.ZenteVan.Core.ShellFolderInitializationOptions.AddSelfToContextMenu;
			// Try to get column count for root folder, give it proper pidl
			CShellFolderTasks tasks = _owner._server.ShellTaskList;
			CShellListShellItemsTask currentTask;
			lock (tasks)
			{
				currentTask = tasks.AddListShellItemsTask();
			}
			try
			{
				// The task holds one empty item info with this folder as the current item, so
				// handlers keyed by the task id can resolve the root.
				CShellItemInfo itemInfo = new CShellItemInfo();
				currentTask.Results.Add(itemInfo);
				currentTask.CurrentItem = this;
				_owner.FireGetColumns(currentTask.Id, "", resultCode);
				// A failing code here ends init early; finally still removes the task.
				CShellFolderServer.ValidateResultCode(resultCode[0]);
				int[] nameLimit = new int[1];
				String[] validChars = new String[1];
				validChars[0] = "";
				String[] invalidChars = new String[1];
				// These are defaults that the name-limits handler may overwrite.
				invalidChars[0] = "/:*?\"<>|";
				_owner.FireGetNameLimits("", nameLimit, validChars, invalidChars);
				_maxNameLength = nameLimit[0];
				// An empty or null allow-list is stored as null, not as an empty string.
				if (String.IsNullOrEmpty(validChars[0]))
				{
					_charactersAllowed = null;
				}
				else
				{
					_charactersAllowed = validChars[0];
				}
				_charactersDisallowed = invalidChars[0];
				String[] guid = new String[] { String.Empty };
				String[] firstLine = new String[] { String.Empty };
				_owner.FireGetInfoBar("", guid, firstLine);
				// The bar is shown only when both strings are non-empty and the guid parses; a
				// malformed guid is skipped without error.
				if (!String.IsNullOrEmpty(guid[0]) && !String.IsNullOrEmpty(firstLine[0]))
				{
					Guid guidObj;
					if (Guid.TryParse(guid[0], out guidObj)) ExecuteInformationBarAction(guidObj, firstLine[0]);
				}
			}
			finally
			{
				lock (tasks)
				{
					tasks.Remove(currentTask.Id);
				}
			}
		}

		public override string FullDisplayName => _fullDisplayName.Value;

		public override string FullParsingName => _fullParsingName.Value;

	}

}
