/*
 * Models a context menu as a tree of ShellMenuItem objects and hands out sequential item Ids and
 * indexes. It records which Ids to remove and which item states to change, and routes invocations
 * to handlers. Items enter the tree through ShellMenuItemList, which registers them in _byId so
 * GetById can find them. FromIpcValue rebuilds a menu from an IPC array, and the
 * IIpcDictionaryConvertible implementation turns the items back into one. Invoke gives menu-level
 * InvokeItem handlers the first chance and falls back to the chosen item's own handler, while the
 * Trace methods render the tree as indented text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{
    public sealed class ShellMenu : Ipc.IIpcDictionaryConvertible
    {
        internal Ipc.IpcCookie _cookie;
        /// <summary>
        /// Ids queued for removal; because this is a HashSet, adding the same Id twice keeps one
        /// entry.
        /// </summary>
        private readonly HashSet<int> _removedIds = [];
        /// <summary>
        /// Requested state per item Id; a later request for the same Id replaces the earlier one.
        /// </summary>
        private readonly Dictionary<int, MFS> _changedStates = [];

        /// <summary>
        /// Id-to-item lookup kept in step by the Add, Insert, Remove, RemoveAt, Clear and indexer
        /// members of ShellMenuItemList; those members do not add separators or SendTo items to it.
        /// </summary>
        internal Dictionary<int, ShellMenuItem> _byId = [];

        private ShellMenu(ShellFolderServer server, CMF flags, ShellMenuMergeType mergeType)
        {
            Server = server;
            // Ids start at 1 and indexes at 0, so the first three items created for this menu get
            // Ids 1, 2, 3 and indexes 0, 1, 2.
            CurrentId = 1;
            Items = new ShellMenuItemList(this);
            Flags = flags;
            MergeType = mergeType;
        }

        /// <summary>
        /// Uses CMF_RESERVED as the flags value when the caller supplies none.
        /// </summary>
        internal ShellMenu(ShellFolderServer server, ShellMenuMergeType mergeType)
            : this(server, CMF.CMF_RESERVED, mergeType)
        {
        }

        internal static ShellMenu FromIpcValue(ShellFolderServer server, CMF flags, object value, ShellMenuMergeType mergeType)
        {
            // The resulting Items list is read-only, because FillFromIpcDictionary locks it after
            // loading; a value that is not an object array loads nothing but still locks the list.
            var empty = new ShellMenu(server, flags, mergeType);
            empty.Items.FillFromIpcDictionary(value as object[]);
            return empty;
        }

        internal bool NewMenuAdded { get; set; }

        public ShellFolderServer Server { get; }

        public ShellMenuMergeType MergeType { get; }

        public CMF Flags { get; }

        internal int CurrentId { get; set; }

        internal int CurrentIndex { get; set; }

        public ShellMenuItemList Items { get; }

        /// <summary>
        /// Walks the tree depth first, yielding each item before its descendants: a top item A with
        /// child B, followed by C, yields A, B, C.
        /// </summary>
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

        public IEnumerable<int> AllItemsIds
        {
            get
            {
                return AllItems.Select(i => i.Id);
            }
        }

        public IEnumerable<int> AllItemsMenuIds
        {
            get
            {
                return AllItems.Select(i => i.MenuId);
            }
        }

        /// <summary>
        /// Returns the backing set itself, so changes made through this view change what the menu
        /// records.
        /// </summary>
        public ICollection<int> RemovedIds
        {
            get
            {
                return _removedIds;
            }
        }

        public IDictionary<int, MFS> ChangedStates
        {
            get
            {
                return _changedStates;
            }
        }

        public event EventHandler<ShellMenuInvokeEventArgs> InvokeItem;

        /// <summary>
        /// The predicate returns the new state for an item, or null to skip it; matches are
        /// recorded by item Id, and a later call overwrites an earlier state for the same Id.
        /// </summary>
        public void ChangeStatesWhere(IEnumerable<ShellMenuItem> items, Func<ShellMenuItem, MFS?> predicate)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }
            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            foreach (var item in items)
            {
                var expectedState = predicate(item);
                if (expectedState.HasValue)
                {
                    _changedStates[item.Id] = expectedState.Value;
                }
            }
        }

        /// <summary>
        /// A null predicate selects every item in the sequence.
        /// </summary>
        public void RemoveIdsWhere(IEnumerable<ShellMenuItem> items, Func<ShellMenuItem, bool> predicate)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            foreach (var item in items)
            {
                if ((predicate == null) || (predicate(item)))
                {
                    _removedIds.Add(item.Id);
                }
            }
        }

        /// <summary>
        /// A null sequence is ignored; the values go into the same set that RemoveIdsWhere fills.
        /// </summary>
        public void RemoveIdsRange(IEnumerable<int> menuIds)
        {
            if (menuIds == null)
            {
                return;
            }
            foreach (var id in menuIds)
            {
                _removedIds.Add(id);
            }
        }

        /// <summary>
        /// Post-increment: returns the current value and then advances it, so successive calls on
        /// one menu return 1, 2, 3 and so on unless CurrentId is reassigned.
        /// </summary>
        internal int GetId()
        {
            return CurrentId++;
        }

        internal int GetIndex()
        {
            return CurrentIndex++;
        }

        object Ipc.IIpcDictionaryConvertible.Convert()
        {
            // Returns null for a menu with no items.
            return Items.ConvertForIpcDictionary();
        }

        /// <summary>
        /// The argument is used as an Id key. Returns null when nothing is registered under it,
        /// which includes separators and SendTo items.
        /// </summary>
        public ShellMenuItem GetById(int index)
        {
            _byId.TryGetValue(index, out var value);
            return value;
        }

        public ShellMenuItem GetByVerb(string verb)
        {
            if (verb == null)
            {
                return null;
            }
            // Searches the whole tree in AllItems order and returns the first case-insensitive
            // match; items whose Verb is null never match.
            return AllItems.FirstOrDefault(x => verb.Equals(x.Verb, StringComparison.InvariantCultureIgnoreCase));
        }

        public void Merge(IEnumerable<ShellMenuItem> items)
        {
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                // ImportToMenu returns items that already belong to this menu unchanged and copies
                // the others with fresh Ids from this menu. Add throws if Items is read-only, as
                // it is on a menu built by FromIpcValue.
                var newItem = item.ImportToMenu(this);
                Items.Add(newItem);
            }
        }

        public void MergeNewMenu()
        {
            ShellMenuItemList newMenuItems;
            // On an STA thread the ExtractNewMenu result is obtained directly. Otherwise the call
            // runs through WindowsUtilities.DoModelessAsync on a thread-pool task, and the caller
            // blocks on Result until it finishes.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                newMenuItems = ShellUtilities.ExtractNewMenu(includeNewMenuItem: true, includeBitmaps: true);
            }
            else
            {
                newMenuItems = Task.Run(async () =>
                {
                    return await WindowsUtilities.DoModelessAsync(
                        () => ShellUtilities.ExtractNewMenu(includeNewMenuItem: true, includeBitmaps: true));
                }).Result;
            }
            Merge(newMenuItems);
        }

        /// <summary>
        /// Same as subscribing to InvokeItem, except that a null handler is rejected.
        /// </summary>
        public void AddInvokeItemHandler(EventHandler<ShellMenuInvokeEventArgs> handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            InvokeItem += handler;
        }

        internal bool Invoke(ShellMenuInvokeEventArgs e)
        {
            // Menu-level handlers run first. The args start at E_NOTIMPL, so only a handler that
            // sets HResult to S_OK prevents the item's own handler from running.
            InvokeItem?.Invoke(this, e);
            if (e.HResult == HResults.S_OK)
            {
                return true;
            }

            // Any HResult other than S_OK left by the menu handlers falls through to the item.
            // False means neither level reported S_OK, which includes the case where MenuItem is
            // null.
            var menuItem = e.MenuItem;
            if (menuItem != null)
            {
                menuItem.OnInvoke(e);
                if (e.HResult == HResults.S_OK)
                {
                    return true;
                }
            }

            return false;
        }

        public string Trace()
        {
            return Trace(Items);
        }

        /// <summary>
        /// Renders the items into a string starting at indent level 0.
        /// </summary>
        public static string Trace(IEnumerable<ShellMenuItem> items)
        {
            using (var writer = new StringWriter())
            {
                Trace(items, 0, writer);
                return writer.ToString();
            }
        }

        public static void Trace(IEnumerable<ShellMenuItem> items, int indent, TextWriter writer)
        {
            // The .NET Core format leaves MenuId out of each line.
            if (Client.Installer.IsNetCore)
            {
                TraceNetCore(items, indent, writer);
            }
            else
            {
                TraceNetFramework(items, indent, writer);
            }
        }

        public static void TraceNetFramework(IEnumerable<ShellMenuItem> items, int indent, TextWriter writer)
        {
            // Null items write nothing, but a null writer throws even for an empty sequence.
            if (items == null)
            {
                return;
            }
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            var indentString = new string(' ', indent);
            foreach (var item in items)
            {
                writer.Write(indentString);
                // Example: Text "&Open", Index 0, Id 1, MenuId 5 on an enabled string item with
                // Verb "open" gives "+ `Open` (0/1/5) [open]"; the Core variant gives "+ `Open`
                // (0/1) [open]".
                var itemString = $"+ `{item.DisplayText}` ({item.Index}/{item.Id}/{item.MenuId})";
                if (item.BitmapHandle != IntPtr.Zero) { itemString = itemString + " HBITMAP(" + item.BitmapHandle.ToString() + ")"; }
                if (item.State != MFS.MFS_ENABLED) { itemString = itemString + " " + item.State.ToString(); }
                if (item.Type != MFT.MFT_STRING) { itemString = itemString + " " + item.Type.ToString(); }
                if (!string.IsNullOrWhiteSpace(item.Verb)) { itemString = itemString + " [" + item.Verb + "]"; }
                writer.WriteLine(itemString);
                // Children are indented by one more space per nesting level.
                TraceNetFramework(item.Items, indent + 1, writer);
            }
        }

        public static void TraceNetCore(IEnumerable<ShellMenuItem> items, int indent, TextWriter writer)
        {
            if (items == null)
            {
                return;
            }
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            var indentString = new string(' ', indent);
            foreach (var item in items)
            {
                writer.Write(indentString);
                var itemString = $"+ `{item.DisplayText}` ({item.Index}/{item.Id})";
                if (item.BitmapHandle != IntPtr.Zero) { itemString = itemString + " HBITMAP(" + item.BitmapHandle.ToString() + ")"; }
                if (item.State != MFS.MFS_ENABLED) { itemString = itemString + " " + item.State.ToString(); }
                if (item.Type != MFT.MFT_STRING) { itemString = itemString + " " + item.Type.ToString(); }
                if (!string.IsNullOrWhiteSpace(item.Verb)) { itemString = itemString + " [" + item.Verb + "]"; }
                writer.WriteLine(itemString);
                TraceNetCore(item.Items, indent + 1, writer);
            }
        }
    }
}
