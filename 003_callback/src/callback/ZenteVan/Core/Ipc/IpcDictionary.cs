using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
	/// <summary>
	/// Represents an inter-processed dictionary.
	/// </summary>
	[ComVisible(true)]
	[SuppressMessage("ReSharper", "PossibleNullReferenceException")]
	[SuppressMessage("ReSharper", "PossibleInvalidCastException")]
	internal sealed class IpcDictionary : IDisposable, IDictionary<string, object>, IpcDictionary.IZenteVanDictionary
	{
		/// <summary>
		/// Inter-processed dictionary.
		/// </summary>
		[ComImport, Guid("F93AC2A3-6F3C-4A8F-B792-98FD9521D8A1"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		internal interface IZenteVanDictionary
		{
			/// <summary>
			/// Gets the specific cell of the dictionary.
			/// </summary>
			/// <param name="name">The key of the cell.</param>
			/// <param name="value">The value of the cell.</param>
			/// <returns>Zero for OK, otherwise error code.</returns>
			[PreserveSig]
			int GetValue([MarshalAs(UnmanagedType.LPWStr)] string name, out object value);

			/// <summary>
			/// Sets the specific cell of the dictionary.
			/// </summary>
			/// <param name="name">The key of the cell.</param>
			/// <param name="pv">The value of the cell.</param>
			/// <returns>Zero for OK, otherwise error code.</returns>
			[PreserveSig]
			int SetValue([MarshalAs(UnmanagedType.LPWStr)] string name, ref object pv);

			/// <summary>
			/// Gets amount of this dictionary.
			/// </summary>
			/// <returns>Amount.</returns>
			int GetCount();

			/// <summary>
			/// Removes the cell from the dictionary.
			/// </summary>
			/// <param name="name">The key of the cell.</param>
			/// <returns>Zero for OK, otherwise error code.</returns>
			[PreserveSig]
			int RemoveValue([MarshalAs(UnmanagedType.LPWStr)] string name);

			/// <summary>
			/// Removes all cells from the dictionary.
			/// </summary>
			/// <returns>Zero for OK, otherwise error code.</returns>
			[PreserveSig]
			int Clear();

			/// <summary>
			/// Gets the keys.
			/// </summary>
			/// <returns>The string[] of keys.</returns>
			object GetKeys();

			/// <summary>
			/// Gets the presentation of values.
			/// </summary>
			/// <returns>The object[] of values.</returns>
			object GetValues();

			/// <summary>
			/// Gets the string[] of keys and object[] of values of all the cells in this object.
			/// </summary>
			/// <param name="pvKeys">The keys.</param>
			/// <param name="pvValues">The values.</param>
			/// <returns>Zero for OK, otherwise error code.</returns>
			[PreserveSig]
			int GetKeysAndValues(out object pvKeys, out object pvValues);

			/// <summary>
			/// Determines whether the specified key is in the dictionary.
			/// </summary>
			/// <param name="name">The key.</param>
			/// <returns>Zero for OK, otherwise error code.</returns>
			[PreserveSig]
			int Contains([MarshalAs(UnmanagedType.LPWStr)] string name);

			/// <summary>
			/// Serializes this instance to the specified stream.
			/// </summary>
			/// <param name="stream">The stream.</param>
			/// <returns>Zero for OK, otherwise error code.</returns>
			[PreserveSig]
			int Serialize(System.Runtime.InteropServices.ComTypes.IStream stream);
		}

		// Exposes a managed stream as a COM IStream
		private class ManagedIStream : System.Runtime.InteropServices.ComTypes.IStream
		{
			private readonly Stream _stream;
			private readonly FILEDESCRIPTOR? _descriptor;

			public ManagedIStream(Stream stream, FILEDESCRIPTOR? descriptor = default)
			{
				_stream = stream;
				_descriptor = descriptor;
			}

			public void Read(byte[] pv, int cb, IntPtr pcbRead)
			{
				// The stream may return fewer bytes than cb; the actual count is what gets
				// reported.
				var read = _stream.Read(pv, 0, cb);
				if (pcbRead != IntPtr.Zero)
				{
					Marshal.WriteInt32(pcbRead, read);
				}
			}

			public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
			{
				// This cast assumes the COM seek origins 0, 1 and 2 map to SeekOrigin Begin,
				// Current and End.
				var pos = _stream.Seek(dlibMove, (SeekOrigin) dwOrigin);
				if (plibNewPosition != IntPtr.Zero)
				{
					Marshal.WriteInt64(plibNewPosition, pos);
				}
			}

			public void SetSize(long libNewSize)
			{
				_stream.SetLength(libNewSize);
			}

			public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
			{
				// STATFLAG_NONAME asks that no name be returned, so the file name is filled in
				// only without it.
				var flags = (STATFLAG) grfStatFlag;

				pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG();
				pstatstg.type = (int) STGTY.STGTY_STREAM;
				pstatstg.cbSize = _stream.Length;
				pstatstg.grfMode = 0;

				if (_descriptor != null)
				{
					if (!flags.HasFlag(STATFLAG.STATFLAG_NONAME))
					{
						pstatstg.pwcsName = _descriptor.Value.cFileName;
					}

					pstatstg.atime = _descriptor.Value.ftLastAccessTime.ToFileTime();
					pstatstg.ctime = _descriptor.Value.ftCreationTime.ToFileTime();
					pstatstg.mtime = _descriptor.Value.ftLastWriteTime.ToFileTime();
					pstatstg.clsid = _descriptor.Value.clsid;
				}

				// The access mode is derived from the stream's capabilities. A stream that can
				// neither read nor write throws IOException.
				if (_stream.CanRead && _stream.CanWrite)
				{
					pstatstg.grfMode |= (int) (STGM.STGM_READWRITE | STGM.STGM_DIRECT);
				}
				else if (_stream.CanRead)
				{
					pstatstg.grfMode |= (int) (STGM.STGM_READ | STGM.STGM_DIRECT);
				}
				else if (_stream.CanWrite)
				{
					pstatstg.grfMode |= (int) (STGM.STGM_WRITE | STGM.STGM_DIRECT);
				}
				else
				{
					throw new IOException();
				}
			}

			public void Write(byte[] pv, int cb, IntPtr pcbWritten)
			{
				_stream.Write(pv, 0, cb);
				if (pcbWritten != IntPtr.Zero)
				{
					// Stream.Write either writes all cb bytes or throws, so cb is reported as
					// written.
					Marshal.WriteInt32(pcbWritten, cb);
				}
			}

			public void Commit(int grfCommitFlags)
			{
				_stream.Flush();
			}

			public void CopyTo(System.Runtime.InteropServices.ComTypes.IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
			{
				if (pstm == null) throw new ArgumentNullException("pstm");

				long written;
				using (var writeStm = new StreamOnIStream(pstm))
				{
					written = IOUtilities.CopyTo(_stream, writeStm, cb, 81920);
				}
				// Every byte read is written, so the same count is reported for both.
				if (pcbRead != IntPtr.Zero) Marshal.WriteInt64(pcbRead, written);
				if (pcbWritten != IntPtr.Zero) Marshal.WriteInt64(pcbWritten, written);
			}

			public void Clone(out System.Runtime.InteropServices.ComTypes.IStream ppstm)
			{
				throw new NotSupportedException();
			}

			public void LockRegion(long libOffset, long cb, int dwLockType)
			{
				new NotSupportedException();
			}

			public void Revert()
			{
				new NotSupportedException();
			}

			public void UnlockRegion(long libOffset, long cb, int dwLockType)
			{
				new NotSupportedException();
			}
		}

		// Inter-processed dictionary
		private IZenteVanDictionary _dictionary;

		// Hooks the native procedures
		static IpcDictionary()
		{
			// The static constructor runs before any member of this class is first used. That
			// hooks the native procedures before the first native create, serialize or deserialize
			// call.
			IpcServer.Default.HookNativeProcs();
		}

		// Only for internal use
		internal IpcDictionary(IZenteVanDictionary dictionary)
		{
			_dictionary = dictionary;
		}

		// Gets IpcDictionary instance from the input value
		internal static IpcDictionary FromValue(object input)
		{
			// The same instance is returned, not a copy, so disposing the result disposes the
			// input.
			var dict = input as IpcDictionary;
			if (dict != null)
			{
				return dict;
			}

			var rdict = input as IZenteVanDictionary;
			if (rdict != null)
			{
				// The new wrapper shares the caller's COM object.
				return new IpcDictionary(rdict);
			}

			var bytes = input as byte[];
			// An empty byte array falls through every branch and yields null. Deserialize(byte[])
			// would return an empty dictionary instead.
			if (bytes != null && bytes.Length > 0)
			{
				// throwOnError is false, so data the native side rejects yields null instead of an
				// exception.
				return Deserialize(bytes, false);
			}

			var stream = input as Stream;
			if (stream != null)
			{
				return Deserialize(stream, false);
			}

			var idict = input as IDictionary;
			if (idict != null)
			{
				dict = new IpcDictionary();
				foreach (DictionaryEntry entry in idict)
				{
					if (entry.Key == null) continue;

					// Non-string keys are formatted with the invariant culture, so 1.5 becomes
					// "1.5" on any locale. Keys that are null or format to an empty string are
					// skipped.
					var key = entry.Key as string ?? string.Format(CultureInfo.InvariantCulture, "{0}", entry.Key);
					if (string.IsNullOrEmpty(key)) continue;

					var value = CoalesceValue(entry.Value);
					dict.SetValue(key, value);
				}

				return dict;
			}

			// Null input and unsupported types give null.
			return null;
		}

		/// <summary>
		/// Intializes a new instance of the <see cref="IpcDictionary"/> class.
		/// </summary>
		public IpcDictionary()
		{
			int hr = IpcServer.Default._dictionaryCreate(out _dictionary);
			if (hr != 0)
			{
				throw new Win32Exception(hr);
			}
		}


		/// <summary>
		/// Serializes the specified value to the specified stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="value">The value.</param>
		public static void SerializeValue(Stream stream, object value)
		{
			if (stream == null) throw new ArgumentNullException("stream");

			var mstm = new ManagedIStream(stream);
			int hr = IpcServer.Default._dictionarySerializeValue(mstm, value);
			if (hr != 0)
			{
				throw new Win32Exception(hr);
			}
		}

		/// <summary>
		/// Deserializes a value from the specified <see cref="Stream"/>.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <returns>The value.</returns>
		public static object DeserializeValue(Stream stream)
		{
			if (stream == null) throw new ArgumentNullException("stream");

			var mstm = new ManagedIStream(stream);
			object value;
			int hr = IpcServer.Default._dictionaryDeserializeValue(mstm, out value);
			if (hr != 0)
			{
				throw new Win32Exception(hr);
			}

			return value;
		}

		/// <summary>
		/// Deserializes the specified <see cref="MemoryStream"/> bytes into <see cref="IpcDictionary"/>.
		/// </summary>
		/// <param name="bytes">The bytes.</param>
		/// <param name="throwOnError">
		/// if set to <c>true</c>, throws exception on error, otherwise returns null.
		/// </param>
		/// <returns>The deserialized <see cref="IpcDictionary"/>.</returns>
		public static IpcDictionary Deserialize(byte[] bytes, bool throwOnError)
		{
			if (bytes == null || bytes.Length == 0)
			{
				// Null or empty input gives a new empty dictionary, whatever throwOnError is.
				return new IpcDictionary();
			}

			using (var stream = new MemoryStream(bytes))
				return Deserialize(stream, throwOnError);
		}

		/// <summary>
		/// Deserializes the specified <see cref="Stream"/> into <see cref="IpcDictionary"/>.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="throwOnError">
		/// if set to <c>true</c>, throws exception on error, otherwise returns null.
		/// </param>
		/// <returns>The deserialized <see cref="IpcDictionary"/>.</returns>
		public static IpcDictionary Deserialize(Stream stream, bool throwOnError)
		{
			// A null stream throws even when throwOnError is false.
			if (stream == null) throw new ArgumentNullException("stream");

			var mstm = new ManagedIStream(stream);
			IZenteVanDictionary dictionary;
			int hr = IpcServer.Default._dictionaryDeserialize(mstm, out dictionary);
			if (hr != 0)
			{
				if (throwOnError)
				{
					throw new Win32Exception(hr);
				}

				return null;
			}

			return new IpcDictionary(dictionary);
		}

		/// <summary>
		/// Gets the count of cells in this dictionary.
		/// </summary>
		/// <value>The count of cells in this dictionary.</value>
		public int Count
		{
			// Each of these properties makes a separate call to the native dictionary.
			get { return CheckDisposed().GetCount(); }
		}

		/// <summary>
		/// Gets all of the cell keys in this dictionary.
		/// </summary>
		/// <value>The cell keys of this dictionary.</value>
		public string[] Keys
		{
			// This cast throws InvalidCastException if the native side does not return a string[].
			get { return (string[]) CheckDisposed().GetKeys(); }
		}

		/// <summary>
		/// Gets all of the cell values in this dictionary.
		/// </summary>
		/// <value>The cell values of this dictionary.</value>
		public object[] Values
		{
			get { return (object[]) CheckDisposed().GetValues(); }
		}

		/// <summary>
		/// Converts this instance to a read-only managed dictionary.
		/// </summary>
		/// <returns>The read-only managed dictionary.</returns>
		public ReadOnlyDictionary<string, object> ToReadOnlyManagedDictionary()
		{
			return (ReadOnlyDictionary<string, object>) ToManagedDictionary(true);
		}

		/// <summary>
		/// Converts this instance to a managed dictionary.
		/// </summary>
		/// <returns>The managed dictionary.</returns>
		public IDictionary<string, object> ToManagedDictionary()
		{
			return ToManagedDictionary(false);
		}

		// Converts this instance to a managed dictionary.
		private IDictionary<string, object> ToManagedDictionary(bool readOnly)
		{
			// Keys compare case-insensitively. If the native side holds keys differing only by
			// case, the later one overwrites the earlier.
			var managedDict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			foreach (var pair in this)
			{
				// A dictionary may have another sub-dictionary inside
				var dict = pair.Value as IZenteVanDictionary;
				if (dict != null)
				{
					// Nested dictionaries are converted recursively with the same readOnly flag.
					// The cast in ToReadOnlyManagedDictionary relies on this.
					managedDict[pair.Key] = new IpcDictionary(dict).ToManagedDictionary(readOnly);
					continue;
				}

				// A dictionary may have a sub-dictionary array inside
				var dictArray = pair.Value as object[];
				if (dictArray != null)
				{
					// Sub-dictionaries inside arrays are replaced in place; other elements are
					// kept as they are.
					for (int i = 0; i < dictArray.Length; i++)
					{
						var subDict = dictArray[i] as IZenteVanDictionary;
						if (subDict != null)
						{
							dictArray[i] = new IpcDictionary(subDict).ToManagedDictionary(readOnly);
						}
					}
				}

				// Normal values
				managedDict[pair.Key] = pair.Value;
			}

			// The read-only result wraps managedDict, which nothing else holds.
			return readOnly ? new ReadOnlyDictionary<string, object>(managedDict) : managedDict;
		}

		/// <summary>
		/// Gets or sets the value of the specfic cell of this dictionary.
		/// </summary>
		/// <value>The value of the specific cell.</value>
		public object this[string key]
		{
			get
			{
				object value;
				TryGetValue(key, out value);
				return value;
			}

			set
			{
				SetValue(key, value);
			}
		}

		/// <summary>
		/// Serializes this instance to a byte array.
		/// </summary>
		/// <returns>The byte array serialized from this instance.</returns>
		public byte[] Serialize()
		{
			using (var stream = new MemoryStream())
			{
				Serialize(stream);
				// ToArray copies the whole buffer regardless of the stream position.
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Serializes this instance to <see cref="Stream"/>.
		/// </summary>
		public void Serialize(Stream stream)
		{
			if (stream == null) throw new ArgumentNullException("stream");

			var mstm = new ManagedIStream(stream);
			int hr = CheckDisposed().Serialize(mstm);
			if (hr != 0)
			{
				throw new Win32Exception(hr);
			}
		}

		/// <summary>
		/// Returns an enumerator that iterates through this collection.
		/// </summary>
		/// <returns>An enumerator that can be used to iterate through the collection.</returns>
		[ SuppressMessage( "ReSharper", "RedundantParameterDeclaration" ) ]
		public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
		{
			// Because this is an iterator, ToArray runs at the first MoveNext. Enumeration then
			// walks that snapshot, so changes made while iterating are not seen and do not break
			// the loop.
			var pairs = ToArray();
			foreach (var pair in pairs)
			{
				yield return pair;
			}
		}

		// Coalesces values for setting
		private static object CoalesceValue(object value)
		{
			// This pass-through check must stay ahead of the IEnumerable branch. Strings and byte
			// arrays are enumerable and would otherwise be stored as arrays of chars or bytes. An
			// IpcDictionary passes unchanged because it implements IZenteVanDictionary.
			if (value == null || value is string || value is IZenteVanDictionary || value is byte[])
			{
				return value;
			}

			if (value is IntPtr)
			{
				var ptr = (IntPtr) value;
				if (ptr == IntPtr.Zero)
				{
					return null;
				}

				// Pointers are stored as plain integers whose width follows the process bitness.
				// On a 64-bit process, a pointer of 4096 becomes the Int64 4096. A zero pointer is
				// stored as null.
				return (IntPtr.Size == 8) ? ptr.ToInt64() : ptr.ToInt32();
			}

			var convertible = value as IIpcDictionaryConvertible;
			if (convertible != null)
			{
				return convertible.Convert();
			}

			var idict = value as IDictionary;
			if (idict != null)
			{
				// Nested managed dictionaries become native sub-dictionaries, following the key
				// rules of FromValue.
				return FromValue(idict);
			}

			if (value is Guid)
			{
				var guid = (Guid) value;
				// Guids are stored as 38-character strings in the braced "B" form, not as Guid
				// values.
				return guid.ToString("B");
			}

			// Any other enumerable becomes an object[] with each element coalesced recursively, so
			// nested lists become nested object[] arrays.
			var enumerator = value as IEnumerable;
			if (enumerator != null)
			{
				var list = new List<object>();
				foreach (var v in enumerator)
				{
					var item = CoalesceValue(v);
					list.Add(item);
				}

				return list.ToArray();
			}

			return value;
		}

		/// <summary>
		/// Sets value to the specific cell. If key does not exist, a new cell is added to the dictionary with the specified key;
		/// otherwise, the previous value of the cell is replaced by this value.
		/// </summary>
		/// <param name="key">The key of the cell to be set.</param>
		/// <param name="value">The value to be set.</param>
		public void SetValue(string key, object value)
		{
			if (key == null) throw new ArgumentNullException("key");

			var dict = CheckDisposed();
			// Values are coalesced before crossing into native code. An empty key is passed on;
			// only null is rejected.
			var coalesced = CoalesceValue(value);
			int hr = dict.SetValue(key, ref coalesced);
			if (hr != 0)
			{
				throw new Win32Exception(hr);
			}
		}

		/// <summary>
		/// Removes the cell with the specified key from the dictionary.
		/// </summary>
		/// <param name="key">The key of the cell to remove.</param>
		/// <returns>
		/// True if the cell was removed; false if the key was not found.
		/// </returns>
		public bool RemoveValue(string key)
		{
			if (key == null) throw new ArgumentNullException("key");

			int hr = CheckDisposed().RemoveValue(key);
			// S_FALSE means the key was absent. Any other non-zero HRESULT is an error.
			if (hr == 1) // S_FALSE
			{
				return false;
			}

			if (hr != 0)
			{
				throw new Win32Exception(hr);
			}

			return true;
		}

		/// <summary>
		/// Tries to gets the value with the specific key from the dictionary.
		/// </summary>
		/// <param name="key">The specific key of the cell.</param>
		/// <param name="value">The value of the cell.</param>
		/// <returns>
		/// <c>True</c> if the key of cell is found; otherwise, false.
		/// </returns>
		public bool TryGetValue(string key, out object value)
		{
			if (key == null) throw new ArgumentNullException("key");

			int hr = CheckDisposed().GetValue(key, out value);
			// S_FALSE means the key is absent; the value then holds whatever the native side
			// returned. The indexer ignores this result, so reading a missing key never throws.
			if (hr == 1) // S_FALSE
			{
				return false;
			}

			if (hr != 0)
			{
				throw new Win32Exception(hr);
			}

			return true;
		}

		/// <summary>
		/// Gets the value with the specific key.
		/// </summary>
		/// <param name="key">The specific key of the cell.</param>
		/// <returns>The value of the cell.</returns>
		public string GetNullifiedValue(string key)
		{
			return GetNullifiedValue(key, null, null);
		}

		/// <summary>
		/// Gets the trimmed value with the specific key; returning specific value if the dictionary does not contain the key.
		/// If the value is an empty string, it replaces with null.
		/// </summary>
		/// <param name="key">The specific key of the cell.</param>
		/// <param name="defaultValue">The specfic value to be returned when the dictionary does not contain the key.</param>
		/// <returns>The value of the cell; or <c>DefaultValue</c> if the dictioanry does not contain the key.</returns>
		public string GetNullifiedValue(string key, string defaultValue)
		{
			return GetNullifiedValue(key, null, defaultValue);
		}

		/// <summary>
		/// Gets the string value with specific key and specific format provider.
		/// </summary>
		/// <param name="key">The specific key of the cell.</param>
		/// <param name="provider">The <c>IFormatProvider</c>.</param>
		/// <param name="defaultValue">The specfic value to be returned when the dictionary does not contain the key.</param>
		/// <returns>The value of the cell; or <c>DefaultValue</c> if the dictioanry does not contain the key.</returns>
		public string GetNullifiedValue(string key, IFormatProvider provider, string defaultValue)
		{
			object val;
			if (!TryGetValue(key, out val))
			{
				return defaultValue;
			}

			if (val == null)
			{
				return null;
			}

			// A stored null gives null, but a non-string value gives defaultValue.
			if (!(val is string))
			{
				return defaultValue;
			}

			return string.Format(provider, "{0}", val).Nullify();
		}

		/// <summary>
		/// Gets the eventually converted value with the specific key.
		/// </summary>
		/// <typeparam name="T">The converting target type of the value.</typeparam>
		/// <param name="key">The specific key of the cell.</param>
		/// <param name="defaultValue">The specfic value to be returned when the dictionary does not contain the key.</param>
		/// <returns>The eventually converted value of the cell; or <c>DefaultValue</c> if the dictioanry does not contain the key.</returns>
		public T GetValue<T>(string key, T defaultValue = default(T))
		{
			object val;
			if (!TryGetValue(key, out val))
			{
				return defaultValue;
			}

			T cast;
			// A failed conversion returns defaultValue instead of throwing.
			if (!Conversions.TryChangeType(val, out cast))
			{
				return defaultValue;
			}

			return cast;
		}

		/// <summary>
		/// Determines whether the dictionary contains a specific key.
		/// </summary>
		/// <param name="key">The specific key to find.</param>
		/// <returns>
		/// True if the dictionary contains the key; or otherwise, false.
		/// </returns>
		public bool ContainsKey(string key)
		{
			if (key == null) throw new ArgumentNullException("key");

			// Only zero counts as present. Any other code, errors included, reads as false without
			// an exception.
			return CheckDisposed().Contains(key) == 0;
		}

		/// <summary>
		/// Removes all of the keys and values.
		/// </summary>
		public void Clear()
		{
			CheckDisposed().Clear();
		}

		private IZenteVanDictionary CheckDisposed()
		{
			// The field is read once into a local, and that local is what gets checked and
			// returned.
			var dict = _dictionary;
			if (dict == null)
			{
				throw new ObjectDisposedException("IpcDictionary");
			}

			return dict;
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// The field is read once and cleared before the release. Later calls then throw
			// ObjectDisposedException, and a second Dispose does nothing.
			var dict = _dictionary;
			if (dict != null)
			{
				_dictionary = null;
				// Releases the underlying COM object
				Marshal.FinalReleaseComObject(dict);
			}
		}

		/// <summary>
		/// Builds a readable representation of this dictionary for tracing.
		/// </summary>
		/// <returns>
		/// String representation of this dictionary.
		/// </returns>
		public string Trace()
		{
			// The output looks like {`a`:1 (Int32)|`b`:<null>}.
			return "{" + string.Join("|", ToArray().Select(kv => "`" + kv.Key + "`:" + Trace(kv.Value))) + "}";
		}

		// Traces the object
		private static string Trace(object value)
		{
			if (value == null)
			{
				return "<null>";
			}

			var dict = value as IpcDictionary;
			if (dict != null)
			{
				return dict.Trace();
			}

			var idict = value as IZenteVanDictionary;
			if (idict != null)
			{
				dict = new IpcDictionary(idict);
				return dict.Trace();
			}

			var bytes = value as byte[];
			if (bytes != null)
			{
				// The byte length is shown before the hex text.
				return "[#" + bytes.Length + "# " + bytes.ToHexa(64) + "]";
			}

			var arr = value as Array;
			if (arr != null)
			{
				// Only the first dimension is counted, but Cast enumerates every element. An
				// int[2,3] shows #2# followed by six items.
				return "[#" + arr.GetLength(0) + "# " + String.Join(",", arr.Cast<object>().Select(o => Trace(o))) + "]";
			}

			// Other values show their text and their runtime type name.
			return string.Format("{0} ({1})", value, value.GetType().Name);
		}

		#region IDictionary<TKey,TValue>

		/// <summary>
		/// Add goes through SetValue, so a duplicate key gets SetValue's behaviour instead of an
		/// ArgumentException here.
		/// </summary>
		void IDictionary<string, object>.Add(string key, object value)
		{
			SetValue(key, value);
		}

		bool IDictionary<string, object>.Remove(string key)
		{
			return RemoveValue(key);
		}

		void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item)
		{
			SetValue(item.Key, item.Value);
		}

		ICollection<string> IDictionary<string, object>.Keys
		{
			// This returns a copy, so changing the list does not change the dictionary.
			get { return new List<string>(Keys); }
		}

		ICollection<object> IDictionary<string, object>.Values
		{
			get { return new List<object>(Values); }
		}

		bool ICollection<KeyValuePair<string, object>>.IsReadOnly
		{
			get { return false; }
		}

		[SuppressMessage("ReSharper", "RedundantNameQualifier")]
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item)
		{
			object value;
			if (!TryGetValue(item.Key, out value))
			{
				return false;
			}

			// Values compare with the stored value's own Equals, and null matches only null. The
			// key is removed only when the values match.
			return ((value == null) ? (item.Value == null) : value.Equals(item.Value)) && RemoveValue(item.Key);
		}

		bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item)
		{
			object value;
			if (!TryGetValue(item.Key, out value))
			{
				return false;
			}

			return (value == null) ? (item.Value == null) : value.Equals(item.Value);
		}

		/// <summary>
		/// Coverts this instance to an array of KeyValuePair.
		/// </summary>
		public KeyValuePair<string, object>[] ToArray()
		{
			object keys, values;
			int hr = CheckDisposed().GetKeysAndValues(out keys, out values);
			if (hr != 0)
			{
				throw new Win32Exception(hr);
			}

			// Keys and values are paired by index, so both arrays are expected to have the same
			// length.
			var keysArray = (string[]) keys;
			var valuesArray = (object[]) values;
			var array = new KeyValuePair<string, object>[keysArray.Length];
			for (int i = 0; i < keysArray.Length; i++)
			{
				array.SetValue(new KeyValuePair<string, object>(keysArray[i], valuesArray[i]), i);
			}

			return array;
		}

		/// <summary>
		/// Copies the elements to the specific array, starting from a particular index.
		/// </summary>
		/// <param name="array">The array.</param>
		/// <param name="arrayIndex">Index of the array.</param>
		public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
		{
			if (array == null) throw new ArgumentNullException("array");

			var localArray = ToArray();
			// Only the entries that fit are copied, without throwing. With 5 entries, an array of
			// length 4 and arrayIndex 2, the first 2 are copied.
			for (int i = 0; i < Math.Min(localArray.Length, array.Length - arrayIndex); i++)
			{
				array.SetValue(localArray[i], i + arrayIndex);
			}
		}

		#endregion

		#region IDictionaryCOM

		int IZenteVanDictionary.GetValue(string name, out object value)
		{
			return CheckDisposed().GetValue(name, out value);
		}

		int IZenteVanDictionary.SetValue(string name, ref object pv)
		{
			var dict = CheckDisposed();
			// Calls through the COM interface skip CoalesceValue. The local copy means changes the
			// native side makes to the ref argument are not written back to pv.
			object value = pv;
			return dict.SetValue(name, ref value);
		}

		int IZenteVanDictionary.GetCount()
		{
			return CheckDisposed().GetCount();
		}

		int IZenteVanDictionary.RemoveValue(string name)
		{
			return CheckDisposed().RemoveValue(name);
		}

		int IZenteVanDictionary.Clear()
		{
			return CheckDisposed().Clear();
		}

		object IZenteVanDictionary.GetKeys()
		{
			return CheckDisposed().GetKeys();
		}

		object IZenteVanDictionary.GetValues()
		{
			return CheckDisposed().GetValues();
		}

		int IZenteVanDictionary.GetKeysAndValues(out object pvKeys, out object pvValues)
		{
			return CheckDisposed().GetKeysAndValues(out pvKeys, out pvValues);
		}

		int IZenteVanDictionary.Contains(string name)
		{
			return CheckDisposed().Contains(name);
		}

		int IZenteVanDictionary.Serialize(System.Runtime.InteropServices.ComTypes.IStream stream)
		{
			return CheckDisposed().Serialize(stream);
		}

		#endregion
	}
}
