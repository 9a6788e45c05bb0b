/*
 * Exposes core objects (CMenuItem, COverlayIcon, CSelectedItem) through public wrapper types and
 * typed list views, and adds Core types for assembly-resource thumbnails, association keys,
 * byte-keyed item ids and command-exec event data. Each list view keeps an untyped IList of core
 * objects. Writes unwrap a wrapper to its core object before storing it, reads wrap the stored
 * core object in a new wrapper, and the typed enumerators wrap each element as Current is read.
 * Wrapper properties forward to the core object and rethrow CoreException as ZenteVanException.
 * Read-only views reject each mutating call with NotSupportedException but still allow lookups,
 * enumeration and cloning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using nsoftware.core;
using nsoftware.core.j2cs;
using callback.ZenteVan.Core;
using callback.ZenteVan.Core.Utilities;
using System.Runtime.InteropServices;
using System.Text;
using System.Diagnostics;
using callback.ZenteVan.Core.WindowsShell;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Threading;
using System.Reflection.Emit;
using Interlocked = System.Threading.Interlocked;
using Encoding = System.Text.Encoding;

namespace callback.ZenteVan {
/* MenuItemList.cs */
    public sealed class  MenuItemList : ICloneable, IList<MenuItem>, ICollection<MenuItem>, IEnumerable<MenuItem>, IEnumerable, IList, ICollection
    {
        /// <summary>
        /// Backing list of core objects. Every write from this class goes through UnwrapHelper, so
        /// it stores only CMenuItem instances or null. The list passed to the constructor is kept
        /// by reference, so changes made through either side show in the other.
        /// </summary>
        private IList m_List;
        /// <summary>
        /// Fixed at construction. When true, each mutating member throws before touching m_List.
        /// Clone carries the flag over to the copy.
        /// </summary>
        private bool readOnly;

        /// <summary>
        /// Internal: only code in this assembly builds a view over an existing IList, and it picks
        /// whether the view may be changed.
        /// </summary>
        internal MenuItemList(IList list, bool readOnly) {
            m_List = list;
            this.readOnly = readOnly;
        }

        public void Add(MenuItem value)
        {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            // The core object is stored, not the wrapper; a null value is stored as null.
            m_List.Add(UnwrapHelper(value));
        }

        public bool Contains(MenuItem value)
        {
            // The lookup compares core objects inside m_List. A wrapper read earlier from the
            // indexer therefore matches its entry, even though each read creates a new MenuItem.
            return m_List.Contains(UnwrapHelper(value));
        }

        public int IndexOf(MenuItem value)
        {
            return m_List.IndexOf(UnwrapHelper(value));
        }

        public void Insert(int index, MenuItem value)
        {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Insert(index, UnwrapHelper(value));
        }

        public bool Remove(MenuItem value)
        {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            // Presence is checked first because IList.Remove returns nothing. The result is
            // whether an equal entry existed before the removal.
            bool contained = m_List.Contains(UnwrapHelper(value));
            m_List.Remove(UnwrapHelper(value));
            return contained;
        }

        public void CopyTo(MenuItem[] array, int index)
        {
            // The typed enumerator already yields MenuItem wrappers, and WrapHelper hands them
            // back unchanged because Wrap passes MenuItem inputs through. Copying stops when
            // either the list or the array runs out, so a short array gets only a prefix and no
            // error. Example: 5 items, array length 4, index 2 copies items 0 and 1 into slots 2
            // and 3.
            IEnumerator enumerator = GetEnumerator();
            while (enumerator.MoveNext() && (index < array.Length))
            {
                array.SetValue(WrapHelper(enumerator.Current), index++);
            }
        }

        public IEnumerator<MenuItem> GetEnumerator()
        {
            // Passes the static Wrap method as the WrapUnwrap delegate, so each element is wrapped
            // only when Current is read.
            return new MenuItemEnumerator(m_List.GetEnumerator(), Wrap);
        }

        /// <summary>
        /// Non-generic IList entry point. It accepts a MenuItem or a raw CMenuItem, because Unwrap
        /// passes core objects through. Any other type fails the MenuItem cast with
        /// InvalidCastException. The returned index comes from the backing list.
        /// </summary>
        public int Add(object value)
        {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            return m_List.Add(UnwrapHelper(value));
        }

        public bool Contains(object value)
        {
            return m_List.Contains(UnwrapHelper(value));
        }

        public int IndexOf(object value)
        {
            return m_List.IndexOf(UnwrapHelper(value));
        }

        public void Insert(int index, object value)
        {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Insert(index, UnwrapHelper(value));
        }

        object IList.this[int index]
        {
            // Wraps on every read, so two reads of one index give two distinct MenuItem objects
            // over the same core object.
            get { return WrapHelper(m_List[index]); }
            set {
                if (readOnly)
                {
                    throw new NotSupportedException("Operation prohibited: list is read-only.");
                }
                m_List[index] = UnwrapHelper(value);
            }
        }

        public void Remove(object value)
        {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Remove(UnwrapHelper(value));
        }

        /// <summary>
        /// Unlike the typed overload, this walks m_List directly and wraps each raw element itself.
        /// The same stop-at-the-end-of-the-array rule applies.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            IEnumerator enumerator = m_List.GetEnumerator();
            while (enumerator.MoveNext() && (index < array.Length))
            {
                array.SetValue(WrapHelper(enumerator.Current), index++);
            }
        }

        /// <summary>
        /// Turns a stored element into what callers see. An existing MenuItem is returned as-is;
        /// anything else must be a CMenuItem, or the cast throws InvalidCastException.
        /// </summary>
        private static object Wrap(object o)
        {
            if (o is MenuItem) return o;
            return new MenuItem((CMenuItem)o);
        }

        /// <summary>
        /// Inverse of Wrap. A CMenuItem passes through, a MenuItem yields the core object it holds,
        /// and any other type throws InvalidCastException.
        /// </summary>
        private static object Unwrap(object o)
        {
            if (o is CMenuItem) return o;
            return ((MenuItem)o).Unwrap();
        }

        /// <summary>
        /// Keeps null elements as null. Without this check, Wrap would build a MenuItem around a
        /// null core object.
        /// </summary>
        private object WrapHelper(object o)
        {
            return o != null? Wrap(o): null;
        }

        /// <summary>
        /// Keeps null as null. Without this check, Unwrap would cast null to MenuItem and then call
        /// Unwrap on it.
        /// </summary>
        private object UnwrapHelper(object o)
        {
            return o != null? Unwrap(o): null;
        }

        public int Count {
            get { return m_List.Count; }
        }

        /// <summary>
        /// Synchronization is delegated to the backing list, so locking SyncRoot coordinates with
        /// any other code sharing that list.
        /// </summary>
        public bool IsSynchronized {
            get { return m_List.IsSynchronized; }
        }

        public object SyncRoot {
            get { return m_List.SyncRoot; }
        }

        /// <summary>
        /// Adds each item's Clone rather than the item itself. Each Add applies the read-only
        /// check, so on a read-only view the first item throws before anything is added. An empty
        /// source adds nothing and raises nothing.
        /// </summary>
        public void AddRange(MenuItemList coll) {
            foreach (MenuItem item in coll)
            {
                Add((MenuItem) item.Clone());
            }
        }

        public void Clear() {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Clear();
        }

        public bool IsFixedSize {
            get { return m_List.IsFixedSize; }
        }

        /// <summary>
        /// Reports this view's flag, not the backing list's own IsReadOnly. A writable IList can
        /// therefore be exposed read-only.
        /// </summary>
        public bool IsReadOnly {
            get { return readOnly; }
        }

        public void RemoveAt(int index) {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.RemoveAt(index);
        }

        public MenuItem this[int index] {
            // The cast cannot fail, because WrapHelper returns either null or a MenuItem from
            // Wrap.
            get { return (MenuItem)WrapHelper(m_List[index]); }
            set {
                if (readOnly)
                {
                    throw new NotSupportedException("Operation prohibited: list is read-only.");
                }
                m_List[index] = UnwrapHelper(value);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic path uses WrappedEnumerator with the same Wrap delegate, so a plain
            // foreach over IEnumerable also yields wrappers.
            return new WrappedEnumerator(this.m_List.GetEnumerator(), new WrapUnwrap(Wrap));
        }

        public object Clone()
        {
            // Fills a new JavaVector with the core object of each element's Clone, so the copy has
            // its own backing list. Passing readOnly on means cloning a read-only view gives a
            // read-only copy.
            JavaVector newList = new JavaVector();

            for (int i = 0; i < this.Count; i++)
                newList.Add(UnwrapHelper(this[i].Clone()));

            return new MenuItemList(newList, this.readOnly);
        }
    }

    /// <summary>
    /// Adapts a raw enumerator over core objects into IEnumerator&lt;MenuItem&gt;, applying the
    /// given wrap delegate each time Current is read.
    /// </summary>
    public class MenuItemEnumerator : IEnumerator<MenuItem>, IEnumerator, IDisposable
    {
        private IEnumerator m_Enumerator;
        private WrapUnwrap Wrap;

        internal MenuItemEnumerator(IEnumerator enumerator, WrapUnwrap wrap) {
            this.m_Enumerator = enumerator;
            this.Wrap = wrap;
        }

        protected object WrapHelper(object o)
        {
            return o != null ? Wrap(o) : null;
        }

        public MenuItem Current {
            // Wrapped on each access, so reading Current twice in one step gives two wrapper
            // objects over one core object.
            get { return (MenuItem)WrapHelper(m_Enumerator.Current); }
        }

        object IEnumerator.Current
        {
            get { return WrapHelper(m_Enumerator.Current); }
        }

        /// <summary>
        /// Position lives entirely in the inner enumerator; this class keeps no state besides the
        /// delegate.
        /// </summary>
        public bool MoveNext() {
            return m_Enumerator.MoveNext();
        }

        public void Reset() {
            m_Enumerator.Reset();
        }

        public void Dispose() {
            // Only drops the reference; the inner enumerator is not disposed here. The instance
            // cannot be advanced afterward.
            this.m_Enumerator = null;
        }
    }
/* EndMenuItemList.cs */
/* OverlayIcon.cs */
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class OverlayIcon : ICloneable, IDisposable, ISelfDescriptor {
        /// <summary>
        /// Core object holding the real state; every property reads and writes through it. Dispose
        /// sets it to null.
        /// </summary>
        private COverlayIcon obj;

        /// <summary>
        /// Keeps the core object by reference. A list that stores this core object and the wrapper
        /// therefore see the same state.
        /// </summary>
        internal OverlayIcon(COverlayIcon obj) {
            this.obj = obj;
        }

        /// <summary>
        /// Hands the core object back so OverlayIconList can store it instead of the wrapper.
        /// </summary>
        internal COverlayIcon Unwrap()
        {
            return this.obj;
        }

        /// <summary>
        /// DefaultValue only tells designers and serializers which value counts as unchanged. The
        /// actual starting value comes from the core object.
        /// </summary>
        [DefaultValue(false)]
        public bool Enabled {
            get {
                // CoreException is rethrown as ZenteVanException so callers see one exception
                // type. All properties below follow the same pattern.
                try {
                    return obj.GetEnabled();
                }
                catch (CoreException ex) {
                    throw new ZenteVanException(ex);
                }
            }
            set {
                try {
                    obj.SetEnabled(value);
                }
                catch (CoreException ex) {
                    throw new ZenteVanException(ex);
                }
            }
        }

        /// <summary>
        /// The -1 here is designer metadata only. Any validation happens in the core object's
        /// setter, and its failures surface as ZenteVanException.
        /// </summary>
        [DefaultValue(-1)]
        public int IconIndex {
            get {
                try {
                    return obj.GetIconIndex();
                }
                catch (CoreException ex) {
                    throw new ZenteVanException(ex);
                }
            }
            set {
                try {
                    obj.SetIconIndex(value);
                }
                catch (CoreException ex) {
                    throw new ZenteVanException(ex);
                }
            }
        }

        [DefaultValue("")]
        public string IconPath {
            get {
                try {
                    return obj.GetIconPath();
                }
                catch (CoreException ex) {
                    throw new ZenteVanException(ex);
                }
            }
            set {
                try {
                    obj.SetIconPath(value);
                }
                catch (CoreException ex) {
                    throw new ZenteVanException(ex);
                }
            }
        }

        [DefaultValue(0)]
        public int Priority {
            get {
                try {
                    return obj.GetPriority();
                }
                catch (CoreException ex) {
                    throw new ZenteVanException(ex);
                }
            }
            set {
                try {
                    obj.SetPriority(value);
                }
                catch (CoreException ex) {
                    throw new ZenteVanException(ex);
                }
            }
        }

        /// <summary>
        /// Disposes the core object only if it implements IDisposable, then clears the reference. A
        /// second call does nothing more because obj is already null.
        /// </summary>
        public void Dispose() {
            if (obj != null && (obj as IDisposable) != null)
                ((IDisposable) obj).Dispose();
            obj = null;
        }

        /// <summary>
        /// Wraps whatever the core object's Clone returns in a new OverlayIcon.
        /// </summary>
        public object Clone() {
            return new OverlayIcon(obj.Clone());
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public string[] GetDescriptiveProps() {
            if ((object)obj is ISelfDescriptor)
                return ((ISelfDescriptor)(object)obj).GetDescriptiveProps();

            else return new string[0];
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool GetShouldSerialize() {
            if ((object)obj is ISelfDescriptor)
                return ((ISelfDescriptor)(object)obj).GetShouldSerialize();

            else return false;
        }
    }
/* EndOverlayIcon.cs */
/* OverlayIconList.cs */
    public sealed class  OverlayIconList : ICloneable, IList<OverlayIcon>, ICollection<OverlayIcon>, IEnumerable<OverlayIcon>, IEnumerable, IList, ICollection
    {
        /// <summary>
        /// Same wrap-on-read, unwrap-on-write scheme as MenuItemList, here over COverlayIcon core
        /// objects kept by reference from the constructor.
        /// </summary>
        private IList m_List;
        private bool readOnly;

        internal OverlayIconList(IList list, bool readOnly) {
            m_List = list;
            this.readOnly = readOnly;
        }

        public void Add(OverlayIcon value)
        {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Add(UnwrapHelper(value));
        }

        public bool Contains(OverlayIcon value)
        {
            return m_List.Contains(UnwrapHelper(value));
        }

        public int IndexOf(OverlayIcon value)
        {
            return m_List.IndexOf(UnwrapHelper(value));
        }

        public void Insert(int index, OverlayIcon value)
        {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Insert(index, UnwrapHelper(value));
        }

        public bool Remove(OverlayIcon value)
        {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            // The bool reflects presence before removal, since the underlying Remove gives no
            // result.
            bool contained = m_List.Contains(UnwrapHelper(value));
            m_List.Remove(UnwrapHelper(value));
            return contained;
        }

        public void CopyTo(OverlayIcon[] array, int index)
        {
            // Items from the typed enumerator are already wrapped, so WrapHelper returns them
            // unchanged. Copying ends at whichever runs out first, the list or the array.
            IEnumerator enumerator = GetEnumerator();
            while (enumerator.MoveNext() && (index < array.Length))
            {
                array.SetValue(WrapHelper(enumerator.Current), index++);
            }
        }

        public IEnumerator<OverlayIcon> GetEnumerator()
        {
            return new OverlayIconEnumerator(m_List.GetEnumerator(), Wrap);
        }

        public int Add(object value)
        {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            return m_List.Add(UnwrapHelper(value));
        }

        public bool Contains(object value)
        {
            return m_List.Contains(UnwrapHelper(value));
        }

        public int IndexOf(object value)
        {
            return m_List.IndexOf(UnwrapHelper(value));
        }

        public void Insert(int index, object value)
        {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Insert(index, UnwrapHelper(value));
        }

        object IList.this[int index]
        {
            get { return WrapHelper(m_List[index]); }
            set {
                if (readOnly)
                {
                    throw new NotSupportedException("Operation prohibited: list is read-only.");
                }
                m_List[index] = UnwrapHelper(value);
            }
        }

        public void Remove(object value)
        {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Remove(UnwrapHelper(value));
        }

        public void CopyTo(Array array, int index)
        {
            IEnumerator enumerator = m_List.GetEnumerator();
            while (enumerator.MoveNext() && (index < array.Length))
            {
                array.SetValue(WrapHelper(enumerator.Current), index++);
            }
        }

        private static object Wrap(object o)
        {
            if (o is OverlayIcon) return o;
            // A non-null element that is neither OverlayIcon nor COverlayIcon makes this cast
            // throw InvalidCastException.
            return new OverlayIcon((COverlayIcon)o);
        }

        private static object Unwrap(object o)
        {
            if (o is COverlayIcon) return o;
            return ((OverlayIcon)o).Unwrap();
        }

        private object WrapHelper(object o)
        {
            return o != null? Wrap(o): null;
        }

        private object UnwrapHelper(object o)
        {
            return o != null? Unwrap(o): null;
        }

        public int Count {
            get { return m_List.Count; }
        }

        public bool IsSynchronized {
            get { return m_List.IsSynchronized; }
        }

        public object SyncRoot {
            get { return m_List.SyncRoot; }
        }

        public void AddRange(OverlayIconList coll) {
            // Each added item is a Clone of the source item. A read-only target throws on the
            // first Add.
            foreach (OverlayIcon item in coll)
            {
                Add((OverlayIcon) item.Clone());
            }
        }

        public void Clear() {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Clear();
        }

        public bool IsFixedSize {
            get { return m_List.IsFixedSize; }
        }

        public bool IsReadOnly {
            get { return readOnly; }
        }

        public void RemoveAt(int index) {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.RemoveAt(index);
        }

        public OverlayIcon this[int index] {
            get { return (OverlayIcon)WrapHelper(m_List[index]); }
            set {
                if (readOnly)
                {
                    throw new NotSupportedException("Operation prohibited: list is read-only.");
                }
                m_List[index] = UnwrapHelper(value);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new WrappedEnumerator(this.m_List.GetEnumerator(), new WrapUnwrap(Wrap));
        }

        public object Clone()
        {
            JavaVector newList = new JavaVector();

            // The clone gets its own JavaVector of cloned core objects and keeps this view's
            // read-only flag.
            for (int i = 0; i < this.Count; i++)
                newList.Add(UnwrapHelper(this[i].Clone()));

            return new OverlayIconList(newList, this.readOnly);
        }
    }

    public class OverlayIconEnumerator : IEnumerator<OverlayIcon>, IEnumerator, IDisposable
    {
        private IEnumerator m_Enumerator;
        private WrapUnwrap Wrap;

        internal OverlayIconEnumerator(IEnumerator enumerator, WrapUnwrap wrap) {
            this.m_Enumerator = enumerator;
            this.Wrap = wrap;
        }

        protected object WrapHelper(object o)
        {
            return o != null ? Wrap(o) : null;
        }

        public OverlayIcon Current {
            get { return (OverlayIcon)WrapHelper(m_Enumerator.Current); }
        }

        object IEnumerator.Current
        {
            get { return WrapHelper(m_Enumerator.Current); }
        }

        public bool MoveNext() {
            return m_Enumerator.MoveNext();
        }

        public void Reset() {
            m_Enumerator.Reset();
        }

        public void Dispose() {
            this.m_Enumerator = null;
        }
    }
/* EndOverlayIconList.cs */
/* SelectedItem.cs */
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class SelectedItem : ICloneable, IDisposable, ISelfDescriptor {
        /// <summary>
        /// Core selection record. The wrapper only exposes getters, so a SelectedItem never changes
        /// it.
        /// </summary>
        private CSelectedItem obj;

        internal SelectedItem(CSelectedItem obj) {
            this.obj = obj;
        }

        internal CSelectedItem Unwrap()
        {
            return this.obj;
        }

        /// <summary>
        /// FileName, Id and PIDL are getters only; each read asks the core object again rather than
        /// caching.
        /// </summary>
        [DefaultValue("")]
        public string FileName {
            get {
                try {
                    return obj.GetFileName();
                }
                catch (CoreException ex) {
                    throw new ZenteVanException(ex);
                }
            }
        }

        [DefaultValue("")]
        public string Id {
            get {
                try {
                    return obj.GetId();
                }
                catch (CoreException ex) {
                    throw new ZenteVanException(ex);
                }
            }
        }

        public byte[] PIDL {
            get {
                try {
                    return obj.GetPIDL();
                }
                catch (CoreException ex) {
                    throw new ZenteVanException(ex);
                }
            }
        }

        public void Dispose() {
            if (obj != null && (obj as IDisposable) != null)
                ((IDisposable) obj).Dispose();
            obj = null;
        }

        public object Clone() {
            return new SelectedItem(obj.Clone());
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public string[] GetDescriptiveProps() {
            if ((object)obj is ISelfDescriptor)
                return ((ISelfDescriptor)(object)obj).GetDescriptiveProps();

            else return new string[0];
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool GetShouldSerialize() {
            if ((object)obj is ISelfDescriptor)
                return ((ISelfDescriptor)(object)obj).GetShouldSerialize();

            else return false;
        }
    }
/* EndSelectedItem.cs */
/* SelectedItemList.cs */
    public sealed class  SelectedItemList : ICloneable, IList<SelectedItem>, ICollection<SelectedItem>, IEnumerable<SelectedItem>, IEnumerable, IList, ICollection
    {
        /// <summary>
        /// Same wrap-on-read, unwrap-on-write scheme as the other lists, here over CSelectedItem
        /// core objects.
        /// </summary>
        private IList m_List;
        private bool readOnly;

        internal SelectedItemList(IList list, bool readOnly) {
            m_List = list;
            this.readOnly = readOnly;
        }

        public void Add(SelectedItem value)
        {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Add(UnwrapHelper(value));
        }

        public bool Contains(SelectedItem value)
        {
            return m_List.Contains(UnwrapHelper(value));
        }

        public int IndexOf(SelectedItem value)
        {
            return m_List.IndexOf(UnwrapHelper(value));
        }

        public void Insert(int index, SelectedItem value)
        {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Insert(index, UnwrapHelper(value));
        }

        public bool Remove(SelectedItem value)
        {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            // Presence is tested before removal so the caller learns whether anything was removed.
            bool contained = m_List.Contains(UnwrapHelper(value));
            m_List.Remove(UnwrapHelper(value));
            return contained;
        }

        public void CopyTo(SelectedItem[] array, int index)
        {
            IEnumerator enumerator = GetEnumerator();
            while (enumerator.MoveNext() && (index < array.Length))
            {
                array.SetValue(WrapHelper(enumerator.Current), index++);
            }
        }

        public IEnumerator<SelectedItem> GetEnumerator()
        {
            return new SelectedItemEnumerator(m_List.GetEnumerator(), Wrap);
        }

        public int Add(object value)
        {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            return m_List.Add(UnwrapHelper(value));
        }

        public bool Contains(object value)
        {
            return m_List.Contains(UnwrapHelper(value));
        }

        public int IndexOf(object value)
        {
            return m_List.IndexOf(UnwrapHelper(value));
        }

        public void Insert(int index, object value)
        {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Insert(index, UnwrapHelper(value));
        }

        object IList.this[int index]
        {
            get { return WrapHelper(m_List[index]); }
            set {
                if (readOnly)
                {
                    throw new NotSupportedException("Operation prohibited: list is read-only.");
                }
                m_List[index] = UnwrapHelper(value);
            }
        }

        public void Remove(object value)
        {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Remove(UnwrapHelper(value));
        }

        public void CopyTo(Array array, int index)
        {
            IEnumerator enumerator = m_List.GetEnumerator();
            while (enumerator.MoveNext() && (index < array.Length))
            {
                array.SetValue(WrapHelper(enumerator.Current), index++);
            }
        }

        private static object Wrap(object o)
        {
            if (o is SelectedItem) return o;
            return new SelectedItem((CSelectedItem)o);
        }

        private static object Unwrap(object o)
        {
            if (o is CSelectedItem) return o;
            // Any type other than SelectedItem or CSelectedItem fails this cast with
            // InvalidCastException.
            return ((SelectedItem)o).Unwrap();
        }

        private object WrapHelper(object o)
        {
            return o != null? Wrap(o): null;
        }

        private object UnwrapHelper(object o)
        {
            return o != null? Unwrap(o): null;
        }

        public int Count {
            get { return m_List.Count; }
        }

        public bool IsSynchronized {
            get { return m_List.IsSynchronized; }
        }

        public object SyncRoot {
            get { return m_List.SyncRoot; }
        }

        public void AddRange(SelectedItemList coll) {
            foreach (SelectedItem item in coll)
            {
                Add((SelectedItem) item.Clone());
            }
        }

        public void Clear() {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.Clear();
        }

        public bool IsFixedSize {
            get { return m_List.IsFixedSize; }
        }

        public bool IsReadOnly {
            get { return readOnly; }
        }

        public void RemoveAt(int index) {
            if (readOnly)
            {
                throw new NotSupportedException("Operation prohibited: list is read-only.");
            }
            m_List.RemoveAt(index);
        }

        public SelectedItem this[int index] {
            get { return (SelectedItem)WrapHelper(m_List[index]); }
            set {
                if (readOnly)
                {
                    throw new NotSupportedException("Operation prohibited: list is read-only.");
                }
                m_List[index] = UnwrapHelper(value);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new WrappedEnumerator(this.m_List.GetEnumerator(), new WrapUnwrap(Wrap));
        }

        public object Clone()
        {
            JavaVector newList = new JavaVector();

            // Each element's Clone is unwrapped into a new JavaVector, and the read-only flag is
            // kept.
            for (int i = 0; i < this.Count; i++)
                newList.Add(UnwrapHelper(this[i].Clone()));

            return new SelectedItemList(newList, this.readOnly);
        }
    }

    public class SelectedItemEnumerator : IEnumerator<SelectedItem>, IEnumerator, IDisposable
    {
        private IEnumerator m_Enumerator;
        private WrapUnwrap Wrap;

        internal SelectedItemEnumerator(IEnumerator enumerator, WrapUnwrap wrap) {
            this.m_Enumerator = enumerator;
            this.Wrap = wrap;
        }

        protected object WrapHelper(object o)
        {
            return o != null ? Wrap(o) : null;
        }

        public SelectedItem Current {
            get { return (SelectedItem)WrapHelper(m_Enumerator.Current); }
        }

        object IEnumerator.Current
        {
            get { return WrapHelper(m_Enumerator.Current); }
        }

        public bool MoveNext() {
            return m_Enumerator.MoveNext();
        }

        public void Reset() {
            m_Enumerator.Reset();
        }

        public void Dispose() {
            this.m_Enumerator = null;
        }
    }
/* EndSelectedItemList.cs */
}
namespace callback.ZenteVan.Core {
/* AssemblyResourceShellThumbnail.cs */
    public class AssemblyResourceShellThumbnail : ShellThumbnail {
        /// <summary>
        /// GetCallingAssembly is evaluated in this constructor, so the resource is looked up in the
        /// assembly that called it rather than in this library.
        /// </summary>
        public AssemblyResourceShellThumbnail(ShellFolderServer server, string name) :
                this(server, Assembly.GetCallingAssembly(), name)
        {
            // Nothing more to do.
        }

        /// <summary>
        /// Server and name are required. A null assembly falls back to the assembly calling this
        /// constructor.
        /// </summary>
        public AssemblyResourceShellThumbnail(ShellFolderServer server, Assembly assembly, string name) {
            if (server == null)
            {
                throw new ArgumentNullException(nameof(server));
            }
            if (assembly == null)
            {
                assembly = Assembly.GetCallingAssembly();
            }
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
            this.Server = server;
            this.Assembly = assembly;
            this.Name = name;
        }

        public ShellFolderServer Server {
            get;
        }
        public Assembly Assembly {
            get;
        }

        public string Name {
            get;
        }

        /// <summary>
        /// Cached results of ExtractAssemblyResource. Null means not extracted yet, so a null
        /// result is retried on the next read.
        /// </summary>
        private string _iconLocation;
        private string _imageLocation;
        /// <summary>
        /// Extracts only when nothing is cached or refresh is true. Refresh forces a new extraction
        /// and replaces the cached string.
        /// </summary>
        public virtual void WriteIconLocationFile(bool refresh)
        {
            if (_iconLocation != null && !refresh)
            {
                return;
            }

            _iconLocation = Server.Configuration.ExtractAssemblyResource(this.Assembly, this.Name, false);
        }

        /// <summary>
        /// Fills a separate image cache, so the same resource is extracted once for each cache.
        /// </summary>
        public virtual void WriteImageLocationFile(bool refresh)
        {
            if (_imageLocation != null && !refresh)
            {
                return;
            }

            _imageLocation = Server.Configuration.ExtractAssemblyResource(this.Assembly, this.Name, false);
        }

        /// <summary>
        /// The first read triggers extraction; later reads return the cached string without calling
        /// the configuration again.
        /// </summary>
        public override string IconLocation {
            get {
                WriteIconLocationFile(false);
                return _iconLocation;
            }
        }

        public override string ImageLocation {
            get {
                WriteImageLocationFile(false);
                return _imageLocation;
            }
        }
    }
/* EndAssemblyResourceShellThumbnail.cs */
/* AssociationElement.cs */
    public class AssociationElement : IEquatable<AssociationElement> {
        /// <summary>
        /// Private and used by the Star and Folder instances below, the two types allowed without a
        /// class name.
        /// </summary>
        private AssociationElement(ASSOCCLASS type) :
                this(type, null)
        {
            // Nothing more to do.
        }

        /// <summary>
        /// The class name passes through Conversions.Nullify first. If the result is null, only
        /// ASSOCCLASS_FOLDER and ASSOCCLASS_STAR are accepted; every other type throws
        /// ArgumentException naming the class parameter.
        /// </summary>
        public AssociationElement(ASSOCCLASS type, string @class) {
            string c = Conversions.Nullify(@class);

            if (c == null && type != ASSOCCLASS.ASSOCCLASS_FOLDER && type != ASSOCCLASS.ASSOCCLASS_STAR)
            {
                throw new ArgumentException(null, nameof(@class));
            }

            this.Type  = type;
            this.Class = c;
        }

        public ASSOCCLASS Type {
            get;
        }
        public string Class {
            get;
        }

        public override bool Equals(object obj) {
            return this.Equals(obj as AssociationElement);
        }

        /// <summary>
        /// XOR of the type's hash and the class's hash, where a null class adds nothing. Equal
        /// elements hash alike because Equals compares exactly these two values.
        /// </summary>
        public override int GetHashCode() {
            int result = this.Type.GetHashCode();

            if (this.Class != null)
            {
                result ^= this.Class.GetHashCode();
            }

            return result;
        }

        /// <summary>
        /// Class is compared with string ==, which is ordinal and case-sensitive, so "A" and "a"
        /// make different elements.
        /// </summary>
        public virtual bool Equals(AssociationElement other) {
            if ((object)other == null)
            {
                return (false);
            }

            return this.Type == other.Type &&
                   this.Class == other.Class;
        }

        /// <summary>
        /// Null-aware: two nulls are equal and one null is not; otherwise Equals decides. The !=
        /// operator mirrors this exactly.
        /// </summary>
        public static bool operator ==(AssociationElement item1, AssociationElement item2) {
            if ((object)item1 == null)
            {
                return (object)item2 == null;
            }

            return item1.Equals(item2);
        }

        public static bool operator !=(AssociationElement item1, AssociationElement item2) {
            if ((object)item1 == null)
            {
                return (object)item2 != null;
            }

            return !item1.Equals(item2);
        }

        /// <summary>
        /// Example: type ASSOCCLASS_STAR with class Foo prints "ASSOCCLASS_STAR -&gt; Foo", while
        /// the Star instance prints only the type name.
        /// </summary>
        public override string ToString() {
            string result = this.Type.ToString();

            if (this.Class != null)
            {
                result += " -> " + this.Class;
            }

            return result;
        }


        /// <summary>
        /// Shared instances with no class. They equal any element built with the same type and a
        /// class that Nullify turns into null.
        /// </summary>
        public static readonly AssociationElement Star   = new AssociationElement(ASSOCCLASS.ASSOCCLASS_STAR);
        public static readonly AssociationElement Folder = new AssociationElement(ASSOCCLASS.ASSOCCLASS_FOLDER);
    }
/* EndAssociationElement.cs */
/* ByteKeyShellItemId.cs */
    public class ByteKeyShellItemId : KeyShellItemId {
        public ByteKeyShellItemId(byte value) :
                base(value)
        {
            // Nothing more to do.
        }

        /// <summary>
        /// A null array is rejected with ArgumentNullException. The base constructor has already
        /// run by the time this check executes.
        /// </summary>
        public ByteKeyShellItemId(byte[] data) :
                base(data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
        }

        /// <summary>
        /// Hides base.Value with a byte-typed view, narrowing the base value with an explicit cast.
        /// </summary>
        public new byte Value {
            get { return (byte)base.Value; }
        }
    }
/* EndByteKeyShellItemId.cs */
/* CommandExecEventArgs.cs */
    public sealed class CommandExecEventArgs : EventArgs {
        /// <summary>
        /// Backing store for Output, paired with _outputSet.
        /// </summary>
        private object _output;

        /// <summary>
        /// Set to true by the Output setter even for null. Internal code can thus tell an explicit
        /// null from an Output nobody touched.
        /// </summary>
        internal bool  _outputSet;

        /// <summary>
        /// Resolves the caller's Process on first use only.
        /// </summary>
        private readonly Lazy<Process> _callerProcess;

        internal CommandExecEventArgs() {
            // unchecked is needed because 0x80004001 (2147500033) exceeds int.MaxValue; the cast
            // wraps it to -2147467263. The high bit marks a failure HRESULT, so a handler that
            // never sets HResult leaves a failure result.
            this.HResult = unchecked((int)0x80004001);
            // The lambda reads CallerProcessId when CallerProcess is first read, not now. The id
            // assigned later by internal code is therefore the one used. Once loaded, the Process
            // stays cached even if the id changes.
            this._callerProcess = new Lazy<Process>(() => ShellContext.LoadProcess(this.CallerProcessId));
        }

        public ShellFolder Folder {
            get;
            internal set;
        }
        public Guid Group {
            get;
            internal set;
        }
        public int Id {
            get;
            internal set;
        }
        public OLECMDEXECOPT Options {
            get;
            internal set;
        }
        public object Input {
            get;
            internal set;
        }
        public object Output {
            get {
                return this._output;
            }
            // Any write, including null or an unchanged value, marks Output as set.
            set {
                this._output    = value;
                this._outputSet = true;
            }
        }

        public int CallerProcessId {
            get;
            internal set;
        }

        public Process CallerProcess {
            get {
                return this._callerProcess.Value;
            }
        }

        /// <summary>
        /// Reading this loads CallerProcess if it has not been loaded yet. The nullable answer is
        /// passed through from WindowsUtilities unchanged.
        /// </summary>
        public bool? IsCallerProcessWindowsExplorer {
            get {
                return WindowsUtilities.IsWindowsExplorer(this.CallerProcess);
            }
        }

        public int AuthNSvc {
            get;
            internal set;
        }
        public int AuthZSvc {
            get;
            internal set;
        }
        public int AuthNLevel {
            get;
            internal set;
        }
        public string CallerPrincipalName {
            get;
            internal set;
        }
        /// <summary>
        /// Along with Output, this is the only property a handler can set; the value it leaves here
        /// is the command's result code.
        /// </summary>
        public int HResult {
            get;
            set;
        }
    }
/* EndCommandExecEventArgs.cs */
}
