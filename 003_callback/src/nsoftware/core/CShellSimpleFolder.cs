/*
 * Presents an application-defined folder to the Windows shell by turning shell requests into owner
 * events and turning the owner's answers into shell items. Listing starts in the enumerator's
 * first MoveNext: it drops the cached children, then raises a list event through a registered task
 * object. Each returned CShellItemInfo becomes a folder or an item that is cached and mapped to
 * its user id, and the owner is asked for its properties and, for folders, its columns and name
 * limits. Lookups by display name or id check the _children dictionary first and fall back to
 * per-item events. Menu merge and invoke, rename, delete and move are forwarded to the owner by
 * user-provided id, and the server's two id maps are updated under _mapsLock.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core;
using callback.ZenteVan.Core.WindowsShell;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.Utilities;
using WindowsShell = callback.ZenteVan.Core.WindowsShell;
using WindowsPropertySystem = callback.ZenteVan.Core.WindowsPropertySystem;

namespace nsoftware.core {
  class CShellSimpleFolder : ShellFolder
  {
    /// <summary>
    /// Valid and invalid name characters reported to the shell for renames; a listed folder gets
    /// them from the owner's name limits in PickItemExtData.
    /// </summary>
    protected string _charactersAllowed = "";
    protected string _charactersDisallowed = "";
    /// <summary>
    /// Set only by the constructors that take a file-system path; when set, TryGetPropertyValue
    /// answers several identity keys with FileSystemPath.
    /// </summary>
    protected bool _isFileSystemFolder;
    protected CShellFolder _owner;
    /// <summary>
    /// Id this folder is known by in owner events; the id-list constructors leave it empty, and the
    /// root folder sends an empty parent id instead when listing or resolving names.
    /// </summary>
    protected string _userProvidedId;
    /// <summary>
    /// Children keyed by user-provided id, filled by AddToChildren when a child is constructed and
    /// cleared entry by entry in DropChildItem; a second child with the same id replaces the first.
    /// </summary>
    internal Dictionary<string, ShellItem> _children = new Dictionary<string, ShellItem>();
    /// <summary>
    /// Icon columns added through AddIconColumn; a child's SetIconPropertyValue searches this list
    /// on its parent folder.
    /// </summary>
    internal List<CShellIconColumn> _iconColumns = new List<CShellIconColumn>();
    /// <summary>
    /// Maximum name length reported to the shell; stays 0 unless set from the owner's name limits.
    /// </summary>
    protected int _maxNameLength;
    /// <summary>
    /// Whether the New submenu is kept; it is recomputed on every context-menu merge.
    /// </summary>
    bool _showNewMenu;
    /// <summary>
    /// Creates a virtual child folder keyed by the string id, resets the columns to the
    /// display-name column only, and registers itself in the parent's _children when the parent is
    /// a CShellSimpleFolder, so the parent can return it later without another owner event.
    /// </summary>
    public CShellSimpleFolder(CShellFolder owner, ShellFolder parent, string userProvidedId) : base(parent, new StringKeyShellItemId(userProvidedId)) {
      _owner = owner;
      _userProvidedId = userProvidedId;

      RemoveAllColumns();
      AddColumn(WindowsPropertySystem.System.ItemNameDisplay, WindowsShell.SHCOLSTATE.SHCOLSTATE_ONBYDEFAULT);

      CShellSimpleFolder sp = parent as CShellSimpleFolder;
      if (sp != null) {
        sp.AddToChildren(this);
      }
    }

    /// <summary>
    /// Like the id-based constructor, but the shell id comes from a DirectoryInfo for
    /// fileSystemPath, and storage and file-system attributes are added so the shell treats the
    /// folder as backed by that directory.
    /// </summary>
    public CShellSimpleFolder(CShellFolder owner, ShellFolder parent, string userProvidedId, string fileSystemPath) : base(parent, new DirectoryInfo(fileSystemPath)) {
      _owner = owner;
      _userProvidedId = userProvidedId;

      _isFileSystemFolder = true;
      this.Attributes |= SFGAO.SFGAO_STORAGE | SFGAO.SFGAO_FILESYSANCESTOR | SFGAO.SFGAO_FILESYSTEM | SFGAO.SFGAO_STORAGEANCESTOR;

      RemoveAllColumns();
      AddColumn(WindowsPropertySystem.System.ItemNameDisplay, WindowsShell.SHCOLSTATE.SHCOLSTATE_ONBYDEFAULT);

      CShellSimpleFolder sp = parent as CShellSimpleFolder;
      if (sp != null) {
        sp.AddToChildren(this);
      }
    }

    /// <summary>
    /// Builds the folder straight from an id list with an empty user id; unlike the child
    /// constructors, it joins no parent's _children.
    /// </summary>
    public CShellSimpleFolder(CShellFolder owner, ShellItemIdList idList) : base(idList) {
      _owner = owner;
      _userProvidedId = "";

      RemoveAllColumns();
      AddColumn(WindowsPropertySystem.System.ItemNameDisplay, WindowsShell.SHCOLSTATE.SHCOLSTATE_ONBYDEFAULT);
    }

    /// <summary>
    /// Id-list variant backed by a path; it adds only the two storage attributes, not the
    /// file-system ones the path-based child constructor adds.
    /// </summary>
    public CShellSimpleFolder(CShellFolder owner, ShellItemIdList idList, string fileSystemPath) : base(idList) {
      _owner = owner;
      _userProvidedId = "";
      this.FileSystemPath = fileSystemPath;

      _isFileSystemFolder = true;
      this.Attributes |= SFGAO.SFGAO_STORAGE | SFGAO.SFGAO_STORAGEANCESTOR;

      RemoveAllColumns();
      AddColumn(WindowsPropertySystem.System.ItemNameDisplay, WindowsShell.SHCOLSTATE.SHCOLSTATE_ONBYDEFAULT);
    }

    /// <summary>
    /// Lets the owner order this folder against another simple folder or item by their user ids;
    /// for any other item type it returns with handled[0] still false and raises no event.
    /// </summary>
    protected override void FireCompareItems(ShellItem other, string formatId, int propertyId, int options, bool[] handled, int[] result) {
      handled[0] = false;

      string otherId = null;
      CShellSimpleFolder sf = other as CShellSimpleFolder;
      if (sf != null) {
        otherId = sf.UserProvidedId;
      } else {
        CShellSimpleItem si = other as CShellSimpleItem;
        if (si != null) {
          otherId = si.UserProvidedId;
        }
      }

      if (otherId == null) {
        return;
      }

      _owner.FireCompareItems(_userProvidedId, otherId, formatId, propertyId, options, handled, result);
    }

    /// <summary>
    /// Forwards any non-empty verb other than edit to the owner's invoke event and always returns
    /// false.
    /// </summary>
    protected internal override bool MapContextMenuCommandEx(ShellFolder folder, IntPtr hwndOwner, string command, IReadOnlyList<ShellItemIdList> pidls, IReadOnlyList<ShellItem> items, ref int inputId) {
      if (!string.IsNullOrEmpty(command) && !command.Equals("edit", StringComparison.InvariantCultureIgnoreCase)) {
        lock (_owner._selectedItemsLock) {
          // The shared selection list is rebuilt when it was made for a different PIDL list
          // (compared by reference), so owner calls during the event see the current selection.
          if (_owner._selectedItems == null || _owner._selectedItems.SourcePIDLs != pidls) {
            _owner._selectedItems = new CShellFolderSelectedItemList(_owner, pidls.Count);
            _owner._selectedItems.SourcePIDLs = pidls;
          }

          _owner.FireInvokeMenu(command, this.UserProvidedId);
        }
      }

      return false;
    }

    protected internal override void OnMergingContextMenu(object sender, MergingContextMenuEventArgs e) {
      base.OnMergingContextMenu(sender, e);
      int[] result = new int[1];

      bool[] showNewMenu = new bool[1];
      showNewMenu[0] = false;
      // Verbs of both menus are joined, each followed by a newline and with submenu verbs after
      // their parent, into one string passed to the owner.
      string existingMenuVerbs = this.BuildMenuVerbList(e.ExistingMenu);
      string appendingMenuVerbs = this.BuildMenuVerbList(e.AppendMenu);
      string menuVerbs = existingMenuVerbs + appendingMenuVerbs;

      // The New menu starts shown only when this folder has a file-system path; the top-merge
      // handler may change the value through showNewMenu.
      _showNewMenu = !string.IsNullOrEmpty(this.FileSystemPath);
      showNewMenu[0] = _showNewMenu;

      // The task carries this folder and both menus, so AddMenuItem and RemoveMenuItem can edit
      // them while the merge event runs; it is removed in finally even when the handler or the
      // result check throws.
      CShellFolderTasks taskList = _owner._server.ShellTaskList;

      CShellListMenuItemsTask searchObj;
      lock (taskList) {
        searchObj = taskList.AddListMenuItemsTask();
      }

      try {
        searchObj.Folder = this;
        searchObj.ExistingMenu = e.ExistingMenu;
        searchObj.AppendMenu = e.AppendMenu;

        lock (_owner._selectedItemsLock) {
          if (_owner._selectedItems == null || _owner._selectedItems.SourcePIDLs != e.PIDLs) {
            _owner._selectedItems = new CShellFolderSelectedItemList(_owner, e.PIDLs.Count);
            _owner._selectedItems.SourcePIDLs = e.PIDLs;
          }


          // Only the top merge passes showNewMenu, so the flag can change only during that merge.
          switch (e.MergeType) {
            case ShellMenuMergeType.ContextMenuTop:
              _owner.FireMergeMenuTop(searchObj.Id, this.UserProvidedId, menuVerbs, (int)e.Options, showNewMenu, result);
              break;
            case ShellMenuMergeType.ContextMenuBottom:
              _owner.FireMergeMenuBottom(searchObj.Id, this.UserProvidedId, menuVerbs, (int)e.Options, result);
              break;
            default:
              _owner.FireMergeMenu(searchObj.Id, this.UserProvidedId, menuVerbs, (int)e.Options, result);
              break;
          }
        }

        // The result code is checked after the selection lock is released, but still before the
        // task is removed.
        CShellFolderServer.ValidateResultCode(result[0]);
      } finally {
        lock (taskList) {
          taskList.Remove(searchObj.Id);
        }
      }

      // Example: a virtual folder starts with false; if the top handler sets showNewMenu[0] to
      // true, the New menu is merged in; if it leaves it false, items with the NewFolder verb are
      // removed from the appended menu.
      _showNewMenu = showNewMenu[0];
      if (e.MergeType == ShellMenuMergeType.ContextMenuTop) {
        if (!_showNewMenu) {
          e.AppendMenu.RemoveIdsWhere(e.ExistingMenu.AllItems, delegate(ShellMenuItem i) {
            return Conversions.EqualsIgnoreCase(i.Verb, "NewFolder", false);
          });
        } else if (string.IsNullOrEmpty(this.FileSystemPath) && _showNewMenu) {
          e.AppendMenu.MergeNewMenu();
        }

        // Only the top merge routes clicks on appended items to OnShellMenuItemInvoke.
        e.AppendMenu.AddInvokeItemHandler(this.OnShellMenuItemInvoke);
      }
    }


    /// <summary>
    /// Keys the item by its user id; items that are neither a simple folder nor a simple item, or
    /// whose id is empty, are not added, and an entry with the same id is overwritten.
    /// </summary>
    internal void AddToChildren(ShellItem item) {
      string itemId;
      if (item is CShellSimpleFolder) {
        itemId = ((CShellSimpleFolder)item).UserProvidedId;
      } else if (item is CShellSimpleItem) {
        itemId = ((CShellSimpleItem)item).UserProvidedId;
      } else {
        itemId = "";
      }


      if (!string.IsNullOrEmpty(itemId) && item != null) {
        _children[itemId] = item;
      }
    }

    /// <summary>
    /// Raises the owner's invoke event with the clicked item's verb, or with the event's own verb
    /// when no menu item is attached, after the selection list is refreshed for these PIDLs.
    /// </summary>
    void OnShellMenuItemInvoke(object sender, ShellMenuInvokeEventArgs/*!*/ e) {
      lock (_owner._selectedItemsLock) {
        if (_owner._selectedItems == null || _owner._selectedItems.SourcePIDLs != e.PIDLs) {
          _owner._selectedItems = new CShellFolderSelectedItemList(_owner, e.PIDLs.Count);
          _owner._selectedItems.SourcePIDLs = e.PIDLs;
        }

        if (e.MenuItem != null) {
          _owner.FireInvokeMenu(e.MenuItem.Verb, this.UserProvidedId);
        } else {
          _owner.FireInvokeMenu(e.Verb, this.UserProvidedId);
        }
      }
    }

    /// <summary>
    /// Supplies name, default width and view flags for a property key registered in the server's
    /// custom-column table; keys that are not found leave the event arguments untouched.
    /// </summary>
    protected internal override void OnGetDynamicColumnDetailsEvent(object sender, GetDynamicColumnDetailsEventArgs/*!*/ e) {
      CShellColumnInfo customColumnInfo = null;
      if (_owner._server._customColumns.TryGetValue(e.PropertyKey, out customColumnInfo) && customColumnInfo != null) {
        e.Name = customColumnInfo.Name;
        e.DefaultWidth = customColumnInfo.DefaultWidth;
        e.Flags = (PROPDESC_VIEW_FLAGS)customColumnInfo.Flags;
      }
    }

    /// <summary>
    /// Returns the first icon column whose UI property matches the GUID string and property id, or
    /// null when the string does not parse as a GUID or nothing matches.
    /// </summary>
    internal CShellIconColumn FindIconColumnByUIID(string formatGUID, int propertyId) {
      Guid formatId;
      if (!Guid.TryParse(formatGUID, out formatId)) {
        return null;
      }

      foreach (CShellIconColumn ic in _iconColumns) {
        PropertyKey pk = ic.IconUIProperty.PropertyKey;
        if (pk.FormatId.Equals(formatId) && pk.Id == propertyId) {
          return ic;
        }
      }

      return null;
    }

    /// <summary>
    /// Searches only the given level, with an ordinal, case-sensitive verb match; the caller passes
    /// a non-empty verb.
    /// </summary>
    ShellMenuItem FindMenuItemInList(ShellMenuItemList/*!*/ items, string verb) {
      for (int i = 0, cnt = items.Count; i < cnt; i++) {
        if (verb.Equals(items[i].Verb)) {
          return items[i];
        }
      }

      return null;
    }

    /// <summary>
    /// Adds to the submenu of a top-level appended item when parentVerb names one, otherwise to the
    /// top level of the appended menu.
    /// </summary>
    internal void AddMenuItem(CShellListMenuItemsTask searchTask, string verb, string parentVerb, string caption, bool defaultItem, bool enabled) {
      ShellMenuItemList itemList = null;
      if (!string.IsNullOrEmpty(parentVerb)) {
        ShellMenuItem parent = this.FindMenuItemInList(searchTask.AppendMenu.Items, parentVerb);
        if (parent != null) {
          itemList = parent.Items;
        }
      }
      if (itemList == null) {
        itemList = searchTask.AppendMenu.Items;
      }

      ShellMenuItem item;
      // Example: an empty verb with caption "-" gives a separator, verb "sendto" in any case with
      // caption "->" gives a Send To item, and anything else is a normal item, grayed when enabled
      // is false.
      if (string.IsNullOrEmpty(verb) && caption.Equals("-")) {
        item = new ShellMenuSeparatorItem();
      } else if (Conversions.EqualsIgnoreCase(verb, "SendTo", false) && caption.Equals("->")) {
        item = new ShellMenuSendToItem();
      } else {
        item = new ShellMenuItem(searchTask.AppendMenu, caption);
        item.IsGrayed = !enabled;
        item.IsDefault = defaultItem;
        item.Verb = verb;
      }

      itemList.Add(item);
    }

    /// <summary>
    /// Removes items whose verb matches case-insensitively from both the existing and the appended
    /// menu of the task, passing each menu's AllItems to RemoveIdsWhere.
    /// </summary>
    internal void RemoveMenuItem(CShellListMenuItemsTask searchTask, string verb) {
      searchTask.ExistingMenu.RemoveIdsWhere(searchTask.ExistingMenu.AllItems, delegate(ShellMenuItem i) {
        return Conversions.EqualsIgnoreCase(i.Verb, verb, false);
      });

      searchTask.AppendMenu.RemoveIdsWhere(searchTask.AppendMenu.AllItems, delegate(ShellMenuItem i) {
        return Conversions.EqualsIgnoreCase(i.Verb, verb, false);
      });
    }

    /// <summary>
    /// Forgets a child by removing its id-to-PIDL entry, its cache entry, its PIDL-to-id entry and
    /// finally its _children entry; a null usersItemId means the id is taken from the item itself.
    /// </summary>
    internal void DropChildItem(ShellItem/*!*/ item, string usersItemId) {
      CShellFolderServer srv = _owner._server;

      ShellItemIdList itemIdList = item.IdList;
      if (usersItemId == null) {
        if (item is CShellSimpleFolder) {
          usersItemId = ((CShellSimpleFolder)item).UserProvidedId;
        } else if (item is CShellSimpleItem) {
          usersItemId = ((CShellSimpleItem)item).UserProvidedId;
        } else {
          // Other item types fall back to the PIDL map; an unmapped item gets an empty id, so the
          // entries removed by that id are the empty-key ones.
          lock (srv._mapsLock) {
            if (!srv._mapPIDLToId.TryGetValue(itemIdList, out usersItemId) || string.IsNullOrEmpty(usersItemId)) {
              usersItemId = "";
            }
          }
        }
      }

      lock (srv._mapsLock) {
        srv._mapIdToPIDL.Remove(usersItemId);
      }

      // When the given object cannot be removed from the cache, the cached object found by the
      // same id list is removed instead, covering a different instance for the same PIDL.
      if (!srv.RemoveItemFromCacheRecursively(item)) {
        ShellItem itemFound = srv.LookupItemInCache(itemIdList);
        if (itemFound != null) {
          srv.RemoveItemFromCacheRecursively(itemFound);
        }
      }

      if (itemIdList != null) {
        lock (srv._mapsLock) {
          srv._mapPIDLToId.Remove(itemIdList);
        }
      }

      _children.Remove(usersItemId);
    }

    /// <summary>
    /// Raises the owner's list event through a fresh list task whose Results are read afterwards;
    /// each non-null result becomes an item that is cached, mapped and given its properties, and
    /// constructing it also adds it to _children.
    /// </summary>
    private void PopulateChildren(int flags) {
      int[] result = new int[1];

      CShellFolderTasks tasks = _owner._server.ShellTaskList;

      CShellListShellItemsTask searchObj;
      lock (tasks) {
        searchObj = tasks.AddListShellItemsTask();
      }

      try {
        // The root folder sends an empty parent id.
        _owner.FireListItems(searchObj.Id, this is CShellRootFolder ? "" : _userProvidedId, flags, result);
        CShellFolderServer.ValidateResultCode(result[0]);

        foreach (CShellItemInfo child in searchObj.Results) {
          if (child != null) {
            ShellItem item = this.SearchResultToItem(child);
            _owner._server.AddItemToCache(item);
            this.UpdateIdMappings(item, child.Id);
            PickItemExtData(searchObj, child, item);
          }
        }

        // PickItemExtData set CurrentItem for each child; it is cleared once all children have
        // been processed.
        searchObj.CurrentItem = null;
      } finally {
        lock (tasks) {
          tasks.Remove(searchObj.Id);
        }
      }
    }

    /// <summary>
    /// Resolves a display name: first an exact, case-sensitive match among cached children, then
    /// the owner's id lookup. Result code 2 returns null without validation, and any other code
    /// goes to ValidateResultCode.
    /// </summary>
    protected override ShellItem GetItem(string displayName) {
      string invalidItemId = "INVALID ITEM ID THAT STAYS IF THE EVENT IS UNHANDLED";
      string[] usersItemId = new string[1];
      int[] result = new int[1];

      foreach (ShellItem child in _children.Values) {
        if (!string.IsNullOrEmpty(child.DisplayName) && child.DisplayName.Equals(displayName)) {
          return child;
        }
      }

      _owner.FireGetItemId(this is CShellRootFolder ? "" : _userProvidedId, displayName, usersItemId, result);
      if (result[0] != 2) {
        CShellFolderServer.ValidateResultCode(result[0]);
      } else {
        return null;
      }

      // A handler that leaves the id null or empty means no item.
      if (string.IsNullOrEmpty(usersItemId[0])) {
        return null;
      }

      if (usersItemId[0].Equals(invalidItemId)) {
        _owner._server.ReportErrorAndThrow(87, "Item Id may not be empty");
      }

      // GetItemInfo loads the item and also caches and maps it.
      return GetItemInfo(usersItemId[0]);
    }

    /// <summary>
    /// Matches cached children by id equality first; otherwise takes the string key, either
    /// directly or decoded from the raw id data, and loads the item with GetItemInfo. Ids without a
    /// string key give null.
    /// </summary>
    public override ShellItem GetItem(ShellItemId id) {
      if (id == null) {
        throw new ArgumentNullException("id");
      }

      foreach (ShellItem child in _children.Values) {
        if (child.Id.Equals(id)) {
          return child;
        }
      }


      string itemId;
      if (id is StringKeyShellItemId) {
        itemId = ((StringKeyShellItemId)id).Value;
      } else {
        itemId = (KeyShellItemId.From(id?.Data, false) as StringKeyShellItemId)?.Value;
      }

      if (string.IsNullOrEmpty(itemId)) {
        return null;
      }

      return GetItemInfo(itemId);
    }


    /// <summary>
    /// Filters _children by the SHCONTF flags: folders need FOLDERS and other items NONFOLDERS;
    /// hidden non-system items also need INCLUDEHIDDEN, and items both hidden and system need
    /// INCLUDESUPERHIDDEN. Example: with FOLDERS|NONFOLDERS, a hidden non-system file is left out,
    /// while a system-only file is kept.
    /// </summary>
    protected void FillListWithChildren(List<ShellItem> list, SHCONTF options) {
      bool rightAttributes = false;

      foreach (ShellItem child in _children.Values) {
        rightAttributes = false;

        if (child.IsFolder) {
          rightAttributes = options.HasFlag(SHCONTF.SHCONTF_FOLDERS);
        } else {
          rightAttributes = options.HasFlag(SHCONTF.SHCONTF_NONFOLDERS);
        }

        if (child.IsHidden && !child.IsSystem) {
          rightAttributes &= options.HasFlag(SHCONTF.SHCONTF_INCLUDEHIDDEN);
        }

        if (child.IsSystem && child.IsHidden) {
          rightAttributes &= options.HasFlag(SHCONTF.SHCONTF_INCLUDESUPERHIDDEN);
        }

        if (rightAttributes) {
          list.Add(child);
        }
      }
    }

    /// <summary>
    /// Returns a lazy sequence; nothing is listed until its enumerator's first MoveNext.
    /// </summary>
    public override IEnumerable<ShellItem> EnumItems(SHCONTF options) {
      return new FolderContentsEnumerable(this, options);
    }

    /// <summary>
    /// Builds its list once, on the first MoveNext, and then walks it by index.
    /// </summary>
    class FolderContentsEnumerator : IEnumerator<ShellItem> {
      internal CShellSimpleFolder _folder;
      internal List<ShellItem> _list;
      internal SHCONTF _options;

      /// <summary>
      /// -1 means before the first item; Current returns null for any index outside 0..Count-1.
      /// </summary>
      int _currentIdx = -1;
      bool initialized;

      internal FolderContentsEnumerator(CShellSimpleFolder folder, SHCONTF options) {
        _folder = folder;
        _list = new List<ShellItem>();
        _options = options;
      }

      internal ShellItem GetCurrent() {
        if (_list == null) {
          throw new ObjectDisposedException("FolderContentsEnumerator");
        }

        if ((_currentIdx >= 0) && (_currentIdx < _list.Count)) {
          return _list[_currentIdx];
        } else {
          return null;
        }
      }

      ShellItem IEnumerator<ShellItem>.Current {
        get { return GetCurrent(); }
      }

      object IEnumerator.Current {
        get { return GetCurrent(); }
      }

      /// <summary>
      /// After Dispose, MoveNext and Current throw ObjectDisposedException.
      /// </summary>
      void IDisposable.Dispose() {
        _folder = null;
        _list = null;
      }

      bool IEnumerator.MoveNext() {
        if (_list == null) {
          throw new ObjectDisposedException("FolderContentsEnumerator");
        }

        if (!initialized) {
          // When the shell only checks whether children exist, nothing is refreshed and the list
          // stays empty, so this and every later MoveNext return false.
          if (!_options.HasFlag(SHCONTF.SHCONTF_CHECKING_FOR_CHILDREN)) {
            // Children are copied first because DropChildItem removes entries from _children,
            // which cannot change while it is being enumerated.
            List<ShellItem> toDrop = new List<ShellItem>();

            // The folder object is the same lock OnDeleteItem takes around DropChildItem, so drop,
            // repopulate and filter run as one step against other holders of that lock.
            lock (_folder) {
              foreach (ShellItem child in _folder._children.Values) {
                toDrop.Add(child);
              }
              foreach (ShellItem item in toDrop) {
                _folder.DropChildItem(item, null);
              }

              toDrop.Clear();

              // Only the option bits inside the constant mask are passed to the owner's list
              // event.
              _folder.PopulateChildren((int)_options & 65760);

              _folder.FillListWithChildren(_list, _options);
            }
          }
          initialized = true;
        }

        _currentIdx += 1;
        return (_currentIdx < _list.Count);
      }

      /// <summary>
      /// Rewinds without rebuilding the list.
      /// </summary>
      void IEnumerator.Reset() {
        _currentIdx = -1;
      }
    }

    /// <summary>
    /// Every GetEnumerator call on one instance returns the same cached enumerator, so the folder
    /// is listed at most once per enumerable.
    /// </summary>
    class FolderContentsEnumerable : IEnumerable<ShellItem> {
      private IEnumerator<ShellItem> _enum;
      internal CShellSimpleFolder _folder;
      internal SHCONTF _options;

      internal FolderContentsEnumerable(CShellSimpleFolder folder, SHCONTF options) {
        _folder = folder;
        _options = options;
      }

      public IEnumerator<ShellItem> GetEnumerator() {
        if (_enum == null) {
          _enum = new FolderContentsEnumerator(_folder, _options);
        }

        return _enum;
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        if (_enum == null) {
          _enum = new FolderContentsEnumerator(_folder, _options);
        }

        return _enum;
      }
    }


    /// <summary>
    /// Records a two-way mapping between the user id and an id list made of this folder's id list
    /// plus a string key for that id; existing entries for the same id or id list are overwritten.
    /// </summary>
    void UpdateIdMappings(ShellItem item, string userId) {
      CShellFolderServer srv = _owner._server;

      ShellItemIdList itemID = new ShellItemIdList(this.IdList, new StringKeyShellItemId(userId));
      lock (srv._mapsLock) {
        srv._mapIdToPIDL[userId] = itemID;
        srv._mapPIDLToId[itemID] = userId;
      }
    }

    /// <summary>
    /// Reports the limit set from the owner's name limits, or 0.
    /// </summary>
    protected internal override void OnGetNameMaxLengthEvent(object sender, GetNameMaxLengthEventArgs/*!*/ e) {
      e.MaxLength = _maxNameLength;
    }

    /// <summary>
    /// Reports the character sets used by the shell to check new names.
    /// </summary>
    protected internal override void OnGetNameValidCharactersEvent(object sender, GetNameValidCharactersEventArgs/*!*/ e) {
      e.ValidCharacters = _charactersAllowed;
      e.InvalidCharacters = _charactersDisallowed;
    }

    /// <summary>
    /// Returns a bar when the owner supplies a GUID that parses and a non-empty message. Otherwise
    /// each bar stored on the server for this id is executed, bars with empty messages are removed
    /// from the server, and null is returned.
    /// </summary>
    protected internal override InformationBar GetInformationBar() {
      string[] strGuid = new string[] { string.Empty };
      string[] strMsg = new string[] { string.Empty };
      InformationBar bar = null;

      _owner.FireGetInfoBar(_userProvidedId, strGuid, strMsg);
      Guid guid;
      if (!string.IsNullOrEmpty(strGuid[0]) && !string.IsNullOrEmpty(strMsg[0]) && Guid.TryParse(strGuid[0], out guid)) {
        bar = new InformationBar();
        bar.Guid = guid;
        bar.Message = strMsg[0];
      } else {
        foreach (InformationBar hostBar in _owner._server.GetInformationBars(_userProvidedId)) {
          this.ExecuteInformationBarAction(hostBar.Guid, hostBar.Message);

          if (string.IsNullOrEmpty(hostBar.Message)) {
            _owner._server.RemoveInformationBar(_userProvidedId, hostBar.Guid);
          }
        }
      }

      return bar;
    }

    /// <summary>
    /// Only simple folders or items with a non-empty id are renamed; other items are ignored. After
    /// the owner event succeeds, the shell gets a rename notification with the item's id list as
    /// the old entry and a clone of it as the new one.
    /// </summary>
    void OnRenameItem(ShellOperationEventArgs/*!*/ e) {
      string itemId;
      if (e.Item is CShellSimpleFolder) {
        itemId = ((CShellSimpleFolder)e.Item).UserProvidedId;
      } else if (e.Item is CShellSimpleItem) {
        itemId = ((CShellSimpleItem)e.Item).UserProvidedId;
      } else {
        itemId = "";
      }

      if (!string.IsNullOrEmpty(itemId)) {
        int[] result = new int[1];
        _owner.FireRenameItem(itemId, e.NewName, result);
        CShellFolderServer.ValidateResultCode(result[0]);

        ShellUtilities.ChangeNotify(e.Item.IsFolder ? WindowsShell.SHCNE.SHCNE_RENAMEFOLDER : WindowsShell.SHCNE.SHCNE_RENAMEITEM, WindowsShell.SHCNF.SHCNF_IDLIST, e.Item.IdList, e.Item.IdList.Clone());
      }
    }

    /// <summary>
    /// Resolves the user id from the item or the PIDL map, raises the owner's delete event, and
    /// drops the child in finally, so it leaves the caches even when the result check throws. Items
    /// without an id only lose their PIDL map entry.
    /// </summary>
    void OnDeleteItem(ShellOperationEventArgs/*!*/ e, bool toRecycleBin) {
      CShellFolderServer srv = _owner._server;

      string itemId;
      var keyID = e.Item.IdList;
      if (e.Item is CShellSimpleFolder) {
        itemId = ((CShellSimpleFolder)e.Item).UserProvidedId;
      } else if (e.Item is CShellSimpleItem) {
        itemId = ((CShellSimpleItem)e.Item).UserProvidedId;
      } else {
        var last = keyID.Last;
        if (last is StringKeyShellItemId) {
          itemId = ((StringKeyShellItemId)last).Value;
        } else {
          itemId = "";
        }

        // For other item types the PIDL map value decides the id; when the lookup fails or is
        // empty, the id becomes empty.
        lock (srv._mapsLock) {
          if (!srv._mapPIDLToId.TryGetValue(e.Item.IdList, out itemId) || string.IsNullOrEmpty(itemId)) {
            itemId = "";
          }
        }
      }

      if (!string.IsNullOrEmpty(itemId)) {
        try {
          int[] result = new int[1];
          _owner.FireDeleteItem(itemId, toRecycleBin, result);
          CShellFolderServer.ValidateResultCode(result[0]);
        } finally {
          // Uses the same folder lock as the enumerator, so a delete cannot interleave with drop
          // and repopulate.
          lock (this) {
            this.DropChildItem(e.Item, itemId);
          }
        }
      } else {
        // remove entries from map for efficiency
        if (e.Item.IdList != null) {
          lock (srv._mapsLock) {
            srv._mapPIDLToId.Remove(e.Item.IdList);
          }
        }
      }
    }

    /// <summary>
    /// Resolves the moved item's id and the destination parent's id from the item or the PIDL map,
    /// then raises the owner's move event.
    /// </summary>
    void OnMoveItem(ShellOperationEventArgs/*!*/ e) {
      CShellFolderServer srv = _owner._server;

      string itemId;
      ShellItemIdList itemIDList = e.Item.IdList;
      if (e.Item is CShellSimpleFolder) {
        itemId = ((CShellSimpleFolder)e.Item).UserProvidedId;
      } else if (e.Item is CShellSimpleItem) {
        itemId = ((CShellSimpleItem)e.Item).UserProvidedId;
      } else {
        lock (srv._mapsLock) {
          if (!srv._mapPIDLToId.TryGetValue(itemIDList, out itemId) || string.IsNullOrEmpty(itemId)) {
            itemId = "";
          }
        }
      }


      string parentUserId = null;
      ShellItemIdList parentIdList = e.ParentIdList;
      ShellItem parentItem = e.ParentIdList == null ? null : srv.FindItemByPIDL(e.ParentIdList);
      if (parentItem is CShellSimpleFolder) {
        parentUserId = ((CShellSimpleFolder)parentItem).UserProvidedId;
      } else if (parentItem is CShellSimpleItem) {
        parentUserId = parentItem != null ? ((CShellSimpleItem)parentItem).UserProvidedId : "";
      } else {
        lock (srv._mapsLock) {
          if (parentIdList == null || !srv._mapPIDLToId.TryGetValue(parentIdList, out parentUserId) || string.IsNullOrEmpty(parentUserId)) {
            parentUserId = "";
          }
        }
      }

      byte[] parentPIDLData = null;
      // Example: moving into a folder that is not one of these simple folders leaves parentUserId
      // empty, so the destination's raw id-list bytes are passed instead.
      if (string.IsNullOrEmpty(parentUserId) && e.ParentIdList != null) {
        //  parent is not provided by string id, so we rely on the parent idlist signal about the new parent
        parentPIDLData = e.ParentIdList.Data;
      }

      if (!string.IsNullOrEmpty(itemId)) {
        int[] result = new int[1];

        string destParentPath;
        StringBuilder shellPathBuilder = new StringBuilder(261);
        // The destination's file-system path is sent when SHGetPathFromIDListW resolves the
        // non-empty id list, otherwise an empty string.
        if (e.ParentIdList != null && e.ParentIdList.Count > 0 && CShellBase.SHGetPathFromIDListW(e.ParentIdList.Data, shellPathBuilder)) {
          destParentPath = shellPathBuilder.ToString();
        } else {
          destParentPath = "";
        }

        _owner.FireMoveItem(itemId, parentUserId, destParentPath, parentPIDLData, result);
        CShellFolderServer.ValidateResultCode(result[0]);

        // With a destination id list, the old map entries are removed and the item gets a new id
        // list made of the parent's list plus its string key, returned through e.NewIdList and
        // recorded in both maps.
        if (parentIdList != null) {
          try {
            lock (srv._mapsLock) {
              // remove entries from map for efficiency
              if (!string.IsNullOrEmpty(itemId)) {
                srv._mapIdToPIDL.Remove(itemId);
              }

              if (itemIDList != null) {
                srv._mapPIDLToId.Remove(itemIDList);
              }
            }
          } catch { }

          ShellItemIdList parentalItem = new ShellItemIdList(parentIdList, new StringKeyShellItemId(itemId));
          e.NewIdList = parentalItem;
          if (!string.IsNullOrEmpty(itemId)) {
            lock (srv._mapsLock) {
              srv._mapIdToPIDL[itemId] = parentalItem;
              srv._mapPIDLToId[parentalItem] = itemId;
            }
          }
        }
      }
    }

    /// <summary>
    /// Dispatches shell operations; any operation not listed simply ends with HResult 0. Core
    /// exceptions with code 2 or 87 become fixed HRESULT values, other codes take the exception's
    /// HResult, and other exception types are not caught here.
    /// </summary>
    protected internal override void OnOperate(ShellOperationEventArgs/*!*/ e) {
      try {
        switch (e.Operation) {
          case ShellOperation.MoveItem:
            OnMoveItem(e);
            break;
          case ShellOperation.RecycleItem:
            OnDeleteItem(e, true);
            break;
          case ShellOperation.SetNameOf:
          case ShellOperation.RenameItem:
            OnRenameItem(e);
            break;
          case ShellOperation.RemoveItem:
            OnDeleteItem(e, false);
            break;
        }

        e.HResult = 0;
      } catch (ZenteVanCoreException ex) {
        int hr;
        switch (ex.Code) {
          case 2:
            hr = unchecked((int)0x80070002);
            break;
          case 87:
            hr = unchecked((int)0x80070057);
            break;
          default:
            hr = ex.HResult;
            break;
        }
        e.HResult = hr;
      }
    }

    /// <summary>
    /// Info-tip keys go to the owner first, and an empty answer falls through to the base lookup.
    /// </summary>
    public override bool TryGetPropertyValue(PropertyKey key, out object value) {
      if (key.Equals(WindowsPropertySystem.System.InfoTipText) || key.Equals(WindowsPropertySystem.System.PropList.InfoTip)) {
        string[] tipText = new string[1];
        tipText[0] = "";

        _owner.FireGetInfoTip(this.UserProvidedId, tipText);
        if (!string.IsNullOrEmpty(tipText[0])) {
          value = tipText[0];
          return true;
        }
      }


      bool result = base.TryGetPropertyValue(key, out value);

      // For folders backed by a path, when the base has no value, the listed PropertyStore keys
      // are all answered with FileSystemPath.
      if (!result && _isFileSystemFolder) {
        if (key == PropertyStore.TransferMediumItem
            || key == PropertyStore.IdentityName
            || key == PropertyStore.PreviewItem
            || key == PropertyStore.CurrentItem
            || key == PropertyStore.DelegateItem
            || key == PropertyStore.DisplayItem
            || key == PropertyStore.Moniker) {
          value = this.FileSystemPath;
          return true;
        }
      }

      return result;
    }

    /// <summary>
    /// Looks up the icon column on the parent folder and stores, under its UI property, an
    /// in-memory store that names the source property as status icon, sets display flag 2 and holds
    /// the value. A missing column raises error 87; a parent that is not a simple folder makes the
    /// call do nothing.
    /// </summary>
    internal void SetIconPropertyValue(string formatGUID, int propertyId, long value) {
      if (this.Parent is CShellSimpleFolder) {
        CShellIconColumn iconColumnInfo = ((CShellSimpleFolder)Parent).FindIconColumnByUIID(formatGUID, propertyId);
        if (iconColumnInfo != null) {
          MemoryPropertyStore iconData = new MemoryPropertyStore();
          iconData.SetValue(WindowsPropertySystem.System.PropList.StatusIcons, "prop:" + iconColumnInfo.IconSourceProperty.CanonicalName);
          iconData.SetValue(WindowsPropertySystem.System.PropList.StatusIconsDisplayFlag, (uint)2);
          iconData.SetValue(iconColumnInfo.IconSourceProperty, value);

          this.SetPropertyValue(iconColumnInfo.IconUIProperty, iconData);
        } else {
          _owner._server.ReportErrorAndThrow(87, string.Format("Property with FormatGUID='{0}' and PropertyId={1} has not been found", formatGUID, propertyId));
        }
      }
    }

    internal string UserProvidedId {
      get {
        return _userProvidedId;
      }
      set {
        _userProvidedId = value;
      }
    }

    /// <summary>
    /// Replaces the whole attribute set, including attributes a constructor added.
    /// </summary>
    internal void SetAttributes(SFGAO attributes) {
      this.Attributes = attributes;
    }

    internal void SetFileSystemPath(string path) {
      this.FileSystemPath = path;
    }

    internal void SetThumbnail(ShellThumbnail value) {
      this.Thumbnail = value;
    }

    /// <summary>
    /// Builds the concrete shell object from one result; each constructor registers it in this
    /// folder's _children and makes it backed by a path when FileSystemPath is non-empty.
    /// </summary>
    internal ShellItem SearchResultToItem(CShellItemInfo/*!*/ searchResult) {
      ShellItem item;
      bool hasFileSystemPath = !string.IsNullOrEmpty(searchResult.FileSystemPath);

      ShellThumbnail thumb = null;
      if (!string.IsNullOrEmpty(searchResult.IconPath)) {
        string ext = Path.GetExtension(searchResult.IconPath).ToLowerInvariant();
        // Example: IconPath "a.PNG" with index 0 becomes an image thumbnail, while "a.dll" with
        // index 3 becomes an indexed icon; a .png with a non-zero index is also treated as an
        // indexed icon.
        if (searchResult.IconIndex == 0 && (ext.Equals(".jpg") || ext.Equals(".png") || ext.Equals(".bmp"))) {
          thumb = new ShellThumbnail(searchResult.IconPath);
        } else {
          thumb = new ShellThumbnail(searchResult.IconPath, searchResult.IconIndex);
        }
      }

      // This attribute bit decides between a folder and a plain item.
      bool ismag = (searchResult.Attributes & 0x20000000) != 0;
      if (ismag) {
        CShellSimpleFolder fldItem;
        if (hasFileSystemPath) {
          fldItem = new CShellSimpleFolder(_owner, this, searchResult.Id, searchResult.FileSystemPath);
        } else {
          fldItem = new CShellSimpleFolder(_owner, this, searchResult.Id);
        }
        item = fldItem;

        if (thumb != null) {
          fldItem.Thumbnail = thumb;
        }

        // Name limits come from the result's fields as they are now; PickItemExtData later sets
        // both the result and the folder from the owner's answer.
        fldItem._maxNameLength = searchResult.MaxNameLength;
        fldItem._charactersAllowed = searchResult.CharactersAllowed;
        fldItem._charactersDisallowed = searchResult.CharactersDisallowed;
      } else {
        CShellSimpleItem shlItem;
        if (hasFileSystemPath) {
          shlItem = new CShellSimpleItem(_owner, this, searchResult.Id, searchResult.FileSystemPath);
        } else {
          shlItem = new CShellSimpleItem(_owner, this, searchResult.Id);
        }
        item = shlItem;

        if (thumb != null) {
          shlItem.SetThumbnail(thumb);
        }

        // Item type comes from the display name's extension and content name from the display
        // name.
        shlItem.SetItemType(IOUtilities.PathGetExtension(searchResult.DisplayName));
        shlItem.SetContentName(searchResult.DisplayName);

        // A size is stored only for items not backed by a path and only when it is not negative;
        // GetItemInfo uses -1 when no size is given.
        if (!hasFileSystemPath && searchResult.Size >= 0) {
          shlItem.SetPropertyValue(WindowsPropertySystem.System.Size, searchResult.Size);
        }
      }
      item.DisplayName = searchResult.DisplayName;
      // The full attribute value from the result is stored in the SFGAOFlags property.
      item.SetPropertyValue(WindowsPropertySystem.System.SFGAOFlags, (SFGAO)(int)searchResult.Attributes);
      return item;
    }

    /// <summary>
    /// Returns the item for the first result whose id equals lookupItemId and stores it on that
    /// result; an exception during the scan makes it return null.
    /// </summary>
    internal ShellItem ProcessSearchResult(CShellListShellItemsTask/*!*/ SearchObj, string/*!*/ lookupItemId) {
      if (SearchObj == null || lookupItemId == null) {
        return null;
      }

      try {
        int numResults = SearchObj.Results.Count;
        if (numResults == 0) {
          return null;
        }

        for (int i = 0; i < numResults; i++) {
          CShellItemInfo res = SearchObj.Results[i];
          if (res != null) {
            if (lookupItemId.Equals(res.Id)) {
              res.Item = SearchResultToItem(res);
              return res.Item;
            }
          }
        }
      } catch {
      }

      return null;
    }

    /// <summary>
    /// Asks the owner for one item. Result 0 means found, 2 means not found and skips validation,
    /// and other codes go to ValidateResultCode; a found item is built, mapped, cached and given
    /// its properties like a listed child.
    /// </summary>
    ShellItem GetItemInfo(string/*!*/ itemId) {
      if (string.IsNullOrEmpty(itemId)) {
        return null;
      }

      int[] result = new int[1];
      CShellFolderTasks tasks = _owner._server.ShellTaskList;
      CShellListShellItemsTask searchObj;
      lock (tasks) {
        searchObj = tasks.AddListShellItemsTask();
      }

      CShellItemInfo child = new CShellItemInfo();
      // These default attributes are offered to the handler through the attributes array, which it
      // may change.
      child.Attributes = 0x0040004C;
      try {
        long[] attributes = new long[] { child.Attributes };
        int[] icon = new int[1];
        long[] size = new long[] { -1 };
        string[] displayName = new string[1];
        string[] filePath = new string[1];
        string[] iconFile = new string[1];

        _owner.FireGetItemInfo(itemId, attributes, size, displayName, filePath, iconFile, icon, result);
        bool foundItem = result[0] == 0;
        if (foundItem) {
          child.Attributes = attributes[0];
          child.DisplayName = displayName[0];
          child.FileSystemPath = filePath[0];
          child.IconPath = iconFile[0];
          child.IconIndex = icon[0];
          child.Id = itemId;
          child.Size = size[0];
        }

        if (result[0] != 2) {
          CShellFolderServer.ValidateResultCode(result[0]);
        }

        if (foundItem) {
          ShellItem item = SearchResultToItem(child);
          UpdateIdMappings(item, itemId);
          _owner._server.AddItemToCache(item);
          PickItemExtData(searchObj, child, item);
          return item;
        } else {
          return null;
        }
      } finally {
        lock (tasks) {
          tasks.Remove(searchObj.Id);
        }
      }
    }

    /// <summary>
    /// Exposes the item as the task's CurrentItem while the owner's property event runs, so owner
    /// calls made through the task id can find it.
    /// </summary>
    void PickItemExtData(CShellListShellItemsTask searchObj, CShellItemInfo searchRes, ShellItem item) {
      int[] result = new int[1];
      searchObj.CurrentItem = item;

      _owner.FireGetProperties(searchObj.Id, searchRes.Id, result);
      CShellFolderServer.ValidateResultCode(result[0]);

      // Only folders are asked for columns and name limits.
      if ((searchRes.Attributes & 0x20000000) != 0) {
        _owner.FireGetColumns(searchObj.Id, searchRes.Id, result);
        CShellFolderServer.ValidateResultCode(result[0]);

        int[] maxNameLength = new int[1];
        string[] charsAllowed = new string[1];
        charsAllowed[0] = "";
        string[] charsDisallowed = new string[1];
        // The disallowed set is pre-filled as a default the handler may keep; the allowed set
        // starts empty, and an empty answer is stored as null.
        charsDisallowed[0] = @"/:*?""<>|";

        // The maximum length stays 0 when the handler does not set it.
        _owner.FireGetNameLimits(searchRes.Id, maxNameLength, charsAllowed, charsDisallowed);

        searchRes.MaxNameLength = maxNameLength[0];
        if (string.IsNullOrEmpty(charsAllowed[0])) {
          searchRes.CharactersAllowed = null;
        } else {
          searchRes.CharactersAllowed = charsAllowed[0];
        }

        searchRes.CharactersDisallowed = charsDisallowed[0];

        CShellSimpleFolder fld = item as CShellSimpleFolder;
        if (fld != null) {
          fld._maxNameLength = searchRes.MaxNameLength;
          fld._charactersAllowed = searchRes.CharactersAllowed;
          fld._charactersDisallowed = searchRes.CharactersDisallowed;
        }
      }
    }


    /// <summary>
    /// Appends each subitem's verb and a newline, then recurses into its own subitems, so verbs
    /// appear depth-first; a null verb leaves only its newline.
    /// </summary>
    void AppendSubitemsVerbs(ShellMenuItem menuItem, StringBuilder builder) {
      for (int i = menuItem.Items.Count, j = 0; j < i; j++) {
        builder.Append(menuItem.Items[j].Verb);
        builder.Append('\n');

        if (menuItem.Items[j].Items.Count > 0) {
          AppendSubitemsVerbs(menuItem.Items[j], builder);
        }
      }
    }

    /// <summary>
    /// Example: top items Open, with submenu item Print, and Delete give "Open\nPrint\nDelete\n".
    /// </summary>
    string BuildMenuVerbList(ShellMenu existingMenu) {
      StringBuilder verbs = new StringBuilder();
      for (int i = existingMenu.Items.Count, j = 0; j < i; j++) {
        verbs.Append(existingMenu.Items[j].Verb);
        verbs.Append('\n');

        if (existingMenu.Items[j].Items.Count > 0) {
          AppendSubitemsVerbs(existingMenu.Items[j], verbs);
        }
      }

      return verbs.ToString();
    }


    /// <summary>
    /// Makes the base AddColumn callable from the constructors and from other classes in this
    /// assembly.
    /// </summary>
    internal void AddColumn(PropertyKey propertyKey, SHCOLSTATE flags) {
      base.AddColumn(propertyKey, flags);
    }

    /// <summary>
    /// Shows the UI property as a column on by default and records the column so children's
    /// SetIconPropertyValue can find it through this folder.
    /// </summary>
    internal void AddIconColumn(CShellIconColumn iconColumnInfo) {
      this.AddColumn(iconColumnInfo.IconUIProperty, SHCOLSTATE.SHCOLSTATE_ONBYDEFAULT);
      _iconColumns.Add(iconColumnInfo);
    }
  }
}
