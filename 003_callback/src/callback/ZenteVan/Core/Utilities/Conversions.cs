using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// Value conversions used throughout the library: loose type changes for property and IPC
    /// values, string helpers and file time helpers. Conversions that cannot be done give the
    /// caller's default instead of throwing.
    /// </summary>
    public static class Conversions
    {
        /// <summary>
        /// January 1st 1601 (UTC) in ticks, the origin of file times.
        /// </summary>
        private const long FileTimeOrigin = 504911232000000000;

        /// <summary>
        /// Compares two strings ordinally, ignoring case. Both are trimmed first unless
        /// <paramref name="trim"/> is false; two nulls are equal.
        /// </summary>
        public static bool EqualsIgnoreCase(this string thisString, string text, bool trim = true)
        {
            if (trim)
            {
                thisString = thisString?.Trim();
                text = text?.Trim();
            }
            return string.Equals(thisString, text, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the trimmed text, or null when it is null, empty or whitespace.
        /// </summary>
        public static string Nullify(this string text)
        {
            if (text == null)
                return null;
            text = text.Trim();
            return text.Length == 0 ? null : text;
        }

        /// <summary>
        /// Splits the text on the separators into trimmed, non-empty parts; null gives an empty
        /// list.
        /// </summary>
        public static List<string> SplitToList(string text, params char[] separators)
        {
            var list = new List<string>();
            if (text == null)
                return list;

            foreach (var part in text.Split(separators))
            {
                var value = part.Nullify();
                if (value != null)
                    list.Add(value);
            }
            return list;
        }

        /// <summary>
        /// Dumps at most <paramref name="count"/> bytes as uppercase hexadecimal, followed by "..."
        /// when bytes were left out. Null gives null.
        /// </summary>
        public static string ToHexa(this byte[] bytes, int count = int.MaxValue)
        {
            if (bytes == null)
                return null;

            var length = Math.Min(Math.Max(count, 0), bytes.Length);
            var sb = new StringBuilder(length * 2 + 3);
            for (var i = 0; i < length; i++)
            {
                sb.Append(bytes[i].ToString("X2", CultureInfo.InvariantCulture));
            }
            if (length < bytes.Length)
                sb.Append("...");
            return sb.ToString();
        }

        /// <summary>
        /// Dumps the bytes 16 to a line: the offset, the bytes in hexadecimal and their printable
        /// ASCII characters ('.' for the others). Each line starts with <paramref name="prefix"/>
        /// when it is given. Null gives null.
        /// </summary>
        public static string ToHexaDump(this byte[] bytes, string prefix = null)
        {
            if (bytes == null)
                return null;

            var sb = new StringBuilder();
            for (var offset = 0; offset < bytes.Length; offset += 16)
            {
                if (offset > 0)
                    sb.AppendLine();
                sb.Append(prefix);
                sb.Append(offset.ToString("X8", CultureInfo.InvariantCulture)).Append("  ");
                for (var i = 0; i < 16; i++)
                {
                    sb.Append(offset + i < bytes.Length ? bytes[offset + i].ToString("X2", CultureInfo.InvariantCulture) + " " : "   ");
                }
                sb.Append(' ');
                for (var i = offset; i < Math.Min(offset + 16, bytes.Length); i++)
                {
                    sb.Append(bytes[i] >= 32 && bytes[i] < 127 ? (char)bytes[i] : '.');
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads a structure from the bytes at <paramref name="offset"/>. When the bytes are too
        /// short and <paramref name="throwOnError"/> is false, the default structure is returned.
        /// </summary>
        public static T ToStructure<T>(this byte[] bytes, int offset = 0, bool throwOnError = true) where T : struct
        {
            if (bytes == null)
                throw new ArgumentNullException(nameof(bytes));

            var size = Marshal.SizeOf<T>();
            if (offset < 0 || offset > bytes.Length - size)
            {
                if (throwOnError)
                    throw new ArgumentOutOfRangeException(nameof(offset));
                return default;
            }

            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject() + offset);
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// Gets whether the date can be expressed as a file time, that is, whether it is not
        /// before January 1st 1601 UTC. A local date is converted to UTC first; an unspecified
        /// one is taken as UTC, as <see cref="DateTime.ToFileTimeUtc"/> does.
        /// </summary>
        public static bool IsValidFileTime(DateTime dateTime)
        {
            if (dateTime.Kind == DateTimeKind.Local)
            {
                if (dateTime.Ticks < FileTimeOrigin)
                    return false;
                dateTime = dateTime.ToUniversalTime();
            }
            return dateTime.Ticks >= FileTimeOrigin;
        }

        /// <summary>
        /// Converts the date to a file time; dates that cannot be expressed as one give 0.
        /// </summary>
        public static long ToPositiveFileTime(this DateTime dateTime)
        {
            try
            {
                return Math.Max(0, dateTime.ToFileTime());
            }
            catch (ArgumentOutOfRangeException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Splits a 64-bit file time into a FILETIME structure.
        /// </summary>
        public static FILETIME ToFileTime(this long fileTime)
        {
            return new FILETIME
            {
                dwLowDateTime = unchecked((int)(fileTime & 0xFFFFFFFF)),
                dwHighDateTime = unchecked((int)(fileTime >> 32))
            };
        }

        /// <summary>
        /// Gets the value of a key in the dictionary converted to <typeparamref name="T"/>; a null
        /// dictionary, a missing key or a failed conversion gives <paramref name="defaultValue"/>.
        /// </summary>
        public static T GetValue<T>(IDictionary<string, object> dictionary, string key, T defaultValue, IFormatProvider provider = null)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));

            if (dictionary == null || !dictionary.TryGetValue(key, out var value))
                return defaultValue;

            return ChangeType(value, defaultValue, provider);
        }

        /// <summary>
        /// Gets the value of a key in the dictionary as a string, nullified; a missing key, or a
        /// value that is null or whitespace, gives <paramref name="defaultValue"/>.
        /// </summary>
        public static string GetNullifiedValue(IDictionary<string, object> dictionary, string key, string defaultValue = null, IFormatProvider provider = null)
        {
            return GetValue<string>(dictionary, key, null, provider).Nullify() ?? defaultValue;
        }

        /// <summary>
        /// Converts the value to <typeparamref name="T"/>, or returns
        /// <paramref name="defaultValue"/> when it cannot be converted.
        /// </summary>
        public static T ChangeType<T>(object input, T defaultValue = default, IFormatProvider provider = null)
        {
            return TryChangeType(input, provider, out T value) ? value : defaultValue;
        }

        public static bool TryChangeType<T>(this object input, out T value)
        {
            return TryChangeType(input, null, out value);
        }

        /// <summary>
        /// Tries to convert the value to <typeparamref name="T"/>. Besides the IConvertible
        /// conversions this handles null (for reference and nullable types), enums from names or
        /// numbers, GUIDs from strings or 16 bytes, file times (long) to dates, time spans and
        /// type converters. The invariant culture is used when no provider is given.
        /// </summary>
        public static bool TryChangeType<T>(this object input, IFormatProvider provider, out T value)
        {
            if (TryChangeType(input, typeof(T), provider, out var result))
            {
                value = (T)result;
                return true;
            }
            value = default;
            return false;
        }

        private static bool TryChangeType(object input, Type conversionType, IFormatProvider provider, out object value)
        {
            provider ??= CultureInfo.InvariantCulture;
            value = null;
            if (conversionType == typeof(object))
            {
                value = input;
                return true;
            }

            var underlyingType = Nullable.GetUnderlyingType(conversionType);
            if (input == null || input is DBNull)
                return !conversionType.IsValueType || underlyingType != null;

            if (underlyingType != null)
                conversionType = underlyingType;

            if (conversionType.IsInstanceOfType(input))
            {
                value = input;
                return true;
            }

            try
            {
                if (conversionType.IsEnum)
                    return TryChangeToEnum(input, conversionType, provider, out value);

                if (conversionType == typeof(Guid))
                {
                    if (input is byte[] bytes && bytes.Length == 16)
                    {
                        value = new Guid(bytes);
                        return true;
                    }
                    if (Guid.TryParse(string.Format(provider, "{0}", input).Trim(), out var guid))
                    {
                        value = guid;
                        return true;
                    }
                    return false;
                }

                if (conversionType == typeof(string))
                {
                    value = string.Format(provider, "{0}", input);
                    return true;
                }

                if (conversionType == typeof(bool) && input is string boolText)
                {
                    boolText = boolText.Trim();
                    if (bool.TryParse(boolText, out var b))
                    {
                        value = b;
                        return true;
                    }
                    if (long.TryParse(boolText, NumberStyles.Integer, provider, out var l))
                    {
                        value = l != 0;
                        return true;
                    }
                    return false;
                }

                if (conversionType == typeof(DateTime))
                {
                    switch (input)
                    {
                        case long fileTime:
                            value = DateTime.FromFileTime(fileTime);
                            return true;
                        case DateTimeOffset offset:
                            value = offset.LocalDateTime;
                            return true;
                        case string dateText:
                            if (DateTime.TryParse(dateText, provider, DateTimeStyles.None, out var date))
                            {
                                value = date;
                                return true;
                            }
                            return false;
                    }
                }

                if (conversionType == typeof(TimeSpan))
                {
                    switch (input)
                    {
                        case long ticks:
                            value = new TimeSpan(ticks);
                            return true;
                        case string spanText:
                            if (TimeSpan.TryParse(spanText, provider, out var span))
                            {
                                value = span;
                                return true;
                            }
                            return false;
                    }
                }

                if (conversionType == typeof(IntPtr) && (input is int || input is long))
                {
                    value = new IntPtr(Convert.ToInt64(input, provider));
                    return true;
                }

                if (input is IConvertible && typeof(IConvertible).IsAssignableFrom(conversionType))
                {
                    value = Convert.ChangeType(input, conversionType, provider);
                    return true;
                }

                var converter = TypeDescriptor.GetConverter(conversionType);
                if (converter.CanConvertFrom(input.GetType()))
                {
                    value = converter.ConvertFrom(null, provider as CultureInfo, input);
                    return true;
                }

                converter = TypeDescriptor.GetConverter(input);
                if (converter.CanConvertTo(conversionType))
                {
                    value = converter.ConvertTo(null, provider as CultureInfo, input, conversionType);
                    return true;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException
                || e is ArgumentException || e is NotSupportedException)
            {
                value = null;
            }
            return false;
        }

        private static bool TryChangeToEnum(object input, Type enumType, IFormatProvider provider, out object value)
        {
            value = null;
            if (input is string text)
            {
                // Names (also comma-separated flag names) and numbers are both accepted.
                if (Enum.TryParse(enumType, text.Trim(), true, out var parsed))
                {
                    value = parsed;
                    return true;
                }
                return false;
            }

            var underlyingType = Enum.GetUnderlyingType(enumType);
            if (input is Enum || input is IConvertible)
            {
                var number = Convert.ChangeType(input, underlyingType, provider);
                value = Enum.ToObject(enumType, number);
                return true;
            }
            return false;
        }
    }
}
