/*
 * Holds the child items of a menu or menu item and keeps the owning ShellMenu's Id lookup in step
 * as items are added, inserted, replaced or removed. Separators and SendTo items stay out of the
 * lookup, and a list created without a menu does no lookup bookkeeping. FillFromIpcDictionary
 * builds items recursively from IPC dictionaries and then locks the list. ConvertForIpcDictionary
 * does the reverse and writes most values only when they differ from the defaults. Once IsReadOnly
 * is set, every mutating member throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{
    public class ShellMenuItemList : IList<ShellMenuItem>, Ipc.IIpcDictionaryConvertible
    {
        private readonly List<ShellMenuItem> _list = [];

        /// <summary>
        /// Used for items with no owning menu; Menu stays null and the Id lookup is never touched.
        /// </summary>
        internal ShellMenuItemList()
        {
        }

        public ShellMenuItemList(ShellMenu menu)
        {
            if (menu == null)
            {
                throw new ArgumentNullException(nameof(menu));
            }
            Menu = menu;
        }

        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        public ShellMenu Menu { get; }

        /// <summary>
        /// Set by FillFromIpcDictionary and by the SendTo and separator constructors; reading the
        /// list is still allowed.
        /// </summary>
        public bool IsReadOnly { get; internal set; }

        public IEnumerable<ShellMenuItem> AllItems
        {
            get
            {
                foreach (var item in this)
                {
                    yield return item;
                    foreach (var child in item.AllItems)
                    {
                        yield return child;
                    }
                }
            }
        }

        public ShellMenuItem this[int index]
        {
            get
            {
                return _list[index];
            }
            set
            {
                // The indexer setter honours the read-only check and keeps the Id lookup in step.
                CheckReadOnly();

                var menu = this.Menu;
                if (menu != null)
                {
                    // The outgoing item's Id is dropped even if that item was a separator or
                    // SendTo item that was never registered; removing a missing key does nothing.
                    menu._byId.Remove(_list[index].Id);
                    if ((!value.IsSeparator) && (!(value is ShellMenuSendToItem)))
                    {
                        menu._byId[value.Id] = value;
                    }
                }
                _list[index] = value;
            }
        }

        internal void FillFromIpcDictionary(object[] items)
        {
            if (items != null)
            {
                foreach (var valueDict in items)
                {
                    // Each element goes through IpcDictionary.FromValue, and any element that
                    // yields null is skipped.
                    var dict = Ipc.IpcDictionary.FromValue(valueDict);
                    if (dict != null)
                    {
                        // Type defaults to MFT_STRING. The separator flag selects
                        // ShellMenuSeparatorItem; anything else creates a regular item, which
                        // draws an Id from the menu before the dictionary Id replaces it.
                        var type = dict.GetValue("Type", MFT.MFT_STRING);

                        ShellMenuItem newItem;
                        if (type.HasFlag(MFT.MFT_SEPARATOR))
                        {
                            newItem = new ShellMenuSeparatorItem();
                        }
                        else
                        {
                            newItem = new ShellMenuItem(this.Menu);
                        }

                        newItem.Text = dict.GetValue<string>("Text", null);
                        newItem.Verb = dict.GetValue<string>("Verb", null);
                        // A missing or blank Verb falls back to the Command value.
                        if (string.IsNullOrWhiteSpace(newItem.Verb))
                        {
                            newItem.Verb = dict.GetValue<string>("Command", null);
                        }
                        newItem.State = dict.GetValue("State", MFS.MFS_ENABLED);
                        newItem.Type = type;
                        // Separators get Id -1, and other items take Id from the dictionary or 0
                        // if it is absent. The Id must be set before Add, because Add keys the
                        // lookup by it.
                        if (type.HasFlag(MFT.MFT_SEPARATOR))
                        {
                            newItem.Id = -1;
                        }
                        else
                        {
                            newItem.Id = dict.GetValue("Id", 0);
                        }
                        newItem.MenuId = dict.GetValue("MenuId", 0);
                        Add(newItem);

                        // Children are loaded after the parent is added, and each child list locks
                        // itself when it finishes.
                        if (!(newItem is ShellMenuSeparatorItem))
                        {
                            var items2 = dict.GetValue("Items", (object[])null);
                            newItem.Items.FillFromIpcDictionary(items2);
                        }
                    }
                }
            }
            // The list is locked even when items is null.
            IsReadOnly = true;
        }

        internal object ConvertForIpcDictionary()
        {
            // An empty list returns null, so the parent entry omits its Items key.
            if (_list.Count == 0)
            {
                return null;
            }

            var list = new List<object>();
            foreach (var item in _list)
            {
                var dict = new Ipc.IpcDictionary();
                // A SendTo entry is sent with just SendTo set to true.
                if (item is ShellMenuSendToItem)
                {
                    dict.SetValue("SendTo", true);
                    list.Add(dict);
                }
                else
                {
                    // Id is always written, clamped by NormalizeId; a separator's -1 goes out as
                    // 0.
                    dict.SetValue("Id", ShellMenuItem.NormalizeId(item.Id));
                    if (!string.IsNullOrWhiteSpace(item.Text))
                    {
                        dict.SetValue("Text", item.Text);
                    }
                    if (!string.IsNullOrWhiteSpace(item.Verb))
                    {
                        dict.SetValue("Verb", item.Verb);
                    }
                    // State and Type are written only when they differ from the defaults that
                    // FillFromIpcDictionary assumes when reading.
                    if (item.State != WindowsShell.MFS.MFS_ENABLED)
                    {
                        dict.SetValue("State", item.State);
                    }
                    if (item.NativeTag != IntPtr.Zero)
                    {
                        dict.SetValue("Tag", item.NativeTag);
                    }
                    if (item.Type != WindowsShell.MFT.MFT_STRING)
                    {
                        dict.SetValue("Type", item.Type);
                    }
                    // NewMenuPlaceholderPath takes precedence; TopNewMenuPlaceholderPath is
                    // written only when the first is blank.
                    if (!string.IsNullOrWhiteSpace(item.NewMenuPlaceholderPath))
                    {
                        dict.SetValue("NewMenuPlaceholderPath", item.NewMenuPlaceholderPath);
                    }
                    else if (!string.IsNullOrWhiteSpace(item.TopNewMenuPlaceholderPath))
                    {
                        dict.SetValue("TopNewMenuPlaceholderPath", item.TopNewMenuPlaceholderPath);
                    }
                    if (item.InsertBeforeByPosition)
                    {
                        dict.SetValue("ByPos", item.InsertBeforeByPosition);
                    }
                    // The default InsertBeforeItem of -1 is non-zero, so Before is written unless
                    // the value was set to 0.
                    if (item.InsertBeforeItem != 0)
                    {
                        dict.SetValue("Before", item.InsertBeforeItem);
                    }
                    // Children convert recursively through the same method, and an empty child
                    // list adds nothing.
                    Ipc.IIpcDictionaryConvertible convertible = item.Items;
                    if (convertible != null)
                    {
                        var value = convertible.Convert();
                        if (value != null)
                        {
                            dict.SetValue("Items", value);
                        }
                    }
                    list.Add(dict);
                }
            }
            return list.ToArray();
        }

        private void CheckReadOnly()
        {
            if (IsReadOnly)
            {
                throw new NotSupportedException("Collection is read-only.");
            }
        }

        public void AddRange(IEnumerable<ShellMenuItem> items)
        {
            if (items == null)
            {
                return;
            }
            // Items go through Add one at a time, so a failure partway through leaves the earlier
            // items added.
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public virtual void Add(ShellMenuItem item)
        {
            CheckReadOnly();

            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // A later item with the same Id replaces the earlier one in the lookup, although both
            // stay in the list.
            if ((!item.IsSeparator) && (!(item is ShellMenuSendToItem)))
            {
                var menu = this.Menu;
                if (menu != null)
                {
                    menu._byId[item.Id] = item;
                }
            }
            _list.Add(item);
        }

        public virtual void Clear()
        {
            CheckReadOnly();

            // Removes only this list's items and their children from the menu lookup.
            var menu = this.Menu;
            if (menu != null)
            {
                // AllItems is walked before _list.Clear, while the children are still reachable
                // through this list.
                foreach (var item in AllItems)
                {
                    menu._byId.Remove(item.Id);
                }
            }
            _list.Clear();
        }

        public virtual bool Remove(ShellMenuItem item)
        {
            CheckReadOnly();

            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // The lookup entry for item.Id is removed even when this list did not contain the
            // item; unlike Clear, the item's children keep their lookup entries.
            var result = _list.Remove(item);
            var menu = this.Menu;
            if (menu == null)
            {
                return result;
            }

            menu._byId.Remove(item.Id);
            return result;
        }

        public virtual void RemoveAt(int index)
        {
            CheckReadOnly();

            // The item is read first so its Id is still known after removal, and a bad index
            // throws before anything changes.
            var item = _list[index];
            _list.RemoveAt(index);
            this.Menu?._byId.Remove(item.Id);
        }

        public virtual void Insert(int index, ShellMenuItem item)
        {
            CheckReadOnly();

            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Registers the item in the lookup under the same rules as Add.
            if ((!item.IsSeparator) && (!(item is ShellMenuSendToItem)))
            {
                var menu = this.Menu;
                if (menu != null)
                {
                    menu._byId[item.Id] = item;
                }
            }
            _list.Insert(index, item);
        }

        public virtual void Trace(int indent, TextWriter writer)
        {
            ShellMenu.Trace(_list, indent, writer);
        }

        public virtual bool Contains(ShellMenuItem item)
        {
            // ShellMenuItem defines no Equals override, so Contains and IndexOf find items by
            // reference.
            return _list.Contains(item);
        }

        public virtual void CopyTo(ShellMenuItem[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public virtual IEnumerator<ShellMenuItem> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        public virtual int IndexOf(ShellMenuItem item)
        {
            return _list.IndexOf(item);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        object Ipc.IIpcDictionaryConvertible.Convert()
        {
            return ConvertForIpcDictionary();
        }
    }
}
