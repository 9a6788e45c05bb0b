using ShellN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.WindowsPropertySystem
{
    /// <summary>
    /// Wrapper Class around the native Win32 API for
    /// creating an <see cref="IPropertyStore"/> 
    /// </summary>
    public sealed class MemoryPropertyStore : IEnumerable<KeyValuePair<PropertyKey, object>>
    {
        private readonly PropertySystem.IPropertyStore _store;
        private readonly INamedPropertyStore _namedStore;
        private readonly PropertySystem.IPropertyBag _bag;

        [DllImport("propsys")]
        internal static extern HRESULT PSCreateMemoryPropertyStore(
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out PropertySystem.IPropertyStore store);

        [DllImport("propsys")]
        private static extern HRESULT PSCreateMemoryPropertyStore(
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out PropertySystem.IPersistSerializedPropStorage storage);

        /// <summary>
        /// COM calls through this interface by slot position, so the methods must stay in the
        /// native order. IsDirty keeps its raw result so that S_FALSE ("not dirty") comes back as a
        /// value instead of being treated as an error.
        /// </summary>
        [ComImport]
        [Guid("00000109-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IPersistStream
        {
            #region Actual methods

            Guid GetClassID();
            [PreserveSig]
            int IsDirty();

            void Load(IStream pstm);
            void Save(IStream pstm, bool fClearDirty);

            long GetSizeMax();

            #endregion
        }

        [ComImport]
        [Guid("0000010C-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IPersist
        {
            Guid GetClassID();
        }

        /// <summary>
        /// Adapts a managed Stream to COM IStream for Save and Load. It neither owns nor disposes
        /// the wrapped stream.
        /// </summary>
        private class NativeStream : IStream
        {
            private readonly Stream _stream;

            public NativeStream(Stream stream)
            {
                _stream = stream;
            }

            public void Read(byte[] pv, int cb, IntPtr pcbRead)
            {
                var result = _stream.Read(pv, 0, cb);
                // The count may be less than cb, and is zero at end of stream. The out pointer is
                // optional under the IStream contract, so it is written only when non-null.
                if (pcbRead != IntPtr.Zero) Marshal.WriteInt32(pcbRead, result);
            }

            public void Write(byte[] pv, int cb, IntPtr pcbWritten)
            {
                _stream.Write(pv, 0, cb);
                // Stream.Write either writes all cb bytes or throws, so cb is reported as the
                // written count.
                if (pcbWritten != IntPtr.Zero) Marshal.WriteInt32(pcbWritten, cb);
            }

            public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
            {
                // The IStream origins 0, 1 and 2 (set, current, end) map directly onto SeekOrigin
                // Begin, Current and End.
                var result = _stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
                if (plibNewPosition != IntPtr.Zero) Marshal.WriteInt64(plibNewPosition, result);
            }

            public void SetSize(long libNewSize)
            {
                _stream.SetLength(libNewSize);
            }

            public void Commit(int grfCommitFlags)
            {
                _stream.Flush();
            }

            public void Stat(out global::System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
            {
                // Type 2 is STGTY_STREAM. grfMode uses the STGM access values: 0 is read, 1 is
                // write and 2 is read/write. A stream that can neither read nor write is reported
                // as an IOException.
                pstatstg = new global::System.Runtime.InteropServices.ComTypes.STATSTG {type = 2, cbSize = _stream.Length, grfMode = 0};
                if (_stream.CanRead && _stream.CanWrite) pstatstg.grfMode |= 2;
                else if (_stream.CanRead) pstatstg.grfMode |= 0;
                else if (_stream.CanWrite) pstatstg.grfMode |= 1;
                else throw new IOException();
            }

            public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
            {
                if (pstm == null) throw new ArgumentNullException(nameof(pstm));
                long read;
                using (var wrapper = new StreamOnIStream(pstm))
                    read = _stream.CopyTo(wrapper, cb);

                // The same count is reported for both read and written.
                if (pcbRead != IntPtr.Zero) Marshal.WriteInt64(pcbRead, read);
                if (pcbWritten != IntPtr.Zero) Marshal.WriteInt64(pcbWritten, read);
            }

            /// <summary>
            /// Transactions, locking and cloning are not offered, so native code calling these gets
            /// a failure result.
            /// </summary>
            public void Revert() { throw new NotSupportedException(); }
            public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
            public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
            public void Clone(out IStream ppstm) { throw new NotSupportedException(); }
        }

        public MemoryPropertyStore()
        {
            // The constructor throws if the native store cannot be created. The named and bag
            // views are optional; either stays null when the object does not support that
            // interface.
            PSCreateMemoryPropertyStore(typeof(IPropertyStore).GUID, out _store)
                .ThrowOnError();
            _namedStore = _store as INamedPropertyStore;
            _bag = _store as PropertySystem.IPropertyBag;
        }

        /// <summary>
        /// The encapsulated native IPropertyStore
        /// </summary>
        public object NativeObject => _store;

        /// <summary>
        /// Gets the number of properties
        /// </summary>
        public int Count => _store.GetCount();

        /// <summary>
        /// Gets the number of named properties
        /// (if <see cref="INamedPropertyStore"/> is supported.
        /// </summary>
        public int NamedCount
        {
            get
            {
                // Returns 0 rather than throwing when named properties are unsupported, so named
                // enumeration simply yields nothing.
                if (_namedStore == null) return 0;
                _namedStore.GetNameCount(out var n);
                return n;
            }
        }

        /// <summary>
        /// Gets an enumerable for the named properties (if <see cref="INamedPropertyStore"/> is supported)
        /// </summary>
        public IEnumerable<KeyValuePair<string, object>> NamedProperties
        {
            get
            {
                // This is an iterator, so nothing is read until the sequence is enumerated.
                using (var e = GetNamedEnumerator())
                    while (e.MoveNext()) yield return e.Current;
            }
        }

        /// <summary>
        /// Gets the value for the property key from the given index
        /// </summary>
        /// <typeparam name="T">The property value type</typeparam>
        /// <param name="index">The index</param>
        /// <param name="defaultValue">The returned value if the cast fails</param>
        public T GetValue<T>(int index, T defaultValue)
        {
            return GetValue(_store.GetAt(index), defaultValue);
        }

        /// <summary>
        /// Gets the value for the named property from the given index
        /// </summary>
        /// <typeparam name="T">The property value type</typeparam>
        /// <param name="index">The index</param>
        /// <param name="defaultValue">The returned value if getting the property failed or the cast fails</param>
        public T GetNamedValue<T>(int index, T defaultValue)
        {
            if (_namedStore == null) throw new NotSupportedException();
            _namedStore.GetNameAt(index, out var name);
            // A null name at the index yields defaultValue instead of a lookup.
            return name == null ? defaultValue : GetNamedValue(name, defaultValue);
        }

        /// <summary>
        /// Gets the value for the property key
        /// </summary>
        /// <typeparam name="T">The property value type</typeparam>
        /// <param name="key">The property key</param>
        /// <param name="defaultValue">The returned value when failed to read or cast</param>
        public T GetValue<T>(PropertyKey key, T defaultValue)
        {
            // defaultValue is returned both when the key is missing and when conversion fails, so
            // callers cannot tell the two apart.
            return TryGetValue(key, out var value) && Conversions.TryChangeType(value, out T typed)
                ? typed
                : defaultValue;
        }

        /// <summary>
        /// Gets the value for the named property 
        /// (if <see cref="INamedPropertyStore"/> is supported.
        /// </summary>
        /// <typeparam name="T">The property value type</typeparam>
        /// <param name="name">The property name</param>
        /// <param name="defaultValue">The returned value when failed to read or cast</param>
        public T GetNamedValue<T>(string name, T defaultValue)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            return TryGetNamedValue(name, out var value) && Conversions.TryChangeType(value, out T typed)
                ? typed
                : defaultValue;
        }

        /// <summary>
        /// Gets the value for the new style property bag
        /// </summary>
        /// <typeparam name="T">The property value type</typeparam>
        /// <param name="name">The property name</param>
        /// <param name="defaultValue">The returned value when failed to read or cast</param>
        public T GetBagValue<T>(string name, T defaultValue)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            return TryGetBagValue(name, out var value) && Conversions.TryChangeType(value, out T typed)
                ? typed
                : defaultValue;
        }

        /// <summary>
        /// Gets the <see cref="PropertyKey"/> for the given index
        /// </summary>
        /// <param name="index">The index</param>
        public PropertyKey GetPropertyKey(int index)
        {
            return _store.GetAt(index);
        }

        /// <summary>
        /// Gets the property name for the property at the given index
        /// </summary>
        /// <param name="index">The index</param>
        public string GetPropertyName(int index)
        {
            if (_namedStore == null) throw new NotSupportedException();

            _namedStore.GetNameAt(index, out var name);
            return name;
        }

        /// <summary>
        /// Gets the value of the property key from the given index
        /// </summary>
        /// <param name="index">The index</param>
        public object GetValue(int index)
        {
            return GetValue(_store.GetAt(index));
        }

        /// <summary>
        /// Gets the value of the named property from the given index (if <see cref="INamedPropertyStore"/> is supported)
        /// </summary>
        /// <param name="index">The index</param>
        public object GetNamedValue(int index)
        {
            if (_namedStore == null) throw new NotSupportedException();

            _namedStore.GetNameAt(index, out var name);
            return name == null ? null : GetNamedValue(name);
        }

        /// <summary>
        /// Gets the value of the named property (if <see cref="INamedPropertyStore"/> is supported
        /// </summary>
        /// <param name="name">The name of the property</param>
        public object GetNamedValue(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            // A missing name gives null here, but an unsupported named store still throws
            // NotSupportedException.
            TryGetNamedValue(name, out var value);
            return value;
        }

        /// <summary>
        /// Gets the value of the property described by the <see cref="PropertyDescription"/>
        /// </summary>
        /// <param name="description">The property description</param>
        public object GetValue(PropertyDescription description)
        {
            if (description == null) throw new ArgumentNullException(nameof(description));
            return GetValue(description.PropertyKey);
        }

        /// <summary>
        /// Gets the value of the property
        /// </summary>
        /// <param name="key">The property key</param>
        public object GetValue(PropertyKey key)
        {
            TryGetValue(key, out var value);
            return value;
        }

        /// <summary>
        /// Tries to get the value of the property described by the given description
        /// </summary>
        /// <param name="description">The property description</param>
        /// <param name="value">The returned value</param>
        public bool TryGetValue(PropertyDescription description, out object value)
        {
            if (description == null) throw new ArgumentNullException(nameof(description));
            return TryGetValue(description.PropertyKey, out value);
        }

        /// <summary>
        /// Tries to get the value of the given property
        /// </summary>
        /// <param name="key">The property key</param>
        /// <param name="value">The returned value</param>
        public bool TryGetValue(PropertyKey key, out object value)
        {
            // Any result other than S_OK counts as failure, including success codes such as
            // S_FALSE. The value is read before pv is disposed at the end of the using block.
            using (var pv = new PropVariant())
                if (_store.GetValue(ref key, pv) != (int) HRESULT.S_OK)
                {
                    value = null;
                    return false;
                }
                else value = pv.Value;
            return true;
        }

        /// <summary>
        /// Tries to get the value of the named property (if <see cref="INamedPropertyStore"/> is supported)
        /// </summary>
        /// <param name="name">The name of the property</param>
        /// <param name="value">The returned value</param>
        public bool TryGetNamedValue(string name, out object value)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (_namedStore == null) throw new NotSupportedException();

            using (var pv = new PropVariant())
                if (_namedStore.GetNamedValue(name, pv) != HRESULT.S_OK)
                {
                    value = null;
                    return false;
                }
                else value = pv.Value;
            return true;
        }

        /// <summary>
        /// Tries to get the value of the named property from the new style property bag
        /// </summary>
        /// <param name="name">The name of the property</param>
        /// <param name="value">The returned value</param>
        public bool TryGetBagValue(string name, out object value)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (_bag == null) throw new NotSupportedException();

            // On failure the assignment clears value, and comparing null to null is always false.
            // The method therefore returns false with value null.
            return !_bag.Read(name, out value, IntPtr.Zero).IsError || (value = null) != null;
        }

        /// <summary>
        /// Sets the value of the given property
        /// </summary>
        /// <param name="description">The property description</param>
        /// <param name="value">The value</param>
        public void SetValue(PropertyDescription description, object value)
        {
            if (description == null) throw new ArgumentNullException(nameof(description));
            SetValue(description.PropertyKey, value);
        }

        /// <summary>
        /// Sets the value of the given property
        /// </summary>
        /// <param name="key">The property key</param>
        /// <param name="value">The value</param>
        public void SetValue(PropertyKey key, object value)
        {
            using (var pv = new PropVariant(value))
            {
                var hr = _store.SetValue(ref key, pv);
                // Any result other than S_OK, including other success codes, is thrown with the
                // HRESULT as the error code.
                if (hr != (int) HRESULT.S_OK) throw new Win32Exception(hr);
            }
        }

        /// <summary>
        /// Sets the value of the named property(if <see cref="INamedPropertyStore"/> is supported)
        /// </summary>
        /// <param name="name">The name of the property</param>
        /// <param name="value">The value</param>
        public void SetNamedValue(string name, object value)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (_namedStore == null) throw new NotSupportedException();
            using (var pv = new PropVariant(value))
                _namedStore.SetNamedValue(name, pv).ThrowOnError();
        }

        /// <summary>
        /// Sets the value of the named property from the new style property bag
        /// </summary>
        /// <param name="name">The name of the property</param>
        /// <param name="value">The value</param>
        public void SetBagValue(string name, object value)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            if (_bag == null) throw new NotSupportedException();
            _bag.Write(name, ref value).ThrowOnError();
        }

        /// <summary>
        /// Calls the native Commit method
        /// </summary>
        public void Commit()
        {
            _store.Commit();
        }

        /// <summary>
        /// Serializes the property store to the given stream using
        /// the native IPersistStream.Save method
        /// </summary>
        /// <param name="stream">The stream to write to</param>
        public void Serialize(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            // The cast fails with InvalidCastException if the store does not expose
            // IPersistStream. Save clears the dirty flag, and the caller's stream is left open.
            var persist = (IPersistStream)_store;
            var native = new NativeStream(stream);
            persist.Save(native, true);
        }

        public byte[] Serialize()
        {
            using (var ms = new MemoryStream())
            {
                Serialize(ms);
                // ToArray copies the whole buffer whatever the current position is.
                return ms.ToArray();
            }
        }

        public static MemoryPropertyStore Deserialize(byte[] bytes)
        {
            return Deserialize(bytes, true);
        }

        public static MemoryPropertyStore Deserialize(byte[] bytes, bool throwOnError = true)
        {
            // Null or buffers under 4 bytes return null even when throwOnError is true.
            if (bytes == null || bytes.Length < 4) return null;

            Stream is_;
            // When the signature appears at offset 4, the buffer is loaded with a leading Int32
            // holding its length. For example, 100 bytes become a 104-byte stream whose first four
            // bytes are 100 in little-endian order, followed by the original 100 bytes.
            if (bytes.Length > 8 && BitConverter.ToInt32(bytes, 4) == 0x53505331) // "1SPS"
            {
                is_ = new MemoryStream(bytes.Length + 4);
                var writer = new BinaryWriter(is_);
                writer.Write(bytes.Length);
                writer.Write(bytes);
                // Rewinds past the prefix written above so that Load starts at the length field.
                is_.Position = 0;
            }
            else is_ = new MemoryStream(bytes);

            // Only the internal MemoryStream is disposed here, once loading finishes.
            using (is_)
                return Deserialize(is_, throwOnError);
        }

        /// <summary>
        /// Creates a new instance of <see cref="MemoryPropertyStore"/> and tries to
        /// deserialize the given stream using <see cref="IPersistStream"/> interface
        /// </summary>
        /// <param name="stream">The stream to read from</param>
        public static MemoryPropertyStore Deserialize(Stream stream)
        {
            return Deserialize(stream, true);
        }

        public static MemoryPropertyStore Deserialize(Stream stream, bool throwOnError = true)
        {
            // A null stream returns null rather than throwing, even when throwOnError is true.
            if (stream == null)
                return null;

            var store = new MemoryPropertyStore();
            var persist = (IPersistStream)store._store;
            var native = new NativeStream(stream);
            // With throwOnError false, every exception from Load is swallowed. The store is
            // returned anyway, holding whatever the load left in it.
            if (throwOnError) persist.Load(native);
            else
                try { persist.Load(native); }
                catch { }
            return store;
        }

        /// <summary>
        /// Traces all properties
        /// </summary>
        /// <returns>The properties as string</returns>
        public string Trace()
        {
            // Each entry is formatted as "key=text (type)". For a null value the type part is
            // empty, because string concatenation treats null as "".
            return string.Join(", ", this.Select(
                k => "" + k.Key + "=" + new Property(k.Key) { Value = k.Value }.TextValue + " (" + k.Value?.GetType() + ")"));
        }

        /// <summary>
        /// Gets an enumerable of all properties
        /// </summary>
        public IEnumerator<KeyValuePair<PropertyKey, object>> GetEnumerator()
        {
            // Count is read once, so properties added during enumeration are not visited.
            var count = Count;
            for (var i = 0; i < count; i++)
            {
                var key = GetPropertyKey(i);
                // A value that cannot be read is still yielded, as null.
                var value = GetValue(key);
                yield return new KeyValuePair<PropertyKey, object>(key, value);
            }
        }

        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Gets an enumerable of all named properties (if <see cref="INamedPropertyStore"/> is supported)
        /// </summary>
        public IEnumerator<KeyValuePair<string, object>> GetNamedEnumerator()
        {
            // When named properties are unsupported, NamedCount is 0, so the throwing calls below
            // are never reached.
            var count = NamedCount;
            for (var i = 0; i < count; i++)
            {
                var key = GetPropertyName(i);
                var value = GetNamedValue(i);
                yield return new KeyValuePair<string, object>(key, value);
            }
        }
    }
}
