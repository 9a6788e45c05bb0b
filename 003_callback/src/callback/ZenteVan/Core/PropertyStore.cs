using System;
using System.Collections.Generic;
using System.Linq;

using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.WindowsPropertySystem;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// Represents a set of properties associated with a <see cref="ZenteVan.Core.Folder"/>,
    /// <see cref="ZenteVan.Core.Item"/>, <see cref="ZenteVan.Core.BrowsedItem"/>, or
    /// <see cref="ZenteVan.Core.FileSystemItem"/>.
    /// Not typically used on its own.
    /// </summary>
    public class PropertyStore
    {
        // Dictionary with enumeration order guarantee
        // https://codereview.stackexchange.com/a/137020
        private readonly List<PropertyKey> _keys = new List<PropertyKey>();
        /// <summary>
        /// Parallel lists keep insertion order for Keys and CopyTo, and _index maps a key to its
        /// slot in both lists, so all three must always change together.
        /// </summary>
        private readonly List<object> _values = new List<object>();
        /// <summary>
        /// Because entries are never removed, the index stored here stays valid for the life of the
        /// store.
        /// </summary>
        private readonly Dictionary<PropertyKey, int> _index = new Dictionary<PropertyKey, int>();

        /// <summary>
        /// Freeze and SetValue lock on this object, so SetValue calls are held off while a copy is
        /// made.
        /// </summary>
        private readonly object _freezeLock = new object();

        // Shell

        /// <summary>
        /// Gets a property store format ID used to declare properties.
        /// </summary>
        public static Guid FormatId => new Guid("c0dec0de-7631-44f3-9ad7-0383a4c10f23");

        /// <summary>
        /// Gets the property key used to specify the location of an additional handler
        /// or verb for the file. For example: "command:OpenAs".
        /// </summary>
        public static PropertyKey AssociationElements => new PropertyKey(FormatId, 3);

        /// <summary>
        /// Gets the property key used to specify the index of an overlay icon handled by the folder.
        /// </summary>
        public static PropertyKey OverlayIconLocation => new PropertyKey(FormatId, 4);

        /// <summary>
        /// Gets the property key used to specify a Windows folder cookie.
        /// </summary>
        public static PropertyKey Cookie => new PropertyKey(FormatId, 5);

        /// <summary>
        /// Gets the property key used to specify the persist lass identifier (CLSID) of the property sheet
        /// handler to be created by default when the user displays the folder view's shortcut menu.
        /// </summary>
        public static PropertyKey PropSheetClsid => new PropertyKey(FormatId, 6);

        /// <summary>
        /// Gets the property key used to specify a combination of folder flags.
        /// </summary>
        public static PropertyKey FolderFlags => new PropertyKey(FormatId, 7);

        /// <summary>
        /// Gets the property key used to specify the logical size of items in the large or small icon view.
        /// </summary>
        public static PropertyKey FolderIconSize => new PropertyKey(FormatId, 8);

        /// <summary>
        /// Gets the property key used to specify the mode in which to display a folder.
        /// </summary>
        public static PropertyKey FolderViewMode => new PropertyKey(FormatId, 9);

        /// <summary>
        /// Gets the property key used to specify the unique ID that corresponds to a specific folder type descriptor.
        /// </summary>
        public static PropertyKey FolderTypeId => new PropertyKey(FormatId, 10);

        /// <summary>
        /// Gets the property key used to specify identity name.
        /// </summary>
        public static PropertyKey IdentityName => new PropertyKey(FormatId, 11);

        /// <summary>
        /// Gets the property key used to specify the initial item to delegate when activated.
        /// This property is retrieved by the <c><see cref="ZenteVan.Core.WindowsShell.IDelegateFolder"/></c>
        /// interface.
        /// </summary>
        public static PropertyKey DelegateItem => new PropertyKey(FormatId, 12);

        /// <summary>
        /// Gets the property key used to specify properties of a current item.
        /// </summary>
        public static PropertyKey CurrentItem => new PropertyKey(FormatId, 13);

        /// <summary>
        /// Gets the property key used to to specify properties of a transfer medium.
        /// </summary>
        public static PropertyKey TransferMediumItem => new PropertyKey(FormatId, 14);

        /// <summary>
        /// Gets the property key used to specify properties of the item to display.
        /// </summary>
        public static PropertyKey DisplayItem => new PropertyKey(FormatId, 15);

        /// <summary>
        /// Gets the property key used to specify properties of the item to be cached for folder state
        /// restoration.
        /// </summary>
        public static PropertyKey ViewStateIdentityItem => new PropertyKey(FormatId, 16);

        /// <summary>
        /// Gets the property key used to specify properties of the folder preview item.
        /// </summary>
        public static PropertyKey PreviewItem => new PropertyKey(FormatId, 17);

        /// <summary>
        /// Gets the property key used to specify the number of items to be included in a search.
        /// </summary>
        public static PropertyKey MaxItemCount => new PropertyKey(FormatId, 18);

        /// <summary>
        /// Gets the property key used to specify the class identifier (CLSID) of an "apparent" class.
        /// </summary>
        public static PropertyKey Moniker => new PropertyKey(FormatId, 19);

        /// <summary>
        /// Gets the property key used to specify the underlying object supports IStream.
        /// </summary>
        public static PropertyKey SupportsIStream => new PropertyKey(FormatId, 20);

        /// <summary>
        /// Gets the property key used to specify a storage object available for new folders and document files.
        /// </summary>
        public static PropertyKey Storage => new PropertyKey(FormatId, 21);

        /// <summary>
        /// Gets the property key used to specify the view's window handle.
        /// </summary>
        public static PropertyKey ViewHwnd => new PropertyKey(FormatId, 22);

        /// <summary>
        /// Gets the property key used to specify the path in the file system.
        /// </summary>
        public static PropertyKey FileSystemPath => new PropertyKey(FormatId, 23);

        /// <summary>
        /// True only for keys built from FormatId, that is, the keys declared on this class.
        /// </summary>
        public static bool IsOwnedProperty(Guid formatId) =>
            formatId == FormatId;

        /// <summary>
        /// Gets property keys in <c><see cref="PropertyStore"/></c>.
        /// </summary>
        /// <value>
        /// Built-in and user-set property keys in <c><see cref="PropertyStore"/></c>.
        /// </value>
        public virtual IReadOnlyList<PropertyKey> Keys => _keys;

        /// <summary>
        /// Gets the number of keys in <c><see cref="PropertyStore"/></c>.
        /// </summary>
        /// <value>
        /// The number of properties stored in the store.
        /// </value>
        public virtual int Count => _keys.Count;

        /// <summary>
        /// Gets the <see cref="PropertyKey"/> at <paramref name="index"/>.
        /// </summary>
        /// <param name="index">
        /// The index of a key in <c><see cref="PropertyStore"/></c>.
        /// </param>
        /// <param name="key">The key at <paramref name="index"/>.</param>
        /// <returns>
        /// <see langword="true"/> on success, <see langword="false"/> otherwise.
        /// </returns>
        public virtual bool TryGetAt(int index, out PropertyKey key)
        {
            // An out-of-range index is reported through the return value rather than thrown, and
            // key gets the default PropertyKey.
            if (index < 0 || index >= _keys.Count)
            {
                key = default;
                return false;
            }

            key = _keys[index];
            return true;
        }

        /// <summary>
        /// Gets the index of a <paramref name="key"/> in <c><see cref="PropertyStore"/></c>.
        /// </summary>
        /// <param name="key">The key to lookup.</param>
        /// <returns>
        /// The index of <paramref name="key"/>, or <c>-1</c> if not found.
        /// </returns>
        public virtual int GetIndex(PropertyKey key)
        {
            // A missing key gives -1 instead of throwing, and SetValue and TryGetValue treat any
            // negative value as absent.
            if (!_index.TryGetValue(key, out int index))
            {
                return -1;
            }

            return index;
        }

        /// <summary>
        /// Returns a value indicating whether the value property is writable.
        /// </summary>
        /// <param name="key">
        /// The key that identifies the property value to check.
        /// </param>
        /// <returns>
        /// <c>true</c> if the property value can be changed; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        /// This method is used by clients with write access to the store instance.
        /// </remarks>
        public virtual bool IsWritable(PropertyKey key) => true; // all are writable

        /// <summary>
        /// Sets a property, adding or replacing the property.
        /// </summary>
        /// <param name="key">The key identifying the property.</param>
        /// <param name="value">The value of the property that we want to set.</param>
        /// <remarks>
        /// Generally, the implementation of this method will store the value in a memory cache and only commit it
        /// only when the property store is committed, using <see cref="PropertyStore.Commit()"/>, but storing
        /// the value directly to disk should also be allowed.
        /// </remarks>
        public virtual void SetValue(PropertyKey key, object value)
        {
            lock (_freezeLock)
            {
                // An existing key keeps its first position, so replacing a value never reorders Keys.
                int index = GetIndex(key);

                if (index < 0)
                {
                    // Indices are not reused.
                    index = _keys.Count;
                    // _index.Add comes first so a duplicate key throws before either list grows, and
                    // the three collections stay the same length.
                    _index.Add(key, index);
                    _keys.Add(key);
                    _values.Add(value);
                }
                else
                {
                    // A null value is stored as it is, so the key is still counted and still listed in
                    // Keys.
                    _values[index] = value;
                }
            }
        }

        /// <summary>
        /// Gets the value of a property.
        /// </summary>
        /// <param name="key">The key to lookup.</param>
        /// <param name="value">The value of the property, or <c>null</c> if not found.</param>
        /// <returns>
        /// <see langword="true"/> if the store contains a property with the specified key,
        /// <see langword="false"/> otherwise.
        /// </returns>
        public virtual bool TryGetValue(PropertyKey key, out object value)
        {
            int index = GetIndex(key);
 
            // A stored null and a missing key both give a null value; only the return value tells
            // them apart.
            if (index < 0)
            {
                value = null;
                return false;
            }

            value = _values[index];
            return true;
        }

        /// <summary>
        /// Gets the string value of a property, or <paramref name="defaultValue"/> if the property was not found.
        /// </summary>
        /// <param name="key">The key to lookup.</param>
        /// <param name="provider">
        /// An object that supplies culture-specific formatting information used to format
        /// the property value as a string.
        /// </param>
        /// <param name="defaultValue">
        /// The value to return if the property doesn't exist or isn't a string.
        /// </param>
        /// <returns>
        /// The value of the property, or <paramref name="defaultValue"/> if the property was not found
        /// or isn't a string.
        /// </returns>
        public string GetNullifiedValue(
            PropertyKey key,
            IFormatProvider provider = null,
            string defaultValue = null)
        {
            // A missing key gives defaultValue, but a key stored with null gives null, not
            // defaultValue.
            if (!TryGetValue(key, out object obj))
            {
                return defaultValue;
            }
            else
            {
                if (obj is null)
                {
                    return null;
                }
                else
                {
                    // Only string values are formatted; any other type falls back to defaultValue
                    // and is never turned into a string.
                    if (obj is string)
                    {
                        // Conversions.Nullify runs on the formatted text before it is returned.
                        return Conversions.Nullify(string.Format(provider, "{0}", obj));
                    }
                    else
                    {
                        return defaultValue;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the value of a property.
        /// </summary>
        /// <param name="key">The key to lookup.</param>
        /// <param name="defaultValue">
        /// The value to return if the property doesn't exist.
        /// </param>
        /// <returns>
        /// The value of the property, or <paramref name="defaultValue"/> if the property was not found.
        /// </returns>
        public virtual object GetValue(PropertyKey key, object defaultValue) =>
            TryGetValue(key, out object value) ? value : defaultValue;

        /// <summary>
        /// Gets the value of a property, or <paramref name="defaultValue"/> if the property was not found.
        /// </summary>
        /// <typeparam name="T">The type to retrieve the value as.</typeparam>
        /// <param name="key">The key to lookup.</param>
        /// <param name="defaultValue">
        /// The value to return if the property doesn't exist or can't be converted.
        /// </param>
        /// <returns>
        /// The value of the property, or <paramref name="defaultValue"/> if the property was not found
        /// or couldn't be converted to <typeparamref name="T"/>.
        /// </returns>
        public virtual T GetValue<T>(PropertyKey key, T defaultValue = default)
        {
            // A missing key and a failed conversion both give defaultValue, so callers cannot tell
            // the two cases apart.
            if (!TryGetValue(key, out object obj))
            {
                return defaultValue;
            }
            else
            {
                if (!Conversions.TryChangeType(obj, out T value))
                {
                    return defaultValue;
                } 
                
                return value;
            }
        }

        /// <summary>
        /// Returns a copy of <c><see cref="PropertyStore"/></c>.
        /// </summary>
        /// <returns></returns>
        public virtual PropertyStore Clone()
        {
            // The copy is always a plain PropertyStore, whatever type this instance is, so
            // subclass overrides are not carried over.
            var store = new PropertyStore();
            CopyTo(store);
            return store;
        }

        /// <summary>
        /// Copies all key-value pairs from the current instance into <paramref name="store"/>.
        /// </summary>
        /// <param name="store">The <c><see cref="PropertyStore"/></c> to copy into.</param>
        public virtual void CopyTo(PropertyStore store)
        {
            // Copying into itself returns early; otherwise it would walk Keys while SetValue
            // writes into the same store.
            if (store == this)
            {
                // No op when copying into itself.
                return;
            }

            // Keys are copied in insertion order, and keys that already exist in the target keep
            // their own positions there.
            foreach (PropertyKey key in Keys)
            {
                // Every key in Keys has a slot, so this lookup always succeeds and its result can
                // be ignored.
                TryGetValue(key, out object value);

                // No need to check the result of this operation.
                // The arguments are always valid.
                store.SetValue(key, value);
            }
        }

        /// <summary>
        /// Returns a snapshot, so later SetValue calls on this store do not show in the frozen
        /// copy.
        /// </summary>
        internal PropertyStore Freeze()
        {
            lock (_freezeLock)
            {
                return Clone();
            }
        }

        /// <summary>
        /// Obtains the name of a built-in <see cref="PropertyKey"/> used in <see cref="PropertyStore"/>.
        /// </summary>
        /// <param name="key">The key of a built-in property.</param>
        /// <returns>
        /// Fully qualified name of the property or <c>null</c> if the key wasn't found. This is meant to be
        /// used for serialization purposes.
        /// </returns>
        public static string GetBuiltInPropertyKeyName(PropertyKey key)
        {
            // Walks the public static PropertyKey properties by reflection, so adding a new key
            // property makes it resolvable here as well.
            foreach (var property in
                typeof(PropertyStore).GetProperties(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public)
                    .Where((field) => field.PropertyType == typeof(PropertyKey)))
            {
                // Each property getter builds a new key, so this compares by value, and the first
                // property whose key matches wins.
                if (((PropertyKey)property.GetValue(null)) == key)
                {
                    // For example, the key (FormatId, 5) gives the full class name followed by
                    // ".Cookie".
                    return typeof(PropertyStore).FullName + "." + property.Name;
                }
            }

            // A key not declared on this class, including one with another format ID, gives null.
            return null;
        }

        /// <summary>
        /// Values are already held in memory, so committing does nothing here; subclasses can
        /// override it to persist them.
        /// </summary>
        public virtual void Commit()
        {
        }
    }
}
