using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using callback.ZenteVan.Core.Utilities;

namespace callback.ZenteVan.Core.Synchronization
{

    /// <summary>
    /// The state information of a <see cref="EndPointSynchronizer"/> item.
    /// </summary>
    public sealed class StateSyncEntry
    {

        /// <summary>
        /// Initializes a new StateSyncEntry instance.
        /// </summary>
        public StateSyncEntry()
        {
            // The extended data dictionary is parsed lazily from the serialized string the first
            // time a key or value is requested.
            _extendedDataDictionary = new Lazy<IDictionary<string, string>>(GetDictionary);
        }


        /// <summary>
        /// A globally unique identifier for this entry, or null for the root entry.
        /// </summary>
        [Key]
        public string Id { get; set; }
        /// <summary>
        /// The identifier of the parent <see cref="StateSyncEntry"/>, or its <see cref="Id"/> for the root entry.
        /// </summary>
        [Required]
        public string ParentId { get; set; }
        /// <summary>
        /// A case-sensitive unique name of this entry amongst sibling entries.
        /// </summary>
        [Required]
        public string Name { get; set; }
        /// <summary>
        /// The last write time of the underlying file.
        /// </summary>
        public DateTimeOffset LastWriteTime { get; set; }
        /// <summary>
        /// The creation time of the underlying file.
        /// </summary>
        public DateTimeOffset CreationTime { get; set; }
        /// <summary>
        /// The attributes of the underlying file.
        /// </summary>
        public SyncEntryAttributes Attributes { get; set; }
        /// <summary>
        /// The size in bytes of the underlying file.
        /// </summary>
        public long Size { get; set; }
        /// <summary>
        /// A null/empty-delimited string in the form "name1=value1;name2=value2" as returned by <see cref="DictionarySerializer"/>.
        /// </summary>
        public string ExtendedData
        {
            get => _extendedData;
            set
            {
                // Setting an identical string keeps the parsed dictionary; any other value
                // discards it so it is reparsed on next access.
                if (value == _extendedData)
                    return;
                _extendedData = value;
                _extendedDataDictionary = new Lazy<IDictionary<string, string>>(GetDictionary);
            }
        }
        string _extendedData;
        Lazy<IDictionary<string, string>> _extendedDataDictionary;
        /// <summary>
        /// An optional <see cref="EndPointSynchronizer"/>-provided opaque string that its <see cref="EndPointSynchronizer.GetEntryContent(string,SyncGetEntryContentOptions)"/> method can use to ensure non-matching content versions are not returned when called post enumeration.
        /// </summary>
        public string ContentVersion { get; set; }


        /// <summary>
        /// Returns true when this entry represent a directory.
        /// </summary>
        [NotMapped]
        public bool IsDirectory => Attributes.HasFlag(SyncEntryAttributes.Directory);
        /// <summary>
        /// Returns true when this entry represent a hidden file.
        /// </summary>
        [NotMapped]
        public bool IsHidden => Attributes.HasFlag(SyncEntryAttributes.Hidden);

        /// <summary>
        /// The <see cref="Name"/> of this instance escaped with <see cref="MultiPointSynchronizer.EscapeNameToFileName(string,int,bool)"/>.
        /// </summary>
        /// <remarks>
        /// Set: sets <see cref="Name"/> from the input using <see cref="MultiPointSynchronizer.UnescapeFileNameToName(string,bool)"/>.
        /// </remarks>
        [NotMapped]
        public string FileName
        {
            // A null Name gives a null FileName; otherwise the name is escaped to at most
            // MaximumNameLength characters.
            get => Name == null ? null : MultiPointSynchronizer.EscapeNameToFileName(Name, MaximumNameLength, true);
            // Setting FileName replaces Name with the unescaped value, so both always describe the
            // same name.
            set => Name = MultiPointSynchronizer.UnescapeFileNameToName(value, true);
        }
        /// <summary>
        /// The maximum length of a <see cref="Name"/>.
        ///</summary>
        public const int MaximumNameLength = 255;

        [NotMapped]
        public IEnumerable<string> ExtendedDataKeys => _extendedDataDictionary.Value.Keys;


        /// <summary>
        /// Returns the value of a specified named extended data value.
        /// </summary>
        public bool TryGetExtendedDataValue(string name, out string value)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            // Null names throw rather than being treated as a missing key.
            return _extendedDataDictionary.Value.TryGetValue(name, out value);
        }

        /// <summary>
        /// Returns the nullified value of a specified named extended data value.
        /// </summary>
        public string GetNullifiedExtendedDataValue(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            _extendedDataDictionary.Value.TryGetValue(name, out var value);
            // The stored value passes through Nullify before return; a missing key also reaches
            // Nullify with a null value.
            return value.Nullify();
        }

        /// <summary>
        /// Returns the value of a specified named extended data value, or the default value if it is not set.
        /// </summary>
        public T GetExtendedDataValue<T>(string name, T defaultValue = default(T))
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            // A missing key returns the default; a present key, even with a null value, goes
            // through the conversion.
            if (!_extendedDataDictionary.Value.TryGetValue(name, out var value))
                return defaultValue;
            // Conversion uses the invariant culture, matching how SetExtendedDataValue formats
            // non-string values.
            return Conversions.ChangeType(value, defaultValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets the value of a specified named extended data value.
        /// </summary>
        public void SetExtendedDataValue(string name, object value)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            var dictionary = _extendedDataDictionary.Value;
            // A null value keeps the key with a null value rather than removing it.
            if (value == null)
                dictionary[name] = null;
            else if (value is string stringValue)
                dictionary[name] = stringValue;
            else
                dictionary[name] = string.Format(CultureInfo.InvariantCulture, "{0}", value);
            // Writes the field directly, bypassing the ExtendedData setter, so the dictionary just
            // updated stays the cached one instead of being reparsed.
            _extendedData = DictionarySerializer<string>.Serialize(dictionary);
        }


        private IDictionary<string, string> GetDictionary()
        {
            return DictionarySerializer<string>.Deserialize(_extendedData);
        }


        /// <summary>
        /// Returns a description of the instance.
        /// </summary>
        public string Trace() => Trace(false);

        /// <summary>
        /// Returns a description of the instance.
        /// </summary>
        internal string Trace(bool parens = true)
        {
            StringBuilder builder = new StringBuilder();
            if (parens)
                builder.Append('[');

            builder.Append("EntryId='");
            builder.Append(Id);
            builder.Append('\'');
            if (ParentId != null)
            {
                builder.Append(" PId='");
                builder.Append(ParentId);
                builder.Append('\'');
            }
            if (Name != null)
            {
                builder.Append(" Name='");
                builder.Append(Name);
                builder.Append('\'');
            }
            // FileName is only shown when escaping changed the name.
            if (FileName != null && FileName != Name)
            {
                builder.Append(" FileName='");
                builder.Append(FileName);
                builder.Append('\'');
            }

            // DateTimeOffset.MinValue counts as unset and is left out of the trace.
            if (LastWriteTime != DateTimeOffset.MinValue)
            {
                builder.Append(" LastWrite=");
                builder.Append(((DateTimeOffset)LastWriteTime).ToLocalTime().ToString("O"));
            }
            if (CreationTime != DateTimeOffset.MinValue)
            {
                builder.Append(" Creation=");
                builder.Append(((DateTimeOffset)CreationTime).ToLocalTime().ToString("O"));
            }
            if (Attributes != default)
            {
                builder.Append(" Atts=");
                builder.Append(Attributes);
            }
            builder.Append(" Size=");
            builder.Append(Size);
            if (ContentVersion != null)
            {
                builder.Append(" Version='");
                builder.Append(ContentVersion);
                builder.Append('\'');
            }
            if (ExtendedData != null)
            {
                builder.Append(" EData='");
                builder.Append(ExtendedData);
                builder.Append('\'');
            }

            if (parens)
                builder.Append(']');

            return builder.ToString();
        }

        /// <summary>
        /// Returns a string representation for the instance.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
