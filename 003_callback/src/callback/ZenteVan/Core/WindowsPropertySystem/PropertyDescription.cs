using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.WindowsPropertySystem {
    /// <summary>
    /// Wraps a property description of the Windows property system, as returned by
    /// <see cref="PropertySystem.GetPropertyDescription(PropertyKey, bool)"/>.
    /// </summary>
    public sealed class PropertyDescription {
        private readonly PropertySystem.IPropertyDescription _description;
        private readonly Lazy<PropertyKey> _propertyKey;
        private readonly Lazy<string> _canonicalName;

        internal PropertyDescription(PropertySystem.IPropertyDescription description) {
            _description = description ?? throw new ArgumentNullException(nameof(description));
            _propertyKey = new Lazy<PropertyKey>(() => _description.GetPropertyKey());
            _canonicalName = new Lazy<string>(() => TakeString(_description.GetCanonicalName(out var name), name));
        }

        /// <summary>
        /// Gets the key of the described property.
        /// </summary>
        public PropertyKey PropertyKey => _propertyKey.Value;

        /// <summary>
        /// Gets the canonical name, for example "System.ItemNameDisplay".
        /// </summary>
        public string CanonicalName => _canonicalName.Value;

        /// <summary>
        /// Gets the flags that tell how the property is shown in views.
        /// </summary>
        public PROPDESC_VIEW_FLAGS ViewFlags => _description.GetViewFlags();

        /// <summary>
        /// Gets the default column state of the property.
        /// </summary>
        public SHCOLSTATE ColumnState => _description.GetColumnState();

        /// <summary>
        /// Formats a value of this property for display. A failing property system call throws
        /// <see cref="Win32Exception"/>.
        /// </summary>
        public string FormatForDisplay(object value, PROPDESC_FORMAT_FLAGS flags) {
            using (var pv = new PropVariant(value)) {
                var hr = _description.FormatForDisplay(pv, flags, out var text);
                if (hr < 0) {
                    throw new Win32Exception(hr);
                }
                return TakeString(hr, text);
            }
        }

        /// <summary>
        /// Coerces a value into the canonical type of this property. Success codes, a truncated
        /// value included, give true; a value the schema rejects gives false and a null result.
        /// </summary>
        public bool TryCoerceToCanonicalValue(object value, out object canonicalValue) {
            using (var pv = new PropVariant(value)) {
                var hr = _description.CoerceToCanonicalValue(pv);
                if (hr < 0) {
                    canonicalValue = null;
                    return false;
                }
                canonicalValue = pv.Value;
                return true;
            }
        }

        public override string ToString() => CanonicalName;

        /// <summary>
        /// Reads and frees a string the property system allocated with CoTaskMemAlloc.
        /// </summary>
        private static string TakeString(int hr, IntPtr text) {
            if (hr < 0 || text == IntPtr.Zero) {
                return null;
            }
            try {
                return Marshal.PtrToStringUni(text);
            } finally {
                Marshal.FreeCoTaskMem(text);
            }
        }
    }
}
