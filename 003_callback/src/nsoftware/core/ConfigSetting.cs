/*
 * Parses one configuration string into a property name, an optional bracketed key, a value and a
 * query flag. A string with no '=' is a query; otherwise the text before the first '=' is the
 * property and the rest is the value, with surrounding quotes removed and, on request, C-style
 * escapes turned into control characters. A bracketed part of the property is moved into the key,
 * which GetArrayIndex can read as a number. Typed getters turn the value into a boolean, int or
 * long, and throw CoreException when it cannot be parsed.
 */
using System;
using System.Globalization;
using nsoftware.core.j2cs;

#pragma warning disable 1591

namespace nsoftware.core {
    internal class ConfigSetting {
        /// <summary>
        /// Escapes are left as written by default.
        /// </summary>
        public ConfigSetting(String configString) : this(configString, false) {}

        public ConfigSetting(String configString, bool escape) {
            // Null or empty input leaves every field at its default: empty property, empty value,
            // not a query.
            if (configString == null || configString.Length == 0) {
                return;
            }
            // Only the first '=' splits, so "a=b=c" gives property "a" and value "b=c".
            int x = configString.IndexOf("=", StringComparison.Ordinal);
            if (x == -1) {
                isQuery = true;
                property = configString.Trim();
            } else {
                property = Converter.GetSubstring(configString, 0, x).Trim();
                // A trailing '=' leaves the value empty, so "a=" is a set with an empty value, not
                // a query.
                if (x < configString.Length - 1) {
                    value = Converter.GetSubstring(configString, x + 1).Trim();
                }
                // The leading quote is always dropped and the trailing one only when present, so
                // "\"abc\"" and "\"abc" both give abc.
                if (value.StartsWith("\"", StringComparison.Ordinal)) {
                    // string is quoted - extract substring properly (according to Java string rules)
                    int end = value.Length;
                    if (value[end - 1] == '\"') {
                        end--;
                    }
                    value = Converter.GetSubstring(value, 1, end);
                    if (escape) {
                        // convert C-style escapes to their actual codes
                        ByteBuffer buf = new ByteBuffer();
                        for (int i = 0; i < value.Length; i++) {
                            // \r, \n and \t become CR, LF and TAB; any other escaped character is
                            // kept without its backslash, so \" gives a quote, and a final lone
                            // backslash is kept as is.
                            if (value[i] == '\\' && i + 1 < value.Length) {
                                i++;
                                if (value[i] == 'r') {
                                    buf.Append(Constant.CRC);
                                } else if (value[i] == 'n') {
                                    buf.Append(Constant.LFC);
                                } else if (value[i] == 't') {
                                    buf.Append(Constant.TABC);
                               } else {
                                    buf.Append(value[i]);
                                }
                            } else {
                                buf.Append(value[i]);
                            }
                        }
                        value = buf.ToString();
                    }
                }
            }

            // "Header[Accept]=x" gives property "Header" and key "Accept"; with no closing ']' the
            // key runs to the end of the property.
            x = property.IndexOf("[", StringComparison.Ordinal);
            if (x != -1) {
                int y = property.IndexOf("]", x, StringComparison.Ordinal);
                if (y < 0)
                    y = property.Length;
                if (y != x)
                    key = Converter.GetSubstring(property, x + 1, y).Trim();
                // Text after ']' is joined back onto the property name, so only the bracketed part
                // is removed.
                property = Converter.GetSubstring(property, 0, x) + (y == property.Length ? "" : Converter.GetSubstring(property, y + 1));
            }
        }

        String property = "";
        String value = "";
        bool isQuery = false;
        int arrayIndex = -1;
        String key = "";

        public int GetArrayIndex() {
            // Parsed lazily from the key and cached on success; a non-numeric key leaves -1 and is
            // retried on every call.
            if (arrayIndex < 0) {
                try {
                    arrayIndex = Int32.Parse(key);
                } catch (Exception) {}
            }
            return arrayIndex;
        }

        public String GetKey() {
            return key;
        }

        public bool IsQuery() {
            return isQuery;
        }

        public bool Matches(String property) {
            // Case-insensitive, so "CHARSET" matches "charset".
            return Converter.GetEqualsIgnoreCase(this.property, property);
        }

        public String GetProperty() {
            return property;
        }

        public String GetValue() {
            return value;
        }

        public String GetValueAsString() {
            return value;
        }

        public bool GetValueAsBoolean() {
            String rstr = value.ToLower(CultureInfo.InvariantCulture).Trim();
            // Only 1/yes/true and 0/no/false are accepted, in any case and with surrounding
            // spaces; any other value throws.
            if (rstr.Equals("1") || rstr.Equals("yes") || rstr.Equals("true")) {
                return true;
            } else if (rstr.Equals("0") || rstr.Equals("no") || rstr.Equals("false")) {
                return false;
            } else {
                throw new CoreException(Cnx.MYERR_INVALID_ARGUMENT_TODO, "Error parsing boolean value \"" + property + "\": [" + value + "]");
            }
        }

        public int GetValueAsInteger() {
            String rstr = value.ToLower(CultureInfo.InvariantCulture).Trim();
            // The boolean words map to 1 and 0 before numeric parsing is tried.
            if (rstr.Equals("1") || rstr.Equals("yes") || rstr.Equals("true")) {
                return 1;
            } else if (rstr.Equals("0") || rstr.Equals("no") || rstr.Equals("false")) {
                return 0;
            }
            try {
                // A 0x prefix sends the remaining digits to Converter.ToIntFromHex; any parse
                // failure becomes a CoreException naming the property.
                if (rstr.StartsWith("0x", StringComparison.Ordinal)) {
                    return (int)Converter.ToIntFromHex(Converter.GetSubstring(rstr, 2));
                }
                return Int32.Parse(rstr);
            } catch (Exception) {
                throw new CoreException(Cnx.MYERR_INVALID_ARGUMENT_TODO, "Error parsing integer value \"" + property + "\": [" + value + "]");
            }
        }

        public long GetValueAsLong() {
            // Unlike the integer getter, this does not accept the boolean words.
            String rstr = value.ToLower(CultureInfo.InvariantCulture).Trim();
            try {
                if (rstr.StartsWith("0x", StringComparison.Ordinal)) {
                    return Converter.ToLongFromHex(Converter.GetSubstring(rstr, 2));
                }
                return Int64.Parse(rstr);
            } catch (Exception) {
                throw new CoreException(Cnx.MYERR_INVALID_ARGUMENT_TODO, "Error parsing long value \"" + property + "\": [" + value + "]");
            }
        }
    }
}
