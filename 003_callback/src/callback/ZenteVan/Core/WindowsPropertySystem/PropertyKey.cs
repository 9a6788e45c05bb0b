using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace callback.ZenteVan.Core.WindowsPropertySystem {
    /// <summary>
    /// Represents a unique key that is used to identify a property.
    /// </summary>
    public struct PropertyKey : IEquatable<PropertyKey> {
        #region Constants
        /// <summary>
        /// Specifies the first usable PID.
        /// </summary>
        public const int PID_FIRST_USABLE = 2;

        /// <summary>
        /// Specifies the first usable PID.
        /// </summary>
        public const int FirstUsableId = 2;
        #endregion

        #region Unmanaged methods
        /// <summary>
        /// Gets a PROPERTYKEY from its string (text) form. This string can be obtained from SHGetPropertyStoreFromParsingName or IPropertyDescription::GetPropertyKey.
        /// </summary>
        /// <param name="pszString">A property key string, wchar_t pointer of the form {FormatID} PID.</param>
        /// <param name="key">When this method returns successfully, contains the PROPERTYKEY structure that the key string represents. When this method fails, pkey is set to PKEY_Null.</param>
        /// <returns>Returns S_OK if successful; otherwise, returns an HRESULT error code.</returns>
        [DllImport("propsys.dll", EntryPoint = "PSPropertyKeyFromString", CharSet = CharSet.Unicode)]
        private static extern int PSPropertyKeyFromString(string pszString, ref PropertyKey key);
        #endregion

        /// <summary>
        /// Same value as default(PropertyKey), so an unset key also reports IsNull.
        /// </summary>
        public readonly static PropertyKey Null = new PropertyKey(Guid.Empty, 0);

        /// <summary>
        /// FormatId and Id must stay the only instance fields, in this order. The struct is passed
        /// by ref to PSPropertyKeyFromString, so it must match PROPERTYKEY: a GUID followed by a
        /// 32-bit PID.
        /// </summary>
        public Guid FormatId { get; }

        public int Id { get; }

        public bool IsNull => FormatId == Guid.Empty && Id == 0;

        public PropertyKey(Guid formatId, int id) {
            FormatId = formatId;
            Id = id;
        }

        /// <summary>
        /// Expects exactly 20 bytes: 16 for the GUID, then a 4-byte PID read in machine byte order
        /// from offset 16. Bytes 02 00 00 00 there give Id 2 on little-endian Windows.
        /// </summary>
        public PropertyKey(byte[] data) {
            if(data == null) {
                throw new ArgumentNullException("data");
            }

            if(data.Length != 20) {
                throw new ArgumentException(null, "data");
            }

            FormatId = new Guid(data.Take(16).ToArray());
            Id = BitConverter.ToInt32(data, 16);
        }

        #region Statics
        public readonly static Guid PSGUID_FOLDER_COLUMNID = new Guid("9e5e05ac-1936-4a75-94f7-4704b8b01923");
        #endregion

        #region Static methods
        /// <summary>
        /// Gets a PROPERTYKEY from its string (text) form. This string can be obtained from SHGetPropertyStoreFromParsingName or IPropertyDescription::GetPropertyKey.
        /// </summary>
        /// <param name="value">The string to convert.</param>
        /// <param name="throwOnError">
        /// Indicates whether exceptions will be thrown
        /// when errors are encountered or a flag that indicates that null will be
        /// returned if there is an error.
        /// </param>
        /// <returns>Returns a converted PropertyKey struct if successful; otherwise returns a null reference if param throwOnError is false.</returns>
        public static PropertyKey? FromString(string value, bool throwOnError = true) {
            // A null string returns null without calling into propsys, even when throwOnError is
            // true.
            if(value == null) {
                return default(PropertyKey?);
            }

            PropertyKey result = new PropertyKey();

            int hr = PSPropertyKeyFromString(value, ref result);

            // Any nonzero HRESULT, S_FALSE included, counts as failure, and that HRESULT becomes
            // the exception's error code.
            if(hr != 0) {
                if(throwOnError) {
                    throw new Win32Exception(hr);
                } else {
                    return default(PropertyKey?);
                }
            }

            return result;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets the canonical name for this property.
        /// </summary>
        public string CanonicalName => Description?.CanonicalName;

        /// <summary>
        /// Gets the description of this property.
        /// </summary>
        public PropertyDescription Description => PropertySystem.GetPropertyDescription(this, false);
        #endregion

        #region Public methods
        public override int GetHashCode() {
            // Equal keys share the GUID and Id, so they hash alike.
            return FormatId.GetHashCode() ^ Id;
        }

        public bool Equals(PropertyKey other) {
            // Boxes this and defers to Equals(object), so both paths use one comparison.
            return other.Equals((object)this);
        }

        public override bool Equals(object obj) {
            if(obj == null) {
                return false;
            }

            if(!(obj is PropertyKey)) {
                return false;
            }

            PropertyKey other = (PropertyKey)obj;

            return other.FormatId.Equals(FormatId) && other.Id == Id;
        }

        /// <summary>
        /// Formats a property value for display. This method is a helper to convert strongly
        /// typed property values to Shell-defined property value formats.
        /// </summary>
        /// <param name="value">The value to use in formatting.</param>
        /// <param name="flags">The format options (PROPDESC_FORMAT_FLAGS) to use in formatting.</param>
        /// <returns>The property value, formatted for display.</returns>
        public string FormatForDisplay(object value, PROPDESC_FORMAT_FLAGS flags) {
            // Each read of Description performs a new lookup. A key with no description falls back
            // to plain string formatting, where a null value yields an empty string.
            PropertyDescription pd = Description;

            if(pd == null) {
                return string.Format("{0}", value);
            }

            return pd.FormatForDisplay(value, flags);
        }

        /// <summary>
        /// Coerces a strongly-typed value into the canonical value type for this property.
        /// </summary>
        /// <param name="value">The begin coerced.</param>
        /// <param name="canonicalValue">The coerced value in the canonical value type.</param>
        /// <returns>True if the data were able to be coerced. False if the data could not be coerced, or were not valid per Schema restriction rules.</returns>
        public bool TryCoerceToCanonicalValue(object value, out object canonicalValue) {
            PropertyDescription pd = Description;

            // With no description nothing can be coerced, so the out value is null.
            if(pd == null) {
                canonicalValue = null;
                return false;
            }

            return pd.TryCoerceToCanonicalValue(value, out canonicalValue);
        }
        #endregion

        #region Operators
        /// <summary>
        /// Determines whether the two specified objects are equal.
        /// </summary>
        /// <param name="key1">An object to compare.</param>
        /// <param name="key2">An object to compare.</param>
        /// <returns>True if the objects are equal; otherwise, false.</returns>
        public static bool operator ==(PropertyKey key1, PropertyKey key2) {
            return key1.Equals(key2);
        }

        /// <summary>
        /// Determines whether the two specified objects are not equal.
        /// </summary>
        /// <param name="key1">An object to compare.</param>
        /// <param name="key2">An object to compare.</param>
        /// <returns>True if the objects are not equal; otherwise, false.</returns>
        public static bool operator !=(PropertyKey key1, PropertyKey key2) {
            return !key1.Equals(key2);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns a string value that represents the PROPERTYKEY.
        /// </summary>
        /// <returns>A string that represents the PROPERTYKEY. Contains two components: the FormatID GUID and the PID (property ID) integer.</returns>
        public string ToValueString() {
            // "B" wraps the GUID in braces, giving the "{FormatID} PID" form that FromString
            // parses. PSGUID_FOLDER_COLUMNID with Id 2 gives
            // "{9e5e05ac-1936-4a75-94f7-4704b8b01923} 2".
            return FormatId.ToString("B") + " " + Id.ToString();
        }

        /// <summary>
        /// Returns a string value that represents the PROPERTYKEY.
        /// </summary>
        /// <returns>A string that represents the PROPERTYKEY. Contains two components: the FormatID GUID and the PID (property ID) integer.</returns>
        public override string ToString() {
            return ToValueString();
        }
        #endregion
    }
}
