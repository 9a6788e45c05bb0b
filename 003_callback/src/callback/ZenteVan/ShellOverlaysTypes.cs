/*
 * Wraps native core objects (CDragItem, CMenuItem) in public types whose properties forward to the
 * wrapped object and rethrow any CoreException as ZenteVanException. DragItemList sits over an
 * untyped IList that stores the core objects themselves. It turns each element into a DragItem
 * when read and back into a CDragItem when written. Every mutating member checks a read-only flag
 * before touching that list. DragItemEnumerator wraps elements lazily as Current is read, so
 * nothing is wrapped up front.
 */
namespace callback.ZenteVan {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;

	using nsoftware.core;

	/// <summary>Information about the current file operation.</summary>
	[TypeConverterAttribute(typeof(ExpandableObjectConverter))]
	public class DragItem : ICloneable, IDisposable, ISelfDescriptor {
		/// <summary>
		/// The core object every property reads through; the wrapper holds only this reference, and
		/// Dispose sets it to null.
		/// </summary>
		private CDragItem obj;

		/// <summary>
		/// Stores the given core object as is, so this wrapper and any list holding the same
		/// CDragItem see the same state.
		/// </summary>
		internal DragItem(CDragItem obj) {
			this.obj = obj;
		}
		
		/// <summary>
		/// Used by DragItemList to put the core object, not the wrapper, into its underlying list.
		/// </summary>
		internal CDragItem Unwrap() {
			return obj;
		}


		/// <summary>For delete operations, specifies the object's storage folder path.</summary>
		[DefaultValueAttribute("")]
		public string ContentPath {
			get {
				// Each getter in this class follows this shape, so callers only ever see
				// ZenteVanException from a failing core call.
				try {
					return obj.GetContentPath();
				} catch (CoreException ex) {
					throw new ZenteVanException(ex);
				}
			}
		}

		/// <summary>For drag/copy/move operations, specifies the byte array of data to send to the target.</summary>
		public byte[] Data {
			get {
				try {
					return obj.GetData();
				} catch (CoreException ex) {
					throw new ZenteVanException(ex);
				}
			}
		}

		/// <summary>For drag/copy/move operations, specifies the object's storage file path.</summary>
		[DefaultValueAttribute("")]
		public string FileName {
			get {
				try {
					return obj.GetFileName();
				} catch (CoreException ex) {
					throw new ZenteVanException(ex);
				}
			}
		}

		/// <summary>For drag/copy/move operations, specifies the data format (and protocol) of the object.</summary>
		[DefaultValueAttribute(0)]
		public int Format {
			get {
				try {
					return obj.GetFormat();
				} catch (CoreException ex) {
					throw new ZenteVanException(ex);
				}
			}
		}

		/// <summary>Specifies the name of the particular format the item uses.</summary>
		[DefaultValueAttribute("")]
		public string FormatName {
			get {
				try {
					return obj.GetFormatName();
				} catch (CoreException ex) {
					throw new ZenteVanException(ex);
				}
			}
		}

		/// <summary>For custom format items, specifies the format's identifier. Example "{2BFA3413-57F6-11D3-8CE6-00104B5E158C}".</summary>
		[DefaultValueAttribute("")]
		public string Id {
			get {
				try {
					return obj.GetId();
				} catch (CoreException ex) {
					throw new ZenteVanException(ex);
				}
			}
		}

		/// <summary>For move operations, specifies the object's PIDL, absolute if ContentPath is empty, otherwise relative.</summary>
		public byte[] PIDL {
			get {
				try {
					return obj.GetPIDL();
				} catch (CoreException ex) {
					throw new ZenteVanException(ex);
				}
			}
		}


		/// <summary>
		/// Disposes the core object only when it implements IDisposable, then drops the reference
		/// so a second call does nothing.
		/// </summary>
		public void Dispose() {
			if (obj != null && obj is IDisposable)
				((IDisposable)obj).Dispose();
			obj = null;
			
		}

		public object Clone() {
			// Wraps the core object's own clone in a new DragItem instead of reusing this
			// wrapper's object.
			return new DragItem(obj.Clone());
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			// Falls back to an empty array when the core object does not describe itself.
			if (obj is ISelfDescriptor)
				return ((ISelfDescriptor)obj).GetDescriptiveProps();
			return new string[0];
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
			// Returns false whenever the core object is not an ISelfDescriptor.
			return obj is ISelfDescriptor && ((ISelfDescriptor)obj).GetShouldSerialize();
		}
	}

	/// <summary>List of DragItem items.</summary>
	public sealed class DragItemList : ICloneable, IList<DragItem>, IList {
		/// <summary>
		/// Holds core CDragItem objects; DragItem wrappers exist only while a caller holds them.
		/// </summary>
		private IList m_List;
		/// <summary>
		/// Set once in the constructor; every Add, Insert, Remove, Clear, RemoveAt and indexer set
		/// throws NotSupportedException while it is true.
		/// </summary>
		private bool readOnly;

    	internal DragItemList(IList list, bool readOnly) {
			m_List = list;
			this.readOnly = readOnly;
		}

		public void Add(DragItem value) {
			if (readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Add(UnwrapHelper(value));
		}

		public bool Contains(DragItem value)
		{
			return m_List.Contains(UnwrapHelper(value));
		}

		public int IndexOf(DragItem value)
		{
			return m_List.IndexOf(UnwrapHelper(value));
		}
  
		public void Insert(int index, DragItem value)
		{
			if (readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}
	
		public bool Remove(DragItem value)
		{
			if (readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			// IList.Remove returns nothing, so membership is checked first to produce the bool;
			// both calls compare unwrapped core objects.
			bool containedValue = m_List.Contains(UnwrapHelper(value));
			m_List.Remove(UnwrapHelper(value));
			return containedValue;
		}

		public void CopyTo(DragItem[] array, int index)
		{
			IEnumerator enumerator = GetEnumerator();
			// Stops at the end of the array instead of throwing: copying 5 items into a length-3
			// array at index 1 fills slots 1 and 2 only.
			while (enumerator.MoveNext() && index < array.Length)
				array.SetValue(WrapHelper(enumerator.Current), index++);
		}

		public IEnumerator<DragItem> GetEnumerator()
		{
			return new DragItemEnumerator(m_List.GetEnumerator(), new WrapUnwrap(Wrap));
		}

		public int Add(object value)
		{
			if (readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			// Returns whatever index the underlying list reports for the added core object.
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
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Insert(index, UnwrapHelper(value));
		}

		object IList.this[int index]
		{
			get { 
				return WrapHelper(m_List[index]);
			}
			set { 
				if (readOnly)
					throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}

		public void Remove(object value)
		{
			if (readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Remove(UnwrapHelper(value));
		}

		public void CopyTo(Array array, int index)
		{
			IEnumerator enumerator = m_List.GetEnumerator();
			while (enumerator.MoveNext() && index < array.Length)
				array.SetValue(WrapHelper(enumerator.Current), index++);
		}

		// Wrapping/Idem for shelloverlays.DragItem <-> classes.DragItem
		private static object Wrap(object o)
		{
			if (o is DragItem)
				return o;
			else
				return new DragItem((CDragItem)o);
		}

		/// <summary>
		/// Passes core objects through; anything that is neither a CDragItem nor a DragItem fails
		/// the cast with InvalidCastException.
		/// </summary>
		private static object Unwrap(object o)
		{
			if (o is CDragItem)
				return o;
			else
				return ((DragItem)o).Unwrap();
		}

		/// <summary>
		/// Keeps null as null, so null elements survive reads without a wrapper being created.
		/// </summary>
		private object WrapHelper(object o)
		{
			if (o != null)
				return Wrap(o);
			return null;
		}

		/// <summary>
		/// Keeps null as null, so a null value is stored as is and Contains or IndexOf can look it
		/// up.
		/// </summary>
		private object UnwrapHelper(object o)
		{
			if (o != null)
				return Unwrap(o);
			return null;
		}

		public int Count
		{
			get { return m_List.Count; }
		}

		public bool IsSynchronized
		{
			get { return m_List.IsSynchronized; }
		}

		public object SyncRoot
		{
			get { return m_List.SyncRoot; }
		}

		/// <summary>
		/// Adds a clone of each item, not the item itself; on a read-only list the first Add
		/// throws.
		/// </summary>
		public void AddRange(DragItemList coll)
		{
			foreach (DragItem ind in coll)
				Add((DragItem)ind.Clone());
		}

		public void Clear() 
		{
			if (readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.Clear();
		}

		public bool IsFixedSize
		{
			get { return m_List.IsFixedSize; }
		}

		public bool IsReadOnly
		{
			get { return readOnly; }
		}

		public void RemoveAt(int index)
		{
			if (readOnly)
				throw new NotSupportedException("Operation prohibited: list is read-only.");
			m_List.RemoveAt(index);
		}

		public DragItem this[int index]
		{
			get { 
				return (DragItem)WrapHelper(m_List[index]);
			}
			set { 
				if (readOnly)
					throw new NotSupportedException("Operation prohibited: list is read-only.");
				m_List[index] = UnwrapHelper(value);
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return new WrappedEnumerator(m_List.GetEnumerator(), new WrapUnwrap(Wrap));
		}

		public object Clone()
		{
			// Builds a fresh vector of cloned core objects and keeps the readOnly flag, so cloning
			// a read-only list gives a read-only copy.
			nsoftware.core.j2cs.JavaVector list = new nsoftware.core.j2cs.JavaVector();
			for (int i = 0; i < Count; i++)
			{
				list.Add(UnwrapHelper(this[i].Clone()));
			}
				
			return new DragItemList(list, readOnly);
		}
	}

	///<summary>Enumerator for DragItem</summary>
	public class DragItemEnumerator:
		IEnumerator<DragItem>
	{
		private IEnumerator m_Enumerator;
		/// <summary>
		/// Conversion applied to each element as Current is read; DragItemList passes its Wrap
		/// method here.
		/// </summary>
		private WrapUnwrap Wrap;
		internal DragItemEnumerator(IEnumerator enumerator, WrapUnwrap wrap) {
			m_Enumerator = enumerator;
			Wrap = wrap;
		}

		protected object WrapHelper(object o)
		{
			if (o != null)
				return Wrap(o);
			return null;
		}
		/// <summary>
		/// Wraps on each access, so reading Current twice yields two distinct DragItem wrappers for
		/// one core object.
		/// </summary>
		public DragItem Current
		{
			get { 
				return (DragItem)WrapHelper(m_Enumerator.Current);
			}
		}
		object IEnumerator.Current
		{
			get {
				return WrapHelper(m_Enumerator.Current);
			}
		}

		public bool MoveNext()
		{
			return m_Enumerator.MoveNext();
		}

		public void Reset()
		{
			m_Enumerator.Reset();
		}
		public void Dispose()
		{
			// Only drops the reference to the underlying enumerator; it does not dispose it.
			m_Enumerator = null;
		}
	}

	/// <summary>Describes a menu command.</summary>
	[TypeConverterAttribute(typeof(ExpandableObjectConverter))]
	public class MenuItem : ICloneable, IDisposable, ISelfDescriptor {
		/// <summary>
		/// Same wrapper pattern as DragItem, but most properties here are settable and forward
		/// writes to the core object; Verb has a getter only.
		/// </summary>
		private CMenuItem obj;

		internal MenuItem(CMenuItem obj) {
			this.obj = obj;
		}
		
		internal CMenuItem Unwrap() {
			return obj;
		}


		/// <summary>Specifies the visible label for this menu command.</summary>
		[DefaultValueAttribute("")]
		public string Caption {
			get {
				try {
					return obj.GetCaption();
				} catch (CoreException ex) {
					throw new ZenteVanException(ex);
				}
			}
			set {
				// Setters rethrow core failures as ZenteVanException, the same way the getters do.
				try {
					obj.SetCaption(value);
				} catch (CoreException ex) {
					throw new ZenteVanException(ex);
				}
			}
		}

		/// <summary>Specifies whether the command may be selected, and whether it is grayed.</summary>
		[DefaultValueAttribute(true)]
		public bool Enabled {
			get {
				try {
					return obj.GetEnabled();
				} catch (CoreException ex) {
					throw new ZenteVanException(ex);
				}
			}
			set {
				try {
					obj.SetEnabled(value);
				} catch (CoreException ex) {
					throw new ZenteVanException(ex);
				}
			}
		}

		/// <summary>Specifies whether to override the default behavior of the context menu.</summary>
		[DefaultValueAttribute(0)]
		public int Flags {
			get {
				try {
					return obj.GetFlags();
				} catch (CoreException ex) {
					throw new ZenteVanException(ex);
				}
			}
			set {
				try {
					obj.SetFlags(value);
				} catch (CoreException ex) {
					throw new ZenteVanException(ex);
				}
			}
		}

		/// <summary>Specifies the full path to a .ico file to display with this menu entry.</summary>
		[DefaultValueAttribute("")]
		public string Icon {
			get {
				try {
					return obj.GetIcon();
				} catch (CoreException ex) {
					throw new ZenteVanException(ex);
				}
			}
			set {
				try {
					obj.SetIcon(value);
				} catch (CoreException ex) {
					throw new ZenteVanException(ex);
				}
			}
		}

		/// <summary>Specifies the command's verb.</summary>
		[DefaultValueAttribute("")]
		public string Verb {
			get {
				try {
					return obj.GetVerb();
				} catch (CoreException ex) {
					throw new ZenteVanException(ex);
				}
			}
		}

		/// <summary>Specifies whether the command is included in the shell's collection.</summary>
		[DefaultValueAttribute(true)]
		public bool Visible {
			get {
				try {
					return obj.GetVisible();
				} catch (CoreException ex) {
					throw new ZenteVanException(ex);
				}
			}
			set {
				try {
					obj.SetVisible(value);
				} catch (CoreException ex) {
					throw new ZenteVanException(ex);
				}
			}
		}


		public void Dispose() {
			// Disposes the core object only when it implements IDisposable, then clears the
			// reference.
			if (obj != null && obj is IDisposable)
				((IDisposable)obj).Dispose();
			obj = null;
			
		}

		public object Clone() {
			// Wraps the core object's clone in a new MenuItem.
			return new MenuItem(obj.Clone());
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string[] GetDescriptiveProps() {
			if (obj is ISelfDescriptor)
				return ((ISelfDescriptor)obj).GetDescriptiveProps();
			return new string[0];
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool GetShouldSerialize() {
			return obj is ISelfDescriptor && ((ISelfDescriptor)obj).GetShouldSerialize();
		}
	}
}
