/*
 * Defines a menu entry that tracks its owning menu, its Id and index from that menu, its child
 * list, text, verb, state and type flags, and an Invoke event used by ShellMenu.Invoke. The Is*
 * properties set or clear one flag bit in State or Type and leave the other bits alone.
 * ImportToMenu copies an entry and its children into another menu with new Ids. The two sealed
 * variants have no owning menu and a read-only child list: the SendTo item rejects most property
 * writes, and the separator item returns fixed values whatever is stored.
 */
using System;
using System.Collections.Generic;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{
    public class ShellMenuItem : IDisposable
    {
        /// <summary>
        /// Upper bound for Ids sent over IPC; NormalizeId clamps Ids into the range 0 to 0x7FFF
        /// (32767).
        /// </summary>
        private const int FCIDM_SHVIEWLAST = 0x7FFF;
        private bool _disposedValue;
        private IntPtr _bitmapHandle;

        /// <summary>
        /// Clamps an Id: -5 becomes 0, 40000 becomes 32767, and 12 stays 12. Separators loaded from
        /// IPC with Id -1 are therefore written back as 0.
        /// </summary>
        internal static int NormalizeId(int id)
        {
            if (id < 0)
            {
                return 0;
            }
            else if (id > FCIDM_SHVIEWLAST)
            {
                return FCIDM_SHVIEWLAST;
            }
            else
            {
                return id;
            }
        }

        public ShellMenuItem(ShellMenu menu, string text)
            : this(menu)
        {
            Text = text;
        }

        /// <summary>
        /// Without a menu, the item gets a child list with no lookup bookkeeping and keeps Id and
        /// Index at 0. With a menu, it takes the menu's next Id and index, even if the caller later
        /// overwrites Id.
        /// </summary>
        public ShellMenuItem(ShellMenu menu)
        {
            if (menu == null)
            {
                Items = new ShellMenuItemList();
            }
            else
            {
                Items = new ShellMenuItemList(menu);
            }
            Menu = menu;
            if (menu != null)
            {
                Id = menu.GetId();
                Index = menu.GetIndex();
            }
            // -1 is the default insertion point; ConvertForIpcDictionary writes Before for any
            // non-zero value, so this default is sent unless the caller changes it to 0.
            InsertBeforeItem = -1;
        }

        public event EventHandler<ShellMenuInvokeEventArgs> Invoke;

        public ShellMenu Menu { get; }

        public virtual ShellMenuItemList Items { get; }

        public IEnumerable<ShellMenuItem> AllItems
        {
            get
            {
                foreach (var item in Items)
                {
                    yield return item;
                    foreach (var child in item.AllItems)
                    {
                        yield return child;
                    }
                }
            }
        }

        public int Id { get; internal set; }

        public int MenuId { get; internal set; }

        public int Index { get; internal set; }

        public virtual int InsertBeforeItem { get; set; }

        public virtual bool InsertBeforeByPosition { get; set; }

        public string NewMenuPlaceholderPath { get; set; }

        public string TopNewMenuPlaceholderPath { get; set; }

        /// <summary>
        /// Inverse view over InsertBeforeByPosition; setting either property sets the other.
        /// </summary>
        public bool InsertBeforeById
        {
            get
            {
                return !InsertBeforeByPosition;
            }
            set
            {
                InsertBeforeByPosition = !value;
            }
        }

        public virtual string Text { get; set; }

        public virtual string Verb { get; set; }

        public virtual string Help { get; set; }

        public virtual MFS State { get; set; }

        public virtual MFT Type { get; set; }

        public virtual IntPtr NativeTag { get; set; }

        public virtual object Tag { get; set; }

        public string DisplayText
        {
            get
            {
                // Strips every ampersand: "&File" gives "File", "A && B" gives "A  B", and null
                // stays null.
                return Text?.Replace("&", string.Empty);
            }
        }

        public IntPtr BitmapHandle
        {
            get
            {
                return _bitmapHandle;
            }
            internal set
            {
                _bitmapHandle = value;
            }
        }

        public HBMMENU BitmapCode
        {
            get
            {
                // Reinterprets the handle as an HBMMENU code by way of int, and the setter does
                // the reverse, so a code set here reads back unchanged.
                return (HBMMENU)(int)BitmapHandle;
            }
            internal set
            {
                BitmapHandle = (IntPtr)(int)value;
            }
        }

        public bool IsRadioCheck
        {
            get
            {
                // Sets or clears only the MFT_RADIOCHECK bit, and the flag properties below follow
                // the same pattern. On a ShellMenuSendToItem these setters throw, because its
                // State and Type setters do.
                return Type.HasFlag(MFT.MFT_RADIOCHECK);
            }
            set
            {
                if (value)
                {
                    Type = Type | MFT.MFT_RADIOCHECK;
                }
                else
                {
                    Type = Type & ~MFT.MFT_RADIOCHECK;
                }
            }
        }

        public bool IsChecked
        {
            get
            {
                return State.HasFlag(MFS.MFS_CHECKED);
            }
            set
            {
                if (value)
                {
                    State = State | MFS.MFS_CHECKED;
                }
                else
                {
                    State = State & ~MFS.MFS_CHECKED;
                }
            }
        }

        public bool IsGrayed
        {
            get
            {
                return State.HasFlag(MFS.MFS_GRAYED);
            }
            set
            {
                if (value)
                {
                    State = State | MFS.MFS_GRAYED;
                }
                else
                {
                    State = State & ~MFS.MFS_GRAYED;
                }
            }
        }

        public bool IsHilite
        {
            get
            {
                return State.HasFlag(MFS.MFS_HILITE);
            }
            set
            {
                if (value)
                {
                    State = State | MFS.MFS_HILITE;
                }
                else
                {
                    State = State & ~MFS.MFS_HILITE;
                }
            }
        }

        public bool IsDefault
        {
            get
            {
                return State.HasFlag(MFS.MFS_DEFAULT);
            }
            set
            {
                if (value)
                {
                    State = State | MFS.MFS_DEFAULT;
                }
                else
                {
                    State = State & ~MFS.MFS_DEFAULT;
                }
            }
        }

        public bool IsSeparator
        {
            get
            {
                return Type.HasFlag(MFT.MFT_SEPARATOR);
            }
            set
            {
                if (value)
                {
                    Type = Type | MFT.MFT_SEPARATOR;
                }
                else
                {
                    Type = Type & ~MFT.MFT_SEPARATOR;
                }
            }
        }

        public virtual ShellMenuItem ImportToMenu(ShellMenu menu)
        {
            if (menu == null)
            {
                throw new ArgumentNullException(nameof(menu));
            }

            // An item already owned by the target menu is returned as-is, not copied.
            if (Menu == menu)
            {
                return this;
            }

            if (this is ShellMenuSendToItem)
            {
                // A SendTo item is recreated rather than copied and carries only InsertBeforeItem,
                // because its other setters throw.
                return new ShellMenuSendToItem { InsertBeforeItem = this.InsertBeforeItem };
            }

            // The constructor draws a new Id and index from the target menu. MenuId, Tag and the
            // insertion settings are copied, while Help, NativeTag and the bitmap handle keep
            // their defaults.
            var newItem = new ShellMenuItem(menu, this.Text);
            newItem.InsertBeforeItem = this.InsertBeforeItem;
            newItem.InsertBeforeByPosition = this.InsertBeforeByPosition;
            newItem.NewMenuPlaceholderPath = this.NewMenuPlaceholderPath;
            newItem.TopNewMenuPlaceholderPath = this.TopNewMenuPlaceholderPath;
            newItem.InsertBeforeById = this.InsertBeforeById;
            newItem.Text = this.Text;
            newItem.Verb = this.Verb;
            newItem.State = this.State;
            newItem.Type = this.Type;
            newItem.Tag = this.Tag;
            newItem.MenuId = this.MenuId;

            // Children are imported recursively and added to the copy's list, which belongs to the
            // target menu and so registers them in its Id lookup. The copy itself is registered
            // only once the caller adds it to a list.
            foreach (var item in Items)
            {
                var importedItem = item.ImportToMenu(menu);
                newItem.Items.Add(importedItem);
            }
            return newItem;
        }

        /// <summary>
        /// Returns false for zero and for any value equal to a defined HBMMENU code, and true for
        /// anything else, so predefined menu bitmap codes are not counted as bitmaps.
        /// </summary>
        public static bool IsBitmap(IntPtr bitmapHandle)
        {
            if (bitmapHandle == IntPtr.Zero)
            {
                return false;
            }

            var codes = Enum.GetValues(typeof(HBMMENU));
            foreach (int knownCode in codes)
            {
                if (bitmapHandle == (IntPtr)knownCode)
                {
                    return false;
                }
            }
            return true;
        }

        internal void OnInvoke(ShellMenuInvokeEventArgs e)
        {
            // Passes this item as the sender; subclasses can override the protected overload to
            // change how Invoke is raised.
            OnInvoke(this, e);
        }

        protected virtual void OnInvoke(object sender, ShellMenuInvokeEventArgs e)
        {
            Invoke?.Invoke(sender, e);
        }

        public override string ToString()
        {
            return Text;
        }

        protected virtual void Dispose(bool disposing)
        {
            // Marks the instance disposed the first time; later calls change nothing.
            if (!_disposedValue)
            {
                _disposedValue = true;
            }
        }

        ~ShellMenuItem()
        {
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Passing null to the base constructor leaves Id at 0 with no owning menu. The empty child
    /// list is locked, and the list methods never add this item to a menu's Id lookup.
    /// </summary>
    public sealed class ShellMenuSendToItem : ShellMenuItem
    {
        public ShellMenuSendToItem() :
            base(null)
        {
            Items.IsReadOnly = true;
        }

        /// <summary>
        /// The setters on these overrides throw NotSupportedException, which also makes IsChecked,
        /// IsSeparator and the other flag setters throw on this type.
        /// </summary>
        public override string Help
        {
            get => base.Help;
            set => throw new NotSupportedException();
        }

        public override bool InsertBeforeByPosition
        {
            get => base.InsertBeforeByPosition;
            set => throw new NotSupportedException();
        }

        public override IntPtr NativeTag
        {
            get => base.NativeTag;
            set => throw new NotSupportedException();
        }

        public override MFS State
        {
            get => base.State;
            set => throw new NotSupportedException();
        }

        public override object Tag
        {
            get => base.Tag;
            set => throw new NotSupportedException();
        }

        public override string Text
        {
            get => base.Text;
            set => throw new NotSupportedException();
        }

        public override MFT Type
        {
            get => base.Type;
            set => throw new NotSupportedException();
        }

        public override string ToString()
        {
            return "SendTo";
        }
    }

    /// <summary>
    /// Fixed getters report a grayed separator with no text or verb. The setters are inherited, so
    /// assigned values, such as those written by FillFromIpcDictionary, are stored but never
    /// returned.
    /// </summary>
    public sealed class ShellMenuSeparatorItem : ShellMenuItem
    {
        public ShellMenuSeparatorItem() :
            base(null)
        {
            Items.IsReadOnly = true;
        }

        public override MFS State
        {
            get => MFS.MFS_GRAYED;
        }

        public override MFT Type
        {
            get => MFT.MFT_SEPARATOR;
        }

        public override string Text
        {
            get => null;
        }

        public override string Verb
        {
            get => null;
        }

        public override string ToString()
        {
            return "-";
        }
    }
}
