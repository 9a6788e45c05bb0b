using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace callback.ZenteVan.Core.Utilities {
	/// <summary>
	/// Represents a circular, thread-safe collection.
	/// </summary>
	/// <typeparam name="T">
	/// The type of item contained in the circular collection.
	/// </typeparam>
	public sealed class ConcurrentCircularCollection<T> : ICollection<T>, IEnumerable<T> {
		#region Instance Data

		/// <summary>
		/// A fixed ring buffer; _index is the next write slot, and once IsFull is set it also marks
		/// the oldest item.
		/// </summary>
		private readonly T[] _items;

		private int _index;

		#endregion

		#region Object Model

		/// <summary>
		/// Initializes a new instance of the
		///	<see cref="ConcurrentCircularCollection{T}"/> class.
		/// </summary>
		/// <param name="capacity">
		/// The capacity of the collection.
		/// </param>
		public ConcurrentCircularCollection(int capacity)
		{
			// A capacity of 0 or 1 is rejected; the smallest allowed buffer holds two items.
			if(capacity <= 1) {
				throw new ArgumentException(null, nameof(capacity));
			}
			Capacity = capacity;
			_items = new T[capacity];
		}

		/// <summary>
		/// Gets the capacity of the collection. Once the collection is at
		///	capacity, circular behavior takes over.
		/// </summary>
		/// <value>
		/// The capacity of the collection.
		/// </value>
		public int Capacity { get; }

		/// <summary>
		/// Gets a value indicating whether this instance is at capacity.
		/// </summary>
		/// <value><see langword="true" /> if this instance is at capacity;
		/// otherwise, <see langword="false" />.
		/// </value>
		public bool IsFull { get; private set; }

		/// <summary>
		/// Gets the total number of items added to the collection.
		/// </summary>
		/// <value>
		/// The total number of item added to the collection.
		/// </value>
		public long TotalCount { get; private set; }

		#endregion

		#region ICollection<> Members

		/// <summary>
		/// Gets the number of elements contained in the <see cref="ICollection{T}"/>.
		/// </summary>
		/// <value>
		/// The number of elements contained in the <see cref="ICollection{T}"/>.
		/// </value>
		public int Count
		{
			get
			{
				lock(SyncObject) {
					// Before the first wrap, _index equals the number of items stored.
					return (IsFull ? Capacity : _index);
				}
			}
		}

		private T AddWithLock(T item)
		{
			T removed;
			if(IsFull) {
				// The slot about to be overwritten holds the oldest item, which is returned to the
				// caller as the item that was evicted.
				removed = _items[_index];
			} else {
				removed = default(T);
			}
			_items[_index] = item;
			++_index;
			// Reaching the end wraps the index to 0 and permanently sets IsFull until the next
			// Clear.
			if(_index == Capacity) {
				IsFull = true;
				_index = 0;
			}
			++TotalCount;
			return removed;
		}

		/// <summary>
		/// Adds an item to the end of the circular collection, removing the
		///	first item if the collection is at capacity.
		/// </summary>
		/// <param name="item">
		/// The item to add.
		/// </param>
		/// <returns>
		/// The removed item, if any.
		/// </returns>
		public T Add(T item)
		{
			lock(SyncObject) {
				return AddWithLock(item);
			}
		}

		/// <summary>
		/// Removes all items from the collection.
		/// </summary>
		public void Clear()
		{
			lock(SyncObject) {
				ClearWithLock();
			}
		}

		private void ClearWithLock()
		{
			// Old slots are not zeroed, so evicted references stay reachable until they are
			// overwritten.
			_index = 0;
			IsFull = false;
			TotalCount = 0;
		}

		/// <summary>
		/// Gets the tail of the collection from a given start index onward.
		/// </summary>
		/// <param name="startIndex">
		/// The zero-based start index of the tail.
		/// </param>
		/// <returns>
		/// An array containing the tail of the collection.
		/// </returns>
		public IReadOnlyList<T> GetTail(long startIndex)
		{
			long lostCount;
			return GetTail(startIndex, out lostCount);
		}

		/// <summary>
		/// Gets the tail of the collection from a given start index onward.
		/// </summary>
		/// <param name="startIndex">
		/// The zero-based start index of the tail.
		/// </param>
		/// <param name="lostCount">
		/// Receives the number of items lost between the specified start index
		/// and the first item in the returned collection.
		/// </param>
		/// <returns>
		/// An array containing the tail of the collection.
		/// </returns>
		public IReadOnlyList<T> GetTail(long startIndex, out long lostCount)
		{
			// TotalCount and Count are read under the lock, so they stay consistent with the
			// snapshot and this arithmetic.
			lock(SyncObject) {
			if((startIndex < 0) || (startIndex >= TotalCount)) {
				throw new ArgumentOutOfRangeException(nameof(startIndex));
			}
			T[] allItems = ToArray(clear: false);
			// TotalCount counts every Add since the last Clear. For example, with TotalCount 10,
			// Count 4 and startIndex 3, lostCount is 3 (items 3 to 5 were overwritten) and all
			// four retained items are returned.
			lostCount = TotalCount - Count - startIndex;
			if(lostCount < 0) {
				lostCount = 0;
				// A negative lostCount means startIndex falls inside the retained items. For
				// example, with TotalCount 10, Count 4 and startIndex 8, the last 2 items are
				// copied.
				var neededItems = new T[TotalCount - startIndex];
				Array.Copy(allItems, allItems.Length - (TotalCount - startIndex), neededItems, 0, neededItems.Length);
				return neededItems;
			}
			return allItems;
			}
		}

		/// <summary>
		/// Converts the collection to an array.
		/// </summary>
		/// <param name="clear">
		/// Clear the collection after extracting the array elements.
		/// </param>
		/// <returns>
		/// An array containing the collection.
		/// </returns>
		public T[] ToArray(bool clear = false)
		{
			lock(SyncObject) {
				T[] items = Enumerate().ToArray();
				if(clear) {
					ClearWithLock();
				}
				return items;
			}
		}

		/// <summary>
		/// Converts the collection to an array, with elements arranged in
		/// reverse order.
		/// </summary>
		/// <param name="clear">
		/// Clear the collection after extracting the array elements.
		/// </param>
		/// <returns>
		/// An array containing the collection in reverse order.
		/// </returns>
		public T[] ToReverseArray(bool clear = false)
		{
			lock(SyncObject) {
				T[] items = ReverseEnumerate().ToArray();
				if(clear) {
					ClearWithLock();
				}
				return items;
			}
		}

		private IEnumerable<T> Enumerate()
		{
			// When full, the oldest items run from _index to the end of the array, followed by the
			// slots before _index.
			if(IsFull) {
				for(int i = _index; i < _items.Length; ++i) {
					yield return _items[i];
				}
			}
			for(int i = 0; i < _index; ++i) {
				yield return _items[i];
			}
		}

		public IEnumerable<T> ReverseEnumerate()
		{
			// Reverse order starts with the newest item just before _index, then wraps back
			// through the older tail.
			if(_index > 0) {
				for(int i = _index - 1; i >= 0; --i) {
					yield return _items[i];
				}
			}
			if(IsFull) {
				for(int i = _items.Length - 1; i >= _index; --i) {
					yield return _items[i];
				}
			}
		}

		/// <summary>
		/// Gets a <see cref="IEnumerator{T}"/> that returns the collection
		/// elements in reverse order. The caller must clear the collection
		/// externally after enumeration is finished, if desired.
		/// </summary>
		/// <returns>
		/// A <see cref="IEnumerator{T}"/> that returns the collection
		/// elements in reverse order.
		/// </returns>
		public IEnumerator<T> GetReverseEnumerator()
		{
			// Unlike GetEnumerator, this iterates live state without the lock, so concurrent Adds
			// can alter what it yields.
			return ReverseEnumerate().GetEnumerator();
		}

		/// <summary>
		/// Gets a <see cref="IEnumerator{T}"/> that can iterate through the
		/// collection elements. The iteration will contain a snapshot of the
		/// collection at the time this method is called.
		/// </summary>
		/// <returns>
		/// A <see cref="IEnumerator{T}"/> that can iterate through the collection
		/// elements.
		/// </returns>
		public IEnumerator<T> GetEnumerator()
		{
			// Iterating a snapshot taken under the lock means later Adds do not affect the
			// enumeration.
			return ToArray().AsEnumerable().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region ICollection<T> Implementation

		void ICollection<T>.Add(T item)
		{
			Add(item);
		}
		bool ICollection<T>.Contains(T item)
		{
			return ToArray().Contains(item);
		}

		bool ICollection<T>.IsReadOnly
		{
			get { return false; }
		}

		bool ICollection<T>.Remove(T item)
		{
			throw new NotSupportedException();
		}

		void ICollection<T>.CopyTo(T[] array, int arrayIndex)
		{
			if(array == null) {
				throw new ArgumentNullException(nameof(array));
			} else if(array.Rank != 1) {
				throw new ArgumentException(null, nameof(array));
			} else if(arrayIndex < 0) {
				throw new ArgumentOutOfRangeException(nameof(arrayIndex));
			} else if((array.Length - arrayIndex) < Count) {
				throw new ArgumentException(null, nameof(array));
			}
			T[] items = ToArray();
			Array.Copy(items, 0, array, arrayIndex, items.Length);
		}

		#endregion

		#region Implementation

		/// <summary>
		/// The lock object is static, so every instance of a given closed generic type shares one
		/// lock and contends on it.
		/// </summary>
		private static object _syncObject;

		private static object SyncObject
		{
			get
			{
				if(_syncObject == null) {
					// Create a new object and attempt to make it the wait object.
					object o = new object();
					// If newObject is assigned, no thread got in before us, so
					// this thread won.
					Interlocked.CompareExchange(ref _syncObject, o, null);
				}
				return _syncObject;
			}
		}

		#endregion
	}
}
