/*
 * Presents two kinds of shell property store as ordinary .NET dictionaries, one keyed by string
 * names and one keyed by PropertyKey. Each wrapper holds only the store reference and reads keys
 * and values fresh from it on every call, so nothing is cached between calls. A null store makes
 * the wrapper empty and read-only: reads report not found, and writes fail with an access-denied
 * HRESULT. The PropertyKey wrapper commits after each direct write. Between BeginEdit and EndEdit
 * it instead queues writes and applies them with a single commit.
 */
using callback.ZenteVan.Core.WindowsPropertySystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace ShellN
{
    /// <summary>
    /// Wraps a store whose values are named by strings. Implements IDictionary as an adapter.
    /// </summary>
    internal class NamedPropertyStoreDictionary : IDictionary<string, object>
    {
        /// <summary>
        /// HRESULT raised through Marshal.ThrowExceptionForHR when a write is attempted on a
        /// wrapper with no store.
        /// </summary>
        private const int STG_E_ACCESSDENIED = unchecked((int)0x80030005);

        private readonly INamedPropertyStore _ps;

        public NamedPropertyStoreDictionary(INamedPropertyStore ps) => _ps = ps;

        /// <summary>
        /// The HRESULT from GetNameCount is not checked, so the value of count comes straight from
        /// the out parameter.
        /// </summary>
        public int Count { get { if (_ps == null) return 0; _ps.GetNameCount(out int count); return count; } }
        public bool IsReadOnly => _ps == null;
        public ICollection<string> Keys => KeysList;
        /// <summary>
        /// Builds a new List on every access, so callers get a snapshot of the names in index
        /// order. CopyTo casts Keys back to List&lt;string&gt;, so this must stay a List.
        /// </summary>
        private IList<string> KeysList { get { int count = Count; var keys = new List<string>(count); for (int i = 0; i < count; i++) { _ps.GetNameAt(i, out string key); keys.Add(key); } return keys; } }
        public ICollection<object> Values => ValuesList;
        /// <summary>
        /// Reads Keys again and fetches each value in that order. Each PropVariant is disposed
        /// after its Value has been taken out.
        /// </summary>
        private IList<object> ValuesList { get { var values = new List<object>(); foreach (string key in Keys) using (var val = new PropVariant()) { _ps.GetNamedValue(key, val); values.Add(val.Value); } return values; } }

        public object this[string name] {
            get {
                if (name == null) throw new ArgumentNullException(nameof(name));
                if (_ps == null) throw new KeyNotFoundException();
                using (var val = new PropVariant())
                {
                    _ps.GetNamedValue(name, val).ThrowOnError();
                    return val.Value;
                }
            }
            // The setter goes through Add, so it gets the same null and read-only checks.
            set => Add(name, value);
        }

        /// <summary>
        /// Unlike most dictionaries, Add does not check whether the name already exists. It passes
        /// the value straight to SetNamedValue.
        /// </summary>
        public void Add(string name, object value) { if (name == null) throw new ArgumentNullException(nameof(name)); if (IsReadOnly) Marshal.ThrowExceptionForHR(STG_E_ACCESSDENIED);
            using (var val = new PropVariant(value))
                _ps.SetNamedValue(name, val).ThrowOnError();
        }

        /// <summary>
        /// Removal writes an empty variant for the name. The success flag is read before
        /// ThrowOnError, and the return value is that flag.
        /// </summary>
        public bool Remove(string name) { if (name == null) throw new ArgumentNullException(nameof(name)); if (IsReadOnly) Marshal.ThrowExceptionForHR(STG_E_ACCESSDENIED); var hr = _ps.SetNamedValue(name, PropVariant.Empty); var res = hr.IsOk; hr.ThrowOnError(); return res; }
        /// <summary>
        /// Names are copied to an array first, so the loop does not depend on index-based
        /// enumeration of a store that is changing.
        /// </summary>
        public void Clear() { if (IsReadOnly) Marshal.ThrowExceptionForHR(STG_E_ACCESSDENIED); foreach (string name in Keys.ToArray()) _ps.SetNamedValue(name, PropVariant.Empty).ThrowOnError(); }

        /// <summary>
        /// Any failing HRESULT from the lookup counts as absent, not only a missing name.
        /// </summary>
        public bool ContainsKey(string name) { if (name == null) throw new ArgumentNullException(nameof(name)); if (_ps == null) return false; using (var val = new PropVariant()) { var hr = _ps.GetNamedValue(name, val); return hr.IsOk; } }
        public bool TryGetValue(string name, out object value) { if (name == null) throw new ArgumentNullException(nameof(name));
            if (_ps != null)
                using (var val = new PropVariant())
                    if (_ps.GetNamedValue(name, val).IsOk) { value = val.Value; return true; }
            value = null; return false;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => Enumerate().GetEnumerator();
        /// <summary>
        /// Keys and values are each read once when enumeration starts and are paired by position.
        /// This relies on the store giving the same name order on both reads.
        /// </summary>
        private IEnumerable<KeyValuePair<string, object>> Enumerate() { var keys = KeysList; var values = ValuesList; for (int i = 0; i < keys.Count; i++) yield return new KeyValuePair<string, object>(keys[i], values[i]); }

        /// <summary>
        /// The key must be present and the value must match by Equals. A null item value matches
        /// only a null stored value.
        /// </summary>
        public bool Contains(KeyValuePair<string, object> item) => TryGetValue(item.Key, out object value) && (item.Value == null ? value == null : item.Value.Equals(value));
        public void Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        /// <summary>
        /// Removes the entry only when both the key and the value match.
        /// </summary>
        public bool Remove(KeyValuePair<string, object> item) => Contains(item) && Remove(item.Key);
        /// <summary>
        /// Example: an array of length 5 with index 3 and Count 3 fails because 5 - 3 = 2 slots are
        /// free for 3 entries.
        /// </summary>
        public void CopyTo(KeyValuePair<string, object>[] array, int index) { if (array == null) throw new ArgumentNullException(nameof(array)); if (array.Rank != 1 || array.GetLowerBound(0) != 0) throw new ArgumentException(null, nameof(array)); var count = Count; if (index < 0 || index > array.Length) throw new ArgumentOutOfRangeException(nameof(index)); if (array.Length - index < count) throw new ArgumentException(null, nameof(array)); var keys = (List<string>)Keys; var values = (List<object>)Values; for (int i = 0; i < count; i++) array[index + i] = new KeyValuePair<string, object>(keys[i], values[i]); }
    }

    /// <summary>
    /// Wraps a property store whose properties are referenced via property keys. Implements IDictionary as an adapter.
    /// </summary>
    internal class PropertyStoreDictionary : IDictionary<PropertyKey, object>, IEditableObject, System.IServiceProvider
    {
        private const int STG_E_ACCESSDENIED = unchecked((int)0x80030005);

        private readonly IPropertyStore _ps;
        /// <summary>
        /// Holds pending changes while an edit session is open. Null means no session. A queued
        /// removal is stored as Type.Missing.
        /// </summary>
        private List<Tuple<PropertyKey, object>> _edited;

        public PropertyStoreDictionary(IPropertyStore ps) => _ps = ps;

        public int Count { get { if (_ps == null) return 0; _ps.GetCount(out int count); return count; } }
        public bool IsReadOnly => _ps == null;
        public ICollection<PropertyKey> Keys => KeysList;
        /// <summary>
        /// The list holds keys in index order. CopyTo casts Keys back to List&lt;PropertyKey&gt;.
        /// </summary>
        private IList<PropertyKey> KeysList { get { int count = Count; var keys = new List<PropertyKey>(count); for (int i = 0; i < count; i++) { _ps.GetAt(i, out PropertyKey key); keys.Add(key); } return keys; } }
        public ICollection<object> Values => ValuesList;
        /// <summary>
        /// The loop variable is copied to a local because GetValue takes the key by ref, and a
        /// foreach variable cannot be passed that way.
        /// </summary>
        private IList<object> ValuesList { get { var values = new List<object>(); foreach (PropertyKey key in Keys) { var _key = key; using (var val = new PropVariant()) { _ps.GetValue(ref _key, val); values.Add(val.Value); } } return values; } }

        public object this[PropertyKey key] {
            get {
                if (_ps == null) throw new KeyNotFoundException();
                using (var val = new PropVariant())
                {
                    _ps.GetValue(ref key, val).ThrowOnError();
                    return val.Value;
                }
            }
            set => Add(key, value);
        }

        public void EndEdit()
        {
            // EndEdit without a prior BeginEdit is an error.
            if (_edited == null) throw new InvalidOperationException();
            if (_edited.Count > 0)
            {
                // Changes are applied in queue order. Each one is removed from _edited once it is
                // written, so if SetValue throws, the unapplied changes stay queued and the
                // session stays open.
                foreach (var kvp in _edited.ToArray())
                    using (var val = new PropVariant(kvp.Item2))
                    {
                        PropertyKey key = kvp.Item1;
                        _ps.SetValue(ref key, val).ThrowOnError();
                        _edited.Remove(kvp);
                    }
                // A single commit covers every queued change. An empty session commits nothing.
                Commit();
            }
            _edited = null;
        }

        public void BeginEdit()
        {
            // Sessions cannot be nested.
            if (_edited != null) throw new InvalidOperationException();
            _edited = new List<Tuple<PropertyKey, object>>();
        }

        public void CancelEdit()
        {
            if (_edited == null) throw new InvalidOperationException();
            // Nothing was written to the store during the session, so discarding the queue is
            // enough to cancel.
            _edited = null;
        }

        /// <summary>
        /// Inside a session the value is only queued. Outside one, each Add writes and commits
        /// straight away.
        /// </summary>
        public void Add(PropertyKey key, object value) { if (IsReadOnly) Marshal.ThrowExceptionForHR(STG_E_ACCESSDENIED); if (_edited != null) { _edited.Add(new Tuple<PropertyKey, object>(key, value)); return; }
            using (var val = new PropVariant(value))
            {
                _ps.SetValue(ref key, val).ThrowOnError();
                Commit();
            }
        }

        /// <summary>
        /// Inside a session this always returns true, without checking whether the key exists.
        /// </summary>
        public bool Remove(PropertyKey key) { if (IsReadOnly) Marshal.ThrowExceptionForHR(STG_E_ACCESSDENIED);  if (_edited != null) { _edited.Add(new Tuple<PropertyKey, object>(key, Type.Missing)); return true; }
            // Commits only when the empty write succeeded. A failing write returns false instead
            // of throwing.
            var res = _ps.SetValue(ref key, PropVariant.Empty).IsOk;
            if (res) Commit();
            return res;
        }

        /// <summary>
        /// The keys are snapshotted before branching. In a session this queues one removal for each
        /// key present now.
        /// </summary>
        public void Clear() { if (IsReadOnly) Marshal.ThrowExceptionForHR(STG_E_ACCESSDENIED); var keys = Keys.ToArray(); if (_edited != null) { foreach (PropertyKey key in keys) _edited.Add(new Tuple<PropertyKey, object>(key, Type.Missing)); return; }
            foreach (var _key in keys)
            {
                var key = _key;
                _ps.SetValue(ref key, PropVariant.Empty).ThrowOnError();
            }
            // One commit follows all the empty writes.
            Commit();
        }

        public bool ContainsKey(PropertyKey key) { if (_ps == null) return false; using (var val = new PropVariant()) return _ps.GetValue(ref key, val).IsOk; }

        public bool TryGetValue(PropertyKey key, out object value)
        {
            if (_ps != null)
                using (var val = new PropVariant())
                    if (_ps.GetValue(ref key, val).IsOk) { value = val.Value; return true; }
            value = null; return false;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public IEnumerator<KeyValuePair<PropertyKey, object>> GetEnumerator() => Enumerate().GetEnumerator();

        private void Commit()
        {
            // Guards the call on _ps below.
            if (IsReadOnly) Marshal.ThrowExceptionForHR(STG_E_ACCESSDENIED);
            _ps.Commit().ThrowOnError();
        }

        private IEnumerable<KeyValuePair<PropertyKey, object>> Enumerate() { var keys = KeysList; var values = ValuesList; for (int i = 0; i < keys.Count; i++) yield return new KeyValuePair<PropertyKey, object>(keys[i], values[i]); }

        public bool Contains(KeyValuePair<PropertyKey, object> item) => TryGetValue(item.Key, out object value) && (item.Value == null ? value == null : item.Value.Equals(value));
        public void Add(KeyValuePair<PropertyKey, object> item) => Add(item.Key, item.Value);
        public bool Remove(KeyValuePair<PropertyKey, object> item) => Contains(item) && Remove(item.Key);
        public void CopyTo(KeyValuePair<PropertyKey, object>[] array, int index) { if (array == null) throw new ArgumentNullException(nameof(array)); if (array.Rank != 1 || array.GetLowerBound(0) != 0) throw new ArgumentException(null, nameof(array)); var count = Count; if (index < 0 || index > array.Length) throw new ArgumentOutOfRangeException(nameof(index)); if (array.Length - index < count) throw new ArgumentException(null, nameof(array)); var keys = (List<PropertyKey>)Keys; var values = (List<object>)Values; for (int i = 0; i < count; i++) array[index + i] = new KeyValuePair<PropertyKey, object>(keys[i], values[i]); }

        public object GetService(Type serviceType)
        {
            // Matches by interface GUID. Only a request for IPropertyStore returns the wrapped
            // store; any other type gets null.
            if (serviceType != null && serviceType.GUID == typeof(IPropertyStore).GUID) return _ps;
            return null;
        }
    }
}
