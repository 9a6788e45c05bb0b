using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.WindowsShell
{
  /// <summary>
  /// Use this class to configure the options for invoking a menu item.
  /// </summary>
  public class MenuInvokeOptions
  {
    /// <summary>
    /// Class constructor.
    /// </summary>
    public MenuInvokeOptions()
    {
      // Defaults
      Show = SW.SW_SHOW;
    }

    /// <summary>
    /// Handle of the window that owns the invoked command to use.
    /// </summary>
    public virtual IntPtr Hwnd { get; set; }

    /// <summary>
    /// Icon handle to use.
    /// </summary>
    public virtual IntPtr IconHandle { get; set; }

    /// <summary>
    /// Parameters that are typically passed to an application when launching it, such as the name of the file to be opened.
    /// </summary>
    public virtual string? Parameters { get; set; }

    /// <summary>
    /// Working directory for the command to use.
    /// </summary>
    public virtual string? Directory { get; set; }

    /// <summary>
    /// A verb that specifies the action to be performed.
    /// </summary>
    public virtual string? Verb { get; set; }

    /// <summary>
    /// Identifier for the command, if it exists.
    /// </summary>
    public virtual int? VerbAsid { get; set; }

    /// <summary>
    /// Assign the hotkey of the command.
    /// </summary>
    public virtual int HotKey { get; set; }

    /// <summary>
    /// Show command to use for the launched application.
    /// </summary>
    public virtual SW Show { get; set; }

    /// <summary>
    /// An optional <see cref="CMIC_MASK"/> flags value that specifies how the invocation data is used and interpreted.
    /// </summary>
    public virtual CMIC_MASK Mask { get; set; }

    /// <summary>
    /// Position where the command is invoked, in screen coordinates.
    /// </summary>
    public virtual POINT? Point { get; set; }
  }

  /// <summary>
  /// Represents a MenuItem.
  /// </summary>
  public sealed class MenuItem : IDisposable
  {
    private IntPtr _bitmapHandle;
    internal readonly List<MenuItem> _items = new List<MenuItem>();

    internal MenuItem(Menu menu)
    {
      Menu = menu;
    }

    /// <summary>
    /// Gets the menu that owns this item.
    /// </summary>
    public Menu Menu { get; }

    /// <summary>
    /// Gets the items collection.
    /// </summary>
    public IReadOnlyList<MenuItem> Items
    {
      get
      {
        return this._items;
      }
    }

    /// <summary>
    /// Gets all items in the entire <see cref="Menu"/> hierarchy.
    /// </summary>
    public IEnumerable<MenuItem> AllItems
    {
      get
      {
        // Depth-first pre-order: each item is yielded before its own descendants, and the
        // recursion depth follows the menu nesting.
        foreach (MenuItem item in Items)
        {
          yield return item;
          foreach (MenuItem child in item.AllItems)
          {
            yield return child;
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the item id.
    /// </summary>
    public int Id { get; internal set; }

    /// <summary>
    /// Gets or sets the item index.
    /// </summary>
    public int Index { get; internal set; }

    /// <summary>
    /// Gets or sets the item text.
    /// </summary>
    public string? Text { get; internal set; }

    /// <summary>
    /// Gets the display text, which is the <see cref="Text"/> without the ampersand.
    /// </summary>
    public string? DisplayText
    {
      get
      {
        // Removes every ampersand, so "&&" escapes also vanish; "Save && &Exit" becomes "Save
        // Exit".
        return this.Text?.Replace("&", string.Empty);
      }
    }

    /// <summary>
    /// Gets or sets the canonical string verb.
    /// </summary>
    public string? Verb { get; internal set; }

    /// <summary>
    /// Gets or sets the item state.
    /// </summary>
    public MFS State { get; internal set; }

    /// <summary>
    /// Gets or sets the item type.
    /// </summary>
    public MFT Type { get; internal set; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="MenuItem"/> is radio or check.
    /// </summary>
    public bool IsRadioCheck
    {
      get
      {
        return (this.Type & MFT.MFT_RADIOCHECK) == MFT.MFT_RADIOCHECK;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="MenuItem"/> is checked.
    /// </summary>
    public bool IsChecked
    {
      get
      {
        return (this.State & MFS.MFS_CHECKED) == MFS.MFS_CHECKED;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="MenuItem"/> is grayed.
    /// </summary>
    public bool IsGrayed
    {
      get
      {
        return (this.State & MFS.MFS_GRAYED) == MFS.MFS_GRAYED;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="MenuItem"/> is hilite.
    /// </summary>
    public bool IsHilite
    {
      get
      {
        return (this.State & MFS.MFS_HILITE) == MFS.MFS_HILITE;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="MenuItem"/> is default.
    /// </summary>
    public bool IsDefault
    {
      get
      {
        return (this.State & MFS.MFS_DEFAULT) == MFS.MFS_DEFAULT;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="MenuItem"/> is a separator.
    /// </summary>
    public bool IsSeparator
    {
      get
      {
        return (this.Type & MFT.MFT_SEPARATOR) == MFT.MFT_SEPARATOR;
      }
    }

    /// <summary>
    /// Gets or sets the bitmap handle.
    /// </summary>
    public IntPtr BitmapHandle
    {
      get
      {
        return this._bitmapHandle;
      }
      internal set
      {
        this._bitmapHandle = value;
      }
    }

    /// <summary>
    /// Gets or sets the bitmap code.
    /// </summary>
    public HBMMENU BitmapCode
    {
      get
      {
        // For system bitmap codes the handle holds a small integer, and this reads that integer
        // back from it.
        return (HBMMENU)this.BitmapHandle.ToInt32();
      }
      internal set
      {
        this.BitmapHandle = new IntPtr((int)value);
      }
    }

    /// <summary>
    /// Returns a formatted display name.
    /// </summary>
    /// <returns>Display text string.</returns>
    public override string ToString()
    {
      // Separators show as "-"; a null Text gives null.
      return (!this.IsSeparator) ? this.Text : "-";
    }

    /// <summary>
    /// Dispose the <see cref="MenuItem"/> and all its children.
    /// </summary>
    public void Dispose()
    {
      // Disposing a child can throw; errors are swallowed so the remaining children are still
      // disposed.
      foreach (MenuItem item in this._items)
      {
        try
        {
          item.Dispose();
        }
        catch
        {
        }
      }
    }
  }

  /// <summary>
  /// Named property (well-known, built-in property system properties).
  /// </summary>
  public sealed class NamedProperty : IComparable, IComparable<NamedProperty>
  {
    /// <summary>
    /// Instantiate a new <see cref="NamedProperty"/> based on the name.
    /// </summary>
    /// <param name="name">Property name.</param>
    public NamedProperty(string name)
    {
      if (name == null)
        throw new ArgumentNullException(nameof(name));
      this.Name = name;
    }

    /// <summary>
    /// Gets property's name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets property value.
    /// </summary>
    public object? Value { get; set; }

    /// <summary>
    /// Gets property value type name.
    /// </summary>
    public string? ValueTypeName
    {
      get
      {
        return this.Value?.GetType().FullName;
      }
    }

    /// <summary>
    /// Gets whether this property exists (i.e., has a value assigned).
    /// </summary>
    public bool IsValueValid { get; internal set; }

    /// <summary>
    /// Gets text representaion of <see cref="Value"/> property.
    /// </summary>
    public string TextValue
    {
      get
      {
        if (this.Value is string)
          return (string)this.Value;

        if (this.Value is byte[])
        {
          var byteValue = (byte[])this.Value;
          // A byte array longer than 8 bytes whose second 32-bit word (offset 4) matches this
          // signature is treated as a serialized property store and traced; otherwise, or if
          // deserialization returns null, the bytes are shown as hex.
          if ((byteValue.Length > 8) && BitConverter.ToInt32(byteValue, 4) == 0x53505331) //serialized property
          {
            var store = MemoryPropertyStore.Deserialize(byteValue, false);
            if (store != null)
              return store.Trace();
          }

          // Hex output is limited by the 512 argument so large blobs stay readable.
          return Conversions.ToHexa(byteValue, 512);
        }

        // Only one-dimensional arrays are joined; multi-dimensional arrays fall through to the
        // default format.
        if (this.Value is Array && ((Array)this.Value).Rank == 1)
        {
          var array = (Array)this.Value;
          // OfType<object> drops null elements, so "a", null, "b" shows as "a | b".
          return string.Join(" | ", array.OfType<object>());
        }

        // A null Value formats as an empty string.
        return string.Format("{0}", this.Value);
      }
    }

    /// <summary>
    /// Returns property name.
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      return this.Name;
    }

    int IComparable.CompareTo(object? obj)
    {
      return CompareTo(obj as NamedProperty);
    }

    /// <summary>
    /// Compare two <see cref="NamedProperty"/> instances.
    /// </summary>
    /// <param name="other">Instance to compare.</param>
    /// <returns>Comparison result.</returns>
    public int CompareTo(NamedProperty? other)
    {
      // Comparing to null throws, including through the non-generic IComparable when obj is not a
      // NamedProperty.
      if (other == null)
        throw new ArgumentNullException(nameof(other));
      return string.Compare(this.ToString(), other.ToString(), StringComparison.Ordinal);
    }
  }

  /// <summary>
  /// INameSpaceTreeControl interface represents a namespace tree control.
  /// </summary>
  public sealed class NamespaceTreeControl : IDisposable
  {
    int _cookie;
    internal ShellN.INameSpaceTreeControl _control;

    /// <summary>
    /// Object conversion method.
    /// </summary>
    /// <param name="obj">Native/COM method.</param>
    /// <returns>Routine result.</returns>
    public static NamespaceTreeControl? FromNativeObject(object obj)
    {
      // Tries, in order, an existing wrapper, a raw tree-control interface, then a view that
      // exposes one; returns null when none match.
      var obj0 = obj as NamespaceTreeControl;
      if (obj0 != null)
        return obj0;
      var obj1 = obj as ShellN.INameSpaceTreeControl;
      if (obj1 != null)
        return new NamespaceTreeControl(obj1);
      var view = View.FromNativeObject(obj);
      if (view != null)
        return view.NamespaceTreeControl;
      return null;
    }

    internal NamespaceTreeControl(ShellN.INameSpaceTreeControl control)
    {
      this._control = control;
    }

    /// <summary>
    /// Gets native object.
    /// </summary>
    [Browsable(false)]
    public object NativeObject
    {
      get
      {
        return this._control;
      }
    }

    /// <summary>
    /// Gets the handle for this <see cref="NamespaceTreeControl"/>.
    /// </summary>
    public IntPtr Hwnd
    {
      get
      {
        // Returns IntPtr.Zero when the control does not expose IOleWindow; the GetWindow HRESULT
        // is not checked.
        var window = this._control as ShellN.IOleWindow;
        if (window != null)
        {
          IntPtr windowHandle;
          window.GetWindow(out windowHandle);
          return windowHandle;
        }
        return IntPtr.Zero;
      }
    }

    /// <summary>
    /// Get control's visual configuration.
    /// </summary>
    [Browsable(false)]
    public VisualProperties? VisualProperties
    {
      get
      {
        var visualProperties = this._control as ShellN.IVisualProperties;
        if (visualProperties == null)
          return null;
        return new VisualProperties(visualProperties);
      }
    }

    /// <summary>
    /// Collapse all tree nodes.
    /// </summary>
    /// <returns>Unmanaged method result.</returns>
    public int CollapseAll(bool throwOnError = true)
    {
      return this._control.CollapseAll().ThrowOnError(throwOnError);
    }

    /// <summary>
    /// Dispose the underlying object.
    /// </summary>
    public void Dispose()
    {
      // Exchange zeroes the cookie atomically so TreeUnadvise runs at most once even with
      // concurrent or repeated Dispose calls.
      var cookie = Interlocked.Exchange(ref this._cookie, 0);
      if (cookie != 0)
      {
        this._control?.TreeUnadvise(cookie);
      }
    }

    /// <summary>
    /// Ensure item is visible.
    /// </summary>
    /// <param name="item">Item to test.</param>
    /// <returns>Unmanaged method result.</returns>
    public int EnsureItemVisible(Item item, bool throwOnError = true)
    {
      if (item == null)
        throw new ArgumentNullException(nameof(item));
      return this._control.EnsureItemVisible(item._item).ThrowOnError(throwOnError);
    }

    /// <summary>
    /// Gets the customized state of an item specified
    /// </summary>
    /// <param name="item">The item to retrieve the state for.</param>
    public int? GetItemCustomState(Item item)
    {
      if (item == null)
        throw new ArgumentNullException(nameof(item));
      int result;
      return this._control.GetItemCustomState(item._item, out result).IsError ? (int?)null : result;
    }

    /// <summary>
    /// Gets the customized state of an item specified
    /// </summary>
    /// <param name="item">The item to retrieve the state for.</param>
    /// <param name="state">[out] The customized state of the item.</param>
    /// <returns>unmanaged method result.</returns>
    public int GetItemCustomState(Item item, out int state, bool throwOnError = true)
    {
      if (item == null)
        throw new ArgumentNullException(nameof(item));
      return this._control.GetItemCustomState(item._item, out state).ThrowOnError(throwOnError);
    }

    /// <summary>
    /// Gets the bounding rectangle of a given item.
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public RECT? GetItemRect(Item item)
    {
      if (item == null)
        throw new ArgumentNullException(nameof(item));
      RECT result;
      return this._control.GetItemRect(item._item, out result).IsError ? (RECT?)null : result;
    }

    /// <summary>
    /// Gets the bounding rectangle of a given item.
    /// </summary>
    /// <param name="item">[in] A pointer to the item to retrieve the bounding rectangle for.</param>
    /// <param name="rect">[out] A pointer to a RECT structure that contains the bounding rectangle.</param>
    /// <returns>Unmanaged method result.</returns>
    public int GetItemRect(Item item, out RECT rect, bool throwOnError = true)
    {
      if (item == null)
        throw new ArgumentNullException(nameof(item));
      return this._control.GetItemRect(item._item, out rect).ThrowOnError(throwOnError);
    }

    /// <summary>
    /// Gets the state of a specified item.
    /// </summary>
    /// <param name="item">[in] The item to retrieve the state for.</param>
    /// <param name="mask">[in, optional] Specifies the state to retrieve. This parameter can be one or more NSTCITEMSTATE enumeration values.</param>
    /// <returns>State or null if the operation failed.</returns>
    public NSTCITEMSTATE? GetItemState(Item item,
        NSTCITEMSTATE mask = NSTCITEMSTATE.NSTCIS_SELECTED | NSTCITEMSTATE.NSTCIS_EXPANDED | NSTCITEMSTATE.NSTCIS_BOLD | NSTCITEMSTATE.NSTCIS_DISABLED | NSTCITEMSTATE.NSTCIS_SELECTEDNOEXPAND)
    {
      if (item == null)
        throw new ArgumentNullException(nameof(item));
      NSTCITEMSTATE state;
      return this._control.GetItemState(item._item, mask, out state).IsError ? (NSTCITEMSTATE?)null : state;
    }

    /// <summary>
    /// Gets the state of a specified item.
    /// </summary>
    /// <param name="item">[in] The item to retrieve the state for.</param>
    /// <param name="mask">[in, optional] Specifies the state to retrieve. This parameter can be one or more NSTCITEMSTATE enumeration values.</param>
    /// <param name="state">[out] The state of the item.</param>
    /// <returns>Unmanaged method result.</returns>
    public int GetItemState(Item item, NSTCITEMSTATE mask, out NSTCITEMSTATE state, bool throwOnError = true)
    {
      if (item == null)
        throw new ArgumentNullException(nameof(item));
      return this._control.GetItemState(item._item, mask, out state).ThrowOnError(throwOnError);
    }

    /// <summary>
    /// Gets the next item in the tree.
    /// </summary>
    /// <param name="item">Current item.</param>
    /// <param name="type">Type of the iteration.</param>
    /// <returns>The specific child item.</returns>
    public Item? GetNextItem(Item item, NSTCGNI type = NSTCGNI.NSTCGNI_NEXT)
    {
      if (item == null)
        throw new ArgumentNullException(nameof(item));
      Item? result;
      this.GetNextItem(item, type, out result, false);
      return result;
    }

    /// <summary>
    /// Gets the next item in the tree.
    /// </summary>
    /// <param name="item">[in] Current item.</param>
    /// <param name="type">[in] Type of the iteration.</param>
    /// <param name="nextItem">[out] The specific item.</param>
    /// <returns>Unmanaged method result.</returns>
    public int GetNextItem(Item item, NSTCGNI type, out Item? nextItem, bool throwOnError = true)
    {
      if (item == null)
        throw new ArgumentNullException(nameof(item));
      nextItem = null;
      int result;
      ShellN.IShellItem value;
      // With throwOnError false, a failed call leaves value null and its HRESULT is returned; once
      // an item is produced the method returns 0.
      result = this._control.GetNextItem(item._item, type, out value).ThrowOnError(throwOnError);
      if (value == null)
        return result;
      nextItem = Item.FromNativeObject(value, false);
      return 0;
    }

    /// <summary>
    /// Enumerates root items.
    /// </summary>
    /// <returns>Collection of <see cref="Item"/> instances located at the root.</returns>
    public IEnumerable<Item> GetRootItems()
    {
      ShellN.IShellItemArray itemArray;
      // The HRESULT is ignored here; success or failure shows only through what Enumerate yields
      // for itemArray.
      this._control.GetRootItems(out itemArray);
      return FolderView.Enumerate(itemArray);
    }

    /// <summary>
    /// Enumerates root items.
    /// </summary>
    /// <param name="items">[out] An array that contains the root items of the treeview.</param>
    /// <returns>Unmanaged method result.</returns>
    public int GetRootItems(out Item[] items, bool throwOnError = true)
    {
      ShellN.IShellItemArray value;
      // The HRESULT is only checked for throwing; the method always reports 0 once enumeration
      // completes.
      this._control.GetRootItems(out value).ThrowOnError(throwOnError);
      items = FolderView.Enumerate(value).ToArray();
      return 0;
    }

    /// <summary>
    /// Enumerates all selected items.
    /// </summary>
    /// <returns>Collection of <see cref="Item"/> instances selected in the tree.</returns>
    public IEnumerable<Item> GetSelectedItems()
    {
      ShellN.IShellItemArray itemArray;
      this._control.GetSelectedItems(out itemArray);
      return FolderView.Enumerate(itemArray);
    }

    /// <summary>
    /// Enumerates all selected items.
    /// </summary>
    /// <param name="items">[out] An array that contains the selected items of the treeview.</param>
    /// <returns>Unmanaged method result.</returns>
    public int GetSelectedItems(out Item[] items, bool throwOnError = true)
    {
      ShellN.IShellItemArray value;
      // As with GetRootItems, the return value is always 0 and errors surface only through
      // throwOnError.
      this._control.GetSelectedItems(out value).ThrowOnError(throwOnError);
      items = FolderView.Enumerate(value).ToArray();
      return 0;
    }

    /// <summary>
    /// Test an item for the given point in the tree.
    /// </summary>
    /// <param name="point">The location in the tree to hit-test.</param>
    /// <returns>The item identifier that exists at the test point location. If there is no item at the given test point location, null is returned.</returns>
    public Item? HitTest(POINT point)
    {
      ShellN.IShellItem item;
      // The HRESULT is ignored; a miss gives a null native item, passed on to FromNativeObject.
      this._control.HitTest(ref point, out item);
      return Item.FromNativeObject(item, false);
    }

    /// <summary>
    /// Test an item for the given point in the tree.
    /// </summary>
    /// <param name="point">[in] The location in the tree to hit-test.</param>
    /// <param name="item">[out] Pointer that receives the identifier of the item at the test point location. If there is no item at the given test point location, the pointer is null.</param>
    /// <returns>Unmanaged method result.</returns>
    public int HitTest(POINT point, out Item? item, bool throwOnError = true)
    {
      item = null;
      int result;
      ShellN.IShellItem value;
      result = this._control.HitTest(ref point, out value).ThrowOnError(throwOnError);
      if (value == null)
        return result;
      item = Item.FromNativeObject(value, false);
      return 0;
    }

    /// <summary>
    /// Sets the customized state of an item.
    /// </summary>
    /// <param name="item">Item to edit.</param>
    /// <param name="state">The customized state to set.</param>
    /// <returns>Unmanaged method result.</returns>
    public int SetItemCustomState(Item item, int state, bool throwOnError = true)
    {
      if (item == null)
        throw new ArgumentNullException(nameof(item));
      return this._control.SetItemCustomState(item._item, state).ThrowOnError(throwOnError);
    }

    /// <summary>
    /// Sets a customized state or states for a namespace tree control item.
    /// </summary>
    /// <param name="item">The item to set the state for.</param>
    /// <param name="state">The state or states to set.</param>
    /// <returns>Unmanaged method result.</returns>
    public int SetItemState(Item item, NSTCITEMSTATE state, bool throwOnError = true)
    {
      // Using state as its own mask sets those bits and leaves every other state bit unchanged.
      return SetItemState(item, state, state, throwOnError);
    }

    /// <summary>
    /// Sets a customized state or states for a namespace tree control item.
    /// </summary>
    /// <param name="item">The item to set the state for.</param>
    /// <param name="mask">The mask to set the state.</param>
    /// <param name="state">The state or states to set.</param>
    /// <returns>Unmanaged method result.</returns>
    public int SetItemState(Item item, NSTCITEMSTATE mask, NSTCITEMSTATE state, bool throwOnError = true)
    {
      if (item == null)
        throw new ArgumentNullException(nameof(item));
      return this._control.SetItemState(item._item, mask, state).ThrowOnError(throwOnError);
    }

    /// <summary>
    /// Specifies the image theme to use for tree control.
    /// </summary>
    /// <param name="name">The theme to use.</param>
    public int SetTheme(string name, bool throwOnError = true)
    {
      return this._control.SetTheme(name).ThrowOnError(throwOnError);
    }
  }

  /// <summary>
  /// OLE command.
  /// </summary>
  public struct OLECMD
  {
    /// <summary>
    /// Command indentifier.
    /// </summary>
    public int cmdID;

    /// <summary>
    /// A bitwise combination of one or more CommandFlags.
    /// </summary>
    public OLECMDF cmdf;

    /// <summary>
    /// Object display name.
    /// </summary>
    /// <returns>Display text.</returns>
    public override string ToString()
    {
      return $"{cmdID} {cmdf}";
    }
  }

  /// <summary>
  /// Represents a POINT.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct POINT
  {
    /// <summary>
    /// X position
    /// </summary>
    public int x;
    /// <summary>
    /// Y position
    /// </summary>
    public int y;

    /// <summary>
    /// Object display name.
    /// </summary>
    /// <returns>Display text.</returns>
    public override string ToString()
    {
      return x + ", " + y;
    }
  }

  /// <summary>
  /// Simple property wrapper with value.
  /// </summary>
  public sealed class Property : IComparable, IComparable<Property>
  {
    /// <summary>
    /// Initialize using a given canonical property key.
    /// </summary>
    /// <param name="key"></param>
    public Property(PropertyKey key)
    {
      this.Key = key;
    }

    /// <summary>
    /// Gets property's canonical key.
    /// </summary>
    public PropertyKey Key { get; }

    /// <summary>
    /// Gets / sets property value.
    /// </summary>
    public object? Value { get; set; }

    /// <summary>
    /// Gets value type name.
    /// </summary>
    public string? ValueTypeName
    {
      get
      {
        return this.Value?.GetType().FullName;
      }
    }

    /// <summary>
    /// Gets whether this property has a value assigned to it.
    /// </summary>
    public bool IsValueValid { get; internal set; }

    /// <summary>
    /// Gets human-readable value for this property.
    /// </summary>
    public string TextValue
    {
      get
      {
        if (this.Value is string)
          return (string)this.Value;

        if (this.Value is byte[])
        {
          var byteValue = (byte[])this.Value;
          // Same serialized-store detection as NamedProperty.TextValue: more than 8 bytes and the
          // signature at offset 4.
          if ((byteValue.Length > 8) && BitConverter.ToInt32(byteValue, 4) == 0x53505331) //serialized property
          {
            var store = MemoryPropertyStore.Deserialize(byteValue, false);
            if (store != null)
              return store.Trace();
          }

          return Conversions.ToHexa(byteValue, 512);
        }

        if (this.Value is Array && ((Array)this.Value).Rank == 1)
        {
          var array = (Array)this.Value;
          return string.Join(" | ", array.OfType<object>());
        }

        // These keys hold flag values that are shown as enum names; the enum's none value is the
        // fallback when conversion fails.
        if (this.Key == WindowsPropertySystem.System.SFGAOFlags || this.Key == WindowsPropertySystem.System.Link.TargetSFGAOFlags)
          return Conversions.ChangeType<SFGAO>(this.Value, SFGAO.SFGAO_NONE).ToString();
        if (this.Key == WindowsPropertySystem.System.FilePlaceholderStatus)
          return Conversions.ChangeType<PLACEHOLDER_STATES>(this.Value, PLACEHOLDER_STATES.PS_NONE).ToString();

        return string.Format("{0}", this.Value);
      }
    }

    /// <summary>
    /// Get string representation of this property.
    /// </summary>
    /// <returns>Property name.</returns>
    public override string ToString()
    {
      // Falls back to the key's value string when the key has no canonical name; comparison and
      // sorting use this same text.
      return this.Key.CanonicalName ?? this.Key.ToValueString();
    }

    int IComparable.CompareTo(object? obj)
    {
      return CompareTo(obj as Property);
    }

    /// <summary>
    /// Compare two <see cref="Property"/> instances.
    /// </summary>
    /// <param name="other">Instance to compare.</param>
    /// <returns>Comparison result.</returns>
    public int CompareTo(Property? other)
    {
      if (other == null)
        throw new ArgumentNullException(nameof(other));
      // Ordinal comparison keeps sorting culture-independent; comparing to null (or to a
      // non-Property through IComparable) throws.
      return string.Compare(this.ToString(), other.ToString(), StringComparison.Ordinal);
    }
  }

  /// <summary>
  /// Represents a RECT.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct RECT
  {
    /// <summary>
    /// Specifies the x-coordinate of the upper-left corner of the rectangle.
    /// </summary>
    public int left;

    /// <summary>
    /// Specifies the y-coordinate of the upper-left corner of the rectangle.
    /// </summary>
    public int top;

    /// <summary>
    /// Specifies the x-coordinate of the lower-right corner of the rectangle.
    /// </summary>
    public int right;

    /// <summary>
    /// Specifies the y-coordinate of the lower-right corner of the rectangle.
    /// </summary>
    public int bottom;

    /// <summary>
    /// Width of this rectangle.
    /// </summary>
    public int Width
    {
      get
      {
        return this.right - this.left;
      }
    }

    /// <summary>
    /// Height of this rectangle.
    /// </summary>
    public int Height
    {
      get
      {
        return this.bottom - this.top;
      }
    }

    /// <summary>
    /// Formats this instance as a string.
    /// </summary>
    /// <returns>Textual representation.</returns>
    public override string ToString()
    {
      return left + ", " + top + ", " + right + ", " + bottom;
    }
  }

  /// <summary>
  /// Represents a "Send to" shell menu item that points to a specific file in the shell "Send to" folder.
  /// </summary>
  public class SendMenuFile : SendMenuTarget
  {
    /// <summary>
    /// A <see cref="ComServer"/> instance, or <see langword="null"/> if no CLSID has been specified.
    /// </summary>
    private readonly Lazy<ComServer?> _comServer;
    /// <summary>
    /// A <see cref="ComServer"/> instance, or <see langword="null"/> if no DropHandler CLSID has been specified.
    /// </summary>
    private readonly Lazy<ComServer?> _dropHandlerComServer;

    /// <summary>
    /// Deserialization constructor.
    /// </summary>
    /// <param name="item">Shell item instance.</param>
    internal SendMenuFile(Item item) : base(item)
    {
      _comServer = new Lazy<ComServer?>(
        () =>
        {
          // Evaluated lazily, so a Clsid set after construction is seen only if ComServer has not
          // been read yet.
          if (!this.Clsid.HasValue)
            return null;
          return ComServer.FromClsid(this.Clsid.Value);
        });
      _dropHandlerComServer = new Lazy<ComServer?>(
        () =>
        {
          // DropHandler itself comes from ComServer, so reading this forces the main COM server to
          // be resolved first.
          if (!this.DropHandler.HasValue)
            return null;
          return ComServer.FromClsid(this.DropHandler.Value);
        });
      // FilePath here is the base value read from the item's parsing path, not this class's
      // override built from the Send To folder.
      this.FileExtension = Path.GetExtension(base.FilePath);
      this.FileNameWithoutExtension = Path.GetFileNameWithoutExtension(base.FilePath);
      // The extension's class-root value counts only in the form "CLSID\{guid}"; anything else
      // leaves Clsid null.
      var clsid = ComServer.GetClassesRootValue<string?>(this.FileExtension);
      if (clsid != null)
      {
        var parts = clsid.Split('\\');
        if (parts.Length > 1 && parts[0].EqualsIgnoreCase("CLSID")
            && Guid.TryParse(parts[1], out var guid))
        {
          this.Clsid = guid;
        }
      }

      this.PersistentHandler = ComServer.GetClassesRootValueAsGuid(Path.Combine(this.FileExtension, "PersistentHandler"));

      // Read after Clsid is set, so the lazy ComServer resolves with the parsed CLSID.
      this.NeverShowExt = this.ComServer?.NeverShowExt ?? false;
    }

    /// <summary>
    /// Constructor for creating a new shell menu item fact.
    /// </summary>
    /// <param name="nameWithoutExtension">Name of the file this item is referring to.</param>
    public SendMenuFile(string nameWithoutExtension)
        : base(nameWithoutExtension)
    {
      _comServer = new Lazy<ComServer?>(
          () =>
          {
            if (!this.Clsid.HasValue)
              return null;
            return ComServer.FromClsid(this.Clsid.Value);
          });
      _dropHandlerComServer = new Lazy<ComServer?>(
          () =>
          {
            if (!this.DropHandler.HasValue)
              return null;
            return ComServer.FromClsid(this.DropHandler.Value);
          });
      this.FileNameWithoutExtension = nameWithoutExtension;
      // A file created by name has no extension yet, so the extension is hidden by default.
      this.NeverShowExt = true;
    }

    /// <summary>
    /// Gets or sets the Clsid of the data exchange handler.
    /// </summary>
    public virtual Guid? Clsid { get; set; }

    /// <summary>
    /// Gets the <see cref="ComServer"/> instance correspoding to the target element of the current handler, if an Clsid value is present.
    /// </summary>
    public ComServer? ComServer
    {
      get
      {
        return this._comServer.Value;
      }
    }

    /// <summary>
    /// Gets or sets the Clsid of the persistent handler.
    /// </summary>
    public virtual Guid? PersistentHandler { get; set; }

    /// <summary>
    /// Gets the Clsid information about the drop handler.
    /// </summary>
    public Guid? DropHandler
    {
      get
      {
        return this.ComServer?.DropHandler;
      }
    }

    /// <summary>
    /// Gets the <see cref="ComServer"/> instance correspoding to the target element of the current drop handler, if an Clsid value is present.
    /// </summary>
    public ComServer? DropHandlerComServer
    {
      get
      {
        return this._dropHandlerComServer.Value;
      }
    }

    /// <summary>
    /// Gets or sets the file extension.
    /// </summary>
    public virtual string? FileExtension { get; set; }

    /// <summary>
    /// Gets the file name without its extension.
    /// </summary>
    public virtual string? FileNameWithoutExtension { get; }

    /// <summary>
    /// Gets the file name with its extension.
    /// </summary>
    public string? FileName
    {
      get
      {
        // A null part concatenates as empty, so a missing extension gives just the bare name.
        return this.FileNameWithoutExtension + this.FileExtension;
      }
    }

    /// <summary>
    /// Gets the full pathname to the file.
    /// </summary>
    public override string? FilePath
    {
      get
      {
        // Uses the Send To folder's file-system path, so it throws InvalidOperationException when
        // that folder is unavailable.
        return Path.Combine(SendToFolder.SIGDN_FILESYSPATH, this.FileName);
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to never show the extension.
    /// </summary>
    public bool NeverShowExt { get; set; }

    /// <summary>
    /// Validate internal fields.
    /// </summary>
    protected virtual void Validate()
    {
      if (!this.Clsid.HasValue)
        throw new InvalidOperationException("Invalid Clsid.");
      if (string.IsNullOrWhiteSpace(this.FileNameWithoutExtension))
        throw new InvalidOperationException("Invalid FileNameWithoutExtension.");
      if (string.IsNullOrWhiteSpace(this.FileExtension))
        throw new InvalidOperationException("Invalid FileExtension.");
      // The extension must start with a dot, like ".txt"; the null-forgiving operator is backed by
      // the whitespace check just above.
      if (this.FileExtension![0] != '.')
        throw new InvalidOperationException("Invalid FileExtension.");
    }

    /// <summary>
    /// A "Null Persistent Handler" CLSID, which can be configured as the <see cref="PersistentHandler"/> value to completely disable the persistence features on a shell menu item.
    /// </summary>
    public static readonly Guid CLSID_NullPersistentHandler = new Guid("{89BCB740-6119-101A-BCB7-00DD010655AF}");
  }

  /// <summary>
  /// Allows control over the "Send to" shell right-context menu.
  /// </summary>
  public class SendMenuTarget
  {
    /// <summary>
    /// Resolved once per process; a null result is cached as well and makes every SendToFolder
    /// access throw.
    /// </summary>
    private static readonly Lazy<Folder?> _sendToFolder = new Lazy<Folder?>(
        () => KnownFolder.Get(FOLDERID.FOLDERID_SendTo)?.ToFolder(KNOWN_FOLDER_FLAG.KF_FLAG_DEFAULT, true));

    /// <summary>
    /// Gets the <see cref="Folder"/> responsible for the "Send to" menu item collection.
    /// </summary>
    /// <returns>The linked folder; throws if not available.</returns>
    public static Folder SendToFolder
    {
      get
      {
        var sendToFolder = _sendToFolder.Value;
        if (sendToFolder == null)
          throw new InvalidOperationException();
        return sendToFolder;
      }
    }

    /// <summary>
    /// Deserialization constructor.
    /// </summary>
    /// <param name="item">Shell item instance.</param>
    internal SendMenuTarget(Item item)
    {
      this.Properties = item.PropertiesAsDictionary;
      this.FilePath = this.Properties.GetValue(WindowsPropertySystem.System.ParsingPath, (string?)null);
      // Link.Load receives this path; a null result here is what marks the entry as a plain file
      // in GetAll.
      this.Shortcut = Link.Load(this.FilePath);
      this.DisplayName = this.Properties.GetValue(WindowsPropertySystem.System.ItemNameDisplayWithoutExtension, (string?)null)!;
    }

    /// <summary>
    /// Constructor for creating a new shell menu item fact.
    /// </summary>
    /// <param name="name">Name this "Send to" shell menu item.</param>
    internal SendMenuTarget(string name)
    {
      this.Properties = new Dictionary<PropertyKey, object?>();
      // Runs during base construction, so FilePath dispatches to any derived override, such as
      // SendMenuFile's, before that constructor has set its fields.
      this.Shortcut = Link.Load(this.FilePath);
      this.DisplayName = name;
    }

    /// <summary>
    /// Gets the shortcut associated with "Send to" shell menu item.
    /// </summary>
    /// <returns>A value containing the "Link" instance, which associated with this shell menu item, or Null if not applicable.</returns>
    public Link? Shortcut { get; }

    /// <summary>
    /// Gets the properties of the linked item.
    /// </summary>
    public IDictionary<PropertyKey, object?> Properties { get; }

    /// <summary>
    /// Gets the name of the shell menu item.
    /// </summary>
    public string DisplayName { get; }

    /// <summary>
    /// Gets the full pathname of the linked item.
    /// </summary>
    public virtual string? FilePath { get; }

    /// <summary>
    /// Returns the display name.
    /// </summary>
    /// <returns>Display name.</returns>
    public override string ToString()
    {
      return this.DisplayName;
    }

    /// <summary>
    /// Enumerates all available "Send to" menu items.
    /// </summary>
    /// <returns>Collection of <see cref="SendMenuTarget"/> or <see cref="SendMenuFile"/> instances.</returns>
    public static IEnumerable<SendMenuTarget> GetAll()
    {
      foreach (var item in SendToFolder.Children)
      {
        var instance = new SendMenuTarget(item);
        // Entries that do not load as shortcuts are rebuilt as SendMenuFile, which also reads
        // their file-type handlers.
        if (instance.Shortcut == null)
          yield return new SendMenuFile(item);
        else
          yield return instance;
      }
    }
  }

  /// <summary>
  /// Instructs callers to mark type as visible in shell UI.
  /// </summary>
  internal sealed class ShellBrowsableAttribute : Attribute
  {
    /// <summary>
    /// Shell browsable attribute.
    /// </summary>
    public ShellBrowsableAttribute()
       : this(null)
    {
    }

    /// <summary>
    /// Shell browsable attribute.
    /// </summary>
    /// <param name="editor">[optional] Type name (full with namespace) of editor.</param>
    public ShellBrowsableAttribute(string? editor = null)
    {
      this.Editor = editor;
    }

    /// <summary>
    /// Type name (full with namespace) of editor.
    /// </summary>
    public string? Editor { get; set; }
  }

  /// <summary>
  /// Represents a SIZE.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct SIZE
  {
    /// <summary>
    /// Specifies the width.
    /// </summary>
    public int cx;

    /// <summary>
    /// Specifies the height.
    /// </summary>
    public int cy;

    /// <summary>
    /// Formats this instance as a string.
    /// </summary>
    /// <returns>Textual representation.</returns>
    public override string ToString()
    {
      return cx + ", " + cy;
    }
  }

  /// <summary>
  /// Represents a SORTCOLUMN.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct SORTCOLUMN
  {
    /// <summary>
    /// The property key of the column to sort by.
    /// </summary>
    public PropertyKey propkey;

    /// <summary>
    /// One of the SORTDIRECTION enumeration constants that specifies the direction of the sort.
    /// </summary>
    public SORTDIRECTION direction;

    /// <summary>
    /// Formats this instance as a string.
    /// </summary>
    /// <returns>Textual representation.</returns>
    public override string ToString()
    {
      var propertyKey = this.propkey;
      return $"{propertyKey} {this.direction}";
    }
  }

  /// <summary>
  /// Represents a thumbnail of an item.
  /// </summary>
  public sealed partial class Thumbnail
  {
    private ShellN.ISharedBitmap? _bitmap;

    private Thumbnail(Guid id, WTS_CACHEFLAGS flags, ShellN.ISharedBitmap? bitmap, int requestedSize)
    {
      this.Id = id;
      this.CacheFlags = flags;
      this._bitmap = bitmap;
      this.RequestedSize = requestedSize;
    }

    /// <summary>
    /// Gets native object.
    /// </summary>
    [Browsable(false)]
    public object? NativeObject
    {
      get
      {
        return this._bitmap;
      }
    }

    /// <summary>
    /// Gets the identifier of the thumbnail.
    /// </summary>
    public Guid Id { get; }

    /// <summary>
    /// Gets the cache flags.
    /// </summary>
    public WTS_CACHEFLAGS CacheFlags { get; }

    /// <summary>
    /// Gets the requested size.
    /// </summary>
    public int RequestedSize { get; }

    /// <summary>
    /// Gets the width.
    /// </summary>
    public int Width
    {
      get
      {
        // Returns 0 when no bitmap can be loaded instead of throwing.
        var bitmap = this.LoadBitmap(); if (bitmap == null) return 0;
        ShellN.tagSIZE size; bitmap.GetSize(out size);
        return size.cx;
      }
    }

    /// <summary>
    /// Gets the height.
    /// </summary>
    public int Height
    {
      get
      {
        var bitmap = this.LoadBitmap(); if (bitmap == null) return 0;
        ShellN.tagSIZE size; bitmap.GetSize(out size);
        return size.cy;
      }
    }

    /// <summary>
    /// Gets the thumbnail's alpha type.
    /// </summary>
    public WTS_ALPHATYPE AlphaType
    {
      get
      {
        // WTSAT_UNKNOWN is returned when the bitmap cannot be loaded.
        var bitmap = this.LoadBitmap(); if (bitmap == null) return WTS_ALPHATYPE.WTSAT_UNKNOWN;
        WTS_ALPHATYPE alphaType; bitmap.GetFormat(out alphaType);
        return alphaType;
      }
    }

    /// <summary>
    /// Gets the bitmap handle for display.
    /// </summary>
    /// <returns>Unmanaged result value.</returns>
    public IntPtr GetBitmapHandle(bool throwOnError = true)
    {
      // IntPtr.Zero is returned without error when no bitmap is available, even when throwOnError
      // is true.
      var bitmap = this.LoadBitmap(); if (bitmap == null) return IntPtr.Zero;
      IntPtr result1; bitmap.GetSharedBitmap(out result1).ThrowOnError(throwOnError);
      return result1;
    }

    private ShellN.ISharedBitmap? LoadBitmap()
    {
      // The bitmap is fetched lazily and cached on first success; a failed lookup is not
      // remembered, so each property access that needs the bitmap queries the cache again.
      if (this._bitmap == null)
      {
        var thumbnailCache = (ShellN.IThumbnailCache)new LocalThumbnailCache();
        // The cache writes an interface pointer into this buffer, so it is sized to one pointer
        // and freed in the finally block whether or not the lookup succeeds.
        var ppvThumb = Marshal.AllocCoTaskMem(IntPtr.Size);
        try
        {
          WTS_CACHEFLAGS flags;
          // Only S_OK counts as success here; any other HRESULT, including success codes other
          // than S_OK, leaves _bitmap null so a later call retries the cache lookup.
          if (thumbnailCache.GetThumbnailByID(this.Id, this.RequestedSize, ppvThumb, out flags) != ShellN.HRESULT.S_OK)
            return null;
          var thumbnail = Marshal.ReadIntPtr(ppvThumb);
          if (thumbnail != IntPtr.Zero)
          {
            this._bitmap = Marshal.GetObjectForIUnknown(thumbnail) as ShellN.ISharedBitmap;
            Marshal.Release(thumbnail);
          }
        }
        finally
        {
          Marshal.FreeCoTaskMem(ppvThumb);
        }
      }
      return this._bitmap;
    }

    /// <summary>
    /// Gets a thumbnail by it's identifier.
    /// </summary>
    /// <param name="id">[in] The identifier of the thumbnail.</param>
    /// <param name="size">[in] Size of the thumbnail in pixels.</param>
    /// <param name="preloadBitmap"></param>
    /// <param name="throwOnError">Value indicating whether to throw on COM error</param>
    /// <returns>Instance or null if there is no such instance.</returns>
    public static Thumbnail? Get(Guid id, int size = 0, bool preloadBitmap = false, bool throwOnError = true)
    {
      var thumbnailCache = (ShellN.IThumbnailCache)new LocalThumbnailCache();
      // Without preloading, no output buffer is passed, so the cache call returns only flags (and
      // the id) and the bitmap is loaded later on demand through LoadBitmap.
      var ppvThumb = preloadBitmap ? Marshal.AllocCoTaskMem(IntPtr.Size) : IntPtr.Zero;
      try
      {
        WTS_CACHEFLAGS flags; int result1 = thumbnailCache.GetThumbnailByID(id, size, ppvThumb, out flags).ThrowOnError(throwOnError);
        // Any non-zero result, including a non-error status when throwOnError is false, is treated
        // as "no thumbnail" and yields null.
        if (result1 != 0)
          return null;
        ShellN.ISharedBitmap? bitmap = null;
        if (ppvThumb != IntPtr.Zero)
        {
          var thumbnail = Marshal.ReadIntPtr(ppvThumb);
          if (thumbnail != IntPtr.Zero)
          {
            bitmap = Marshal.GetObjectForIUnknown(thumbnail) as ShellN.ISharedBitmap;
            Marshal.Release(thumbnail);
          }
        }
        // The requested size is stored, not the bitmap's actual size, so a later LoadBitmap asks
        // the cache for the same size.
        return new Thumbnail(id, flags, bitmap, size);
      }
      finally
      {
        if (ppvThumb != IntPtr.Zero)
          Marshal.FreeCoTaskMem(ppvThumb);
      }
    }

    /// <summary>
    /// Gets a thumbnail given a specific item.
    /// </summary>
    /// <param name="item">[in] The item to retrieve the thumbnail from.</param>
    /// <param name="size">[in] Size of the thumbnail in pixels.</param>
    /// <param name="preloadBitmap"></param>
    /// <param name="flags">[in, optional] A bitwise combination of the WTS_FLAGS enumeration that specifies options for extracting the thumbnail. The default value, WTS_NONE(0x00000000), specifies the default action cache retrieval first and extracting the thumbnail if not available.</param>
    /// <param name="throwOnError">Value indicating whether to throw on COM error</param>
    /// <returns>Instance or null if there is no such instance.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="item"/> is null.</exception>
    public static Thumbnail? Get(Item item, int size = 0, WTS_FLAGS flags = WTS_FLAGS.WTS_NONE, bool preloadBitmap = false, bool throwOnError = true)
    {
      if (item == null)
        throw new ArgumentNullException(nameof(item));
      var thumbnailCache = (ShellN.IThumbnailCache)new LocalThumbnailCache();
      var ppvThumb = preloadBitmap ? Marshal.AllocCoTaskMem(IntPtr.Size) : IntPtr.Zero;
      try
      {
        // The cache returns the thumbnail's id in guid; that id, not the item, is what the
        // Thumbnail keeps for later lookups.
        WTS_CACHEFLAGS flags1; Guid guid; int result1 = thumbnailCache.GetThumbnail(item._item, size, flags, ppvThumb, out flags1, out guid).ThrowOnError(throwOnError);
        if (result1 != 0)
          return null;
        ShellN.ISharedBitmap? bitmap = null;
        if (ppvThumb != IntPtr.Zero)
        {
          var thumbnail = Marshal.ReadIntPtr(ppvThumb);
          if (thumbnail != IntPtr.Zero)
          {
            bitmap = Marshal.GetObjectForIUnknown(thumbnail) as ShellN.ISharedBitmap;
            Marshal.Release(thumbnail);
          }
        }
        // Stores the id reported by the cache so LoadBitmap can re-fetch by id without keeping the
        // item.
        return new Thumbnail(guid, flags1, bitmap, size);
      }
      finally
      {
        if (ppvThumb != IntPtr.Zero)
          Marshal.FreeCoTaskMem(ppvThumb);
      }
    }
  }
}
