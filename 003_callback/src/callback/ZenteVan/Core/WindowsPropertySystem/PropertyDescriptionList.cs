/*
 * Keeps an ordered list of property descriptions, each paired with view flags, and turns it into a
 * Windows "prop:" list string. Keys, canonical names and descriptions are resolved through
 * PropertySystem and all go through the single Add(PropertyDescription, flags) path, which keeps
 * one entry per description by replacing any match. ToString puts each entry's flag markers from
 * GetFlagString before its canonical name. The IPropVariantConvertible value is that same string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime;

namespace callback.ZenteVan.Core.WindowsPropertySystem {
    public sealed class PropertyDescriptionList : ICollection<Tuple<PropertyDescription, PROPDESC_VIEW_FLAGS>>, IPropVariantConvertible {
        /// <summary>
        /// Holds the entries in insertion order; ToString emits them in this order.
        /// </summary>
        private readonly List<Tuple<PropertyDescription, PROPDESC_VIEW_FLAGS>> _list;
        // Summary:
        //     The PropertyDescriptionList prefix string (Windows property description lists use the syntax "prop:PreviewDetails;-System.Keywords" to define properties).
        public const string Prefix = "prop:";

        // Summary:
        //     Initializes a new instance of the PropertyDescriptionList class.
        public PropertyDescriptionList() : this((string)null) {
            
        }

        // Summary:
        //     Initializes a new instance of the PropertyDescriptionList class from an
        //     existing property list, and optionally throws an exception if there was an
        //     error parsing the list.
        //
        // Parameters:
        //   propList:
        //     A Windows property description list string. Property descriptions have the
        //     format '[PROPDESC_VIEW_FLAGS][symbol or canonical name]'. Entries are delimited
        //     by ';'.
        //   throwOnError:
        //     Indicates whether exceptions are thrown when errors occur in parsing. The default
        //     is to not throw errors.
        //
        // Exceptions:
        //   T:System.ArgumentNullException:
        //     Thrown if the string containing the list to parse is a null reference.
        public PropertyDescriptionList(string propList, bool throwOnError = false) {
            // This is the only place _list is assigned. Every other constructor chains here,
            // directly or through the parameterless one, so the list exists before any AddRange
            // call in those constructors.
            _list = PropertySystem.GetPropertyDescriptionList(propList, throwOnError);
        }

        public PropertyDescriptionList(params PropertyKey[] keys) : this(keys, PROPDESC_VIEW_FLAGS.PDVF_DEFAULT) { }

        public PropertyDescriptionList(PROPDESC_VIEW_FLAGS flags, params PropertyKey[] keys) : this(keys, flags) { }

        // Summary:
        //     Initializes a new instance of the PropertyDescriptionList class from a collection
        //     of PropertyKey values.
        //
        // Parameters:
        //   keys:
        //     A collection of PropertyKeys to include in the list.
        public PropertyDescriptionList(IEnumerable<PropertyKey> keys, PROPDESC_VIEW_FLAGS flags = PROPDESC_VIEW_FLAGS.PDVF_DEFAULT) : this() {
            AddRange(keys, flags);
        }

        public PropertyDescriptionList(params PropertyDescription[] properties) : this(properties, PROPDESC_VIEW_FLAGS.PDVF_DEFAULT) {

        }

        public PropertyDescriptionList(PROPDESC_VIEW_FLAGS flags, params PropertyDescription[] properties) : this(properties, flags) { }

        public PropertyDescriptionList(IEnumerable<PropertyDescription> properties) : this(properties, PROPDESC_VIEW_FLAGS.PDVF_DEFAULT) { }

        public PropertyDescriptionList(IEnumerable<PropertyDescription> properties, PROPDESC_VIEW_FLAGS flags = PROPDESC_VIEW_FLAGS.PDVF_DEFAULT) : this() {
            AddRange(properties, flags);
        }

        public int Count => _list.Count;

        public void Clear() {
            _list.Clear();
        }

        public IEnumerator<Tuple<PropertyDescription, PROPDESC_VIEW_FLAGS>> GetEnumerator() {
            return _list.GetEnumerator();
        }

        public void Add(PropertyKey key, PROPDESC_VIEW_FLAGS flags = PROPDESC_VIEW_FLAGS.PDVF_DEFAULT) {
            // Passes true to the lookup, unlike AddRange(IEnumerable<PropertyKey>), which passes
            // false and skips null results.
            Add(PropertySystem.GetPropertyDescription(key, true), flags);
        }

        public void Add(string propertyCanonicalName, PROPDESC_VIEW_FLAGS flags = PROPDESC_VIEW_FLAGS.PDVF_DEFAULT) {
            if(propertyCanonicalName == null) throw new ArgumentNullException("propertyCanonicalName");
            Add(PropertySystem.GetPropertyDescription(propertyCanonicalName, true), flags);
        }

        /// <summary>
        /// Equality is tested with the == operator on PropertyDescription. A match is removed
        /// before the new tuple is appended, so adding a description again moves it to the end with
        /// the new flags instead of leaving a duplicate.
        /// </summary>
        public void Add(PropertyDescription property, PROPDESC_VIEW_FLAGS flags = PROPDESC_VIEW_FLAGS.PDVF_DEFAULT) {
            // Check property isn't null
            if(property == null) throw new ArgumentNullException("property");

            // Check if the property already exists
            var existingItem = _list.FirstOrDefault(p => p.Item1 == property);

            if(existingItem != null)
                _list.Remove(existingItem);

            // Add the property to the collection
            _list.Add(new Tuple<PropertyDescription, PROPDESC_VIEW_FLAGS>(property, flags));
        }

        public bool Remove(PropertyDescription property) {
            // Check property isn't null
            if(property == null) throw new ArgumentNullException("property");

            // Check if the property already exists
            var existingItem = _list.FirstOrDefault(p => p.Item1 == property);

            // Returns false both when no entry matches and when the list removal fails.
            return existingItem != null && _list.Remove(existingItem);
        }

        public void AddRange(params PropertyKey[] keys) {
            // The cast selects the IEnumerable overload. Without it, the call would bind to this
            // params overload again and recurse.
            AddRange((IEnumerable<PropertyKey>)keys);
        }

        public void AddRange(PROPDESC_VIEW_FLAGS flags, params PropertyKey[] keys) {
            AddRange(keys, flags);
        }

        /// <summary>
        /// A null sequence is ignored instead of throwing.
        /// </summary>
        public void AddRange(IEnumerable<PropertyKey> keys, PROPDESC_VIEW_FLAGS flags = PROPDESC_VIEW_FLAGS.PDVF_DEFAULT) {
            if(keys == null) {
                return;
            }

            foreach (var key in keys) {
                // Passing false means a key that does not resolve can come back as null. The check
                // below then skips that key, so the method does not fail on it.
                var property = PropertySystem.GetPropertyDescription(key, false);

                if(property != null) {
                    Add(property, flags);
                }
            }
        }

        public void AddRange(params PropertyDescription[] properties) {
            // The cast stops the call from binding back to this params overload.
            AddRange((IEnumerable<PropertyDescription>)properties);
        }

        public void AddRange(PROPDESC_VIEW_FLAGS flags, params PropertyDescription[] properties) {
            AddRange(properties, flags);
        }

        /// <summary>
        /// A null sequence is ignored. A null element still reaches Add, which throws
        /// ArgumentNullException for it.
        /// </summary>
        public void AddRange(IEnumerable<PropertyDescription> properties, PROPDESC_VIEW_FLAGS flags = PROPDESC_VIEW_FLAGS.PDVF_DEFAULT) {
            if(properties == null) {
                return;
            }

            foreach(var item in properties) {
                Add(item, flags);
            }
        }

        /// <summary>
        /// Builds the prefix markers by appending one character for each flag it finds, in a fixed
        /// order. The result stays null when no listed flag is set, because concatenating null with
        /// a string gives just the string. Example: SHOWINSECONDARYLIST | FILLAREA | SORTDESCENDING
        /// gives "2#-".
        /// </summary>
        public static string GetFlagString(PROPDESC_VIEW_FLAGS flags = PROPDESC_VIEW_FLAGS.PDVF_DEFAULT) {
            string result = null;

            // Only one list digit is written. With SECONDARY set, "0" means PRIMARY and
            // SHOWBYDEFAULT are also set, "1" means PRIMARY is also set, and "2" means SECONDARY
            // alone. Without SECONDARY, no digit is written.
            if(flags.HasFlag(PROPDESC_VIEW_FLAGS.PDVF_SHOWINSECONDARYLIST)) {
                if(flags.HasFlag(PROPDESC_VIEW_FLAGS.PDVF_SHOWINPRIMARYLIST)) {
                    if(flags.HasFlag(PROPDESC_VIEW_FLAGS.PDVF_SHOWBYDEFAULT)) {
                        result += "0";
                    } else {
                        result += "1";
                    }
                } else {
                    result += "2";
                }
            }

            if(flags.HasFlag(PROPDESC_VIEW_FLAGS.PDVF_FILLAREA)) {
                result += "#";
            }

            if(flags.HasFlag(PROPDESC_VIEW_FLAGS.PDVF_BEGINNEWGROUP)) {
                result += "^";
            }

            if(flags.HasFlag(PROPDESC_VIEW_FLAGS.PDVF_RIGHTALIGN)) {
                result += "/";
            }

            if(flags.HasFlag(PROPDESC_VIEW_FLAGS.PDVF_CENTERALIGN)) {
                result += "|";
            }

            if(flags.HasFlag(PROPDESC_VIEW_FLAGS.PDVF_HIDELABEL)) {
                result += "~";
            }

            if(flags.HasFlag(PROPDESC_VIEW_FLAGS.PDVF_SHOWONLYIFPRESENT)) {
                result += "*";
            }

            if(flags.HasFlag(PROPDESC_VIEW_FLAGS.PDVF_HIDDEN)) {
                result += "?";
            }

            if(flags.HasFlag(PROPDESC_VIEW_FLAGS.PDVF_SORTDESCENDING)) {
                result += "-";
            }

            return result;
        }

        /// <summary>
        /// Example: suppose the first entry is System.Keywords with flags that add no marker, and
        /// the second is System.Size with only PDVF_SORTDESCENDING. The result is
        /// "prop:System.Keywords;-System.Size". An empty list yields just "prop:".
        /// </summary>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();

            foreach(var item in _list) {
                // A separator goes before every entry except the first, so the string has no
                // leading or trailing ';'.
                if(sb.Length > 0) {
                    sb.Append(';');
                }

                // A null flag string appends nothing.
                sb.Append(GetFlagString(item.Item2));
                sb.Append(item.Item1.CanonicalName);
            }

            return Prefix + sb;
        }

        #region ICollection<Tuple<PropertyDescription, PROPDESC_VIEW_FLAGS>> Members

        /// <summary>
        /// Appends the tuple directly to the backing list, without the null check or the
        /// replacement of an existing entry that the public Add overloads perform.
        /// </summary>
        void ICollection<Tuple<PropertyDescription, PROPDESC_VIEW_FLAGS>>.Add(Tuple<PropertyDescription, PROPDESC_VIEW_FLAGS> item) {
            _list.Add(item);
        }

        /// <summary>
        /// Matches whole tuples, so both the description and the flags must be equal.
        /// </summary>
        bool ICollection<Tuple<PropertyDescription, PROPDESC_VIEW_FLAGS>>.Contains(Tuple<PropertyDescription, PROPDESC_VIEW_FLAGS> item) {
            return _list.Contains(item);
        }

        void ICollection<Tuple<PropertyDescription, PROPDESC_VIEW_FLAGS>>.CopyTo(Tuple<PropertyDescription, PROPDESC_VIEW_FLAGS>[] array, int arrayIndex) {
            _list.CopyTo(array, arrayIndex);
        }

        bool ICollection<Tuple<PropertyDescription, PROPDESC_VIEW_FLAGS>>.IsReadOnly => false;

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <summary>
        /// Removes only a tuple equal in both description and flags. The public Remove matches on
        /// the description alone.
        /// </summary>
        bool ICollection<Tuple<PropertyDescription, PROPDESC_VIEW_FLAGS>>.Remove(Tuple<PropertyDescription, PROPDESC_VIEW_FLAGS> item) {
            return _list.Remove(item);
        }

        #endregion

        #region IPropVariantConvertible Members

        /// <summary>
        /// The property value is the "prop:" string from ToString.
        /// </summary>
        object IPropVariantConvertible.GetValue() {
            return ToString();
        }
        #endregion
    }
}
