using System;
using System.Collections;

namespace nsoftware.core {
	/// <summary>
	/// One selected shell item of a CBaseSelectedItemList, addressed by its index in the list. The
	/// derived class fills _id, _fileName and _pidl in Initialize, which the getters call first;
	/// Initialize sets _initialized once the values are final.
	/// </summary>
	internal abstract class CSelectedItem {
		internal CBaseSelectedItemList _owner;
		internal int _index;
		internal bool _initialized;
		internal string _id;
		internal string _fileName;
		internal byte[] _pidl;

		protected internal CSelectedItem(CBaseSelectedItemList owner, int index) {
			_owner = owner;
			_index = index;
		}

		internal abstract void Initialize();

		internal abstract CSelectedItem Clone();

		/// <summary>
		/// Copies the resolved values into target, so a clone of an initialized item does not
		/// resolve them again.
		/// </summary>
		internal void CopyTo(CSelectedItem target) {
			target._initialized = _initialized;
			target._id = _id;
			target._fileName = _fileName;
			target._pidl = _pidl;
		}

		internal string GetFileName() {
			Initialize();
			return _fileName;
		}

		internal string GetId() {
			Initialize();
			return _id;
		}

		internal byte[] GetPIDL() {
			Initialize();
			return _pidl;
		}

		/// <summary>
		/// The file-system path of an absolute PIDL (CShellBase's import), under the name the items call.
		/// </summary>
		protected static bool SHGetPathFromIDListW(byte[] pidl, System.Text.StringBuilder path) {
			return CShellBase.SHGetPathFromIDListW(pidl, path);
		}
	}

	/// <summary>
	/// Read-only list of the count selected items of one shell request. The items are made by
	/// createElement when first read and then kept.
	/// </summary>
	internal abstract class CBaseSelectedItemList : IList {
		private readonly CSelectedItem[] _items;

		protected CBaseSelectedItemList(int count) {
			_items = new CSelectedItem[count < 0 ? 0 : count];
		}

		protected abstract CSelectedItem createElement(int index);

		private CSelectedItem GetItem(int index) {
			lock (_items) {
				if (_items[index] == null) {
					_items[index] = createElement(index);
				}
				return _items[index];
			}
		}

		public object this[int index] {
			get {
				// An out-of-range index returns null rather than throwing.
				return (index < 0 || index >= _items.Length) ? null : GetItem(index);
			}
			set {
				throw new CoreException(sCollectionIsReadonly);
			}
		}

		public int Count {
			get { return _items.Length; }
		}

		public bool IsFixedSize {
			get { return true; }
		}

		public bool IsReadOnly {
			get { return true; }
		}

		public bool IsSynchronized {
			get { return false; }
		}

		public object SyncRoot {
			get { return _items; }
		}

		public int Add(object value) {
			throw new CoreException(sCollectionIsReadonly);
		}

		public void Clear() {
			throw new CoreException(sCollectionIsReadonly);
		}

		public void Insert(int index, object value) {
			throw new CoreException(sCollectionIsReadonly);
		}

		public void Remove(object value) {
			throw new CoreException(sCollectionIsReadonly);
		}

		public void RemoveAt(int index) {
			throw new CoreException(sCollectionIsReadonly);
		}

		public bool Contains(object value) {
			return IndexOf(value) >= 0;
		}

		public int IndexOf(object value) {
			for (int i = 0; i < _items.Length; i++) {
				if (GetItem(i).Equals(value)) {
					return i;
				}
			}
			return -1;
		}

		public void CopyTo(Array array, int index) {
			for (int i = 0; i < _items.Length; i++) {
				array.SetValue(GetItem(i), index + i);
			}
		}

		public IEnumerator GetEnumerator() {
			for (int i = 0; i < _items.Length; i++) {
				yield return GetItem(i);
			}
		}

		private const string sCollectionIsReadonly = "Collection is read-only";
	}
}
