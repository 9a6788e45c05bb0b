using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// Turns a dictionary into a string of the form "name1=value1;name2=value2" and back. A
    /// backslash escapes '\', ';' and '=' inside names and values; an entry with a null value is
    /// written as its name alone. An empty dictionary gives null, and null or empty text an empty
    /// dictionary. Values are converted with the invariant culture.
    /// </summary>
    public static class DictionarySerializer<T>
    {
        public static string Serialize(IDictionary<string, T> dictionary)
        {
            if (dictionary == null || dictionary.Count == 0)
                return null;

            var sb = new StringBuilder();
            foreach (var kv in dictionary)
            {
                if (sb.Length > 0)
                    sb.Append(';');
                Escape(sb, kv.Key);
                if (kv.Value != null)
                {
                    sb.Append('=');
                    Escape(sb, Conversions.ChangeType<string>(kv.Value, null, CultureInfo.InvariantCulture));
                }
            }
            return sb.ToString();
        }

        public static IDictionary<string, T> Deserialize(string text)
        {
            var dictionary = new Dictionary<string, T>(StringComparer.Ordinal);
            if (string.IsNullOrEmpty(text))
                return dictionary;

            var part = new StringBuilder();
            string name = null;
            for (var i = 0; i <= text.Length; i++)
            {
                var c = i < text.Length ? text[i] : ';';
                if (c == '\\' && i + 1 < text.Length)
                {
                    part.Append(text[++i]);
                }
                else if (c == '=' && name == null)
                {
                    name = part.ToString();
                    part.Clear();
                }
                else if (c == ';')
                {
                    if (name == null)
                    {
                        if (part.Length > 0)
                            dictionary[part.ToString()] = default;
                    }
                    else
                    {
                        dictionary[name] = Conversions.ChangeType<T>(part.ToString(), default, CultureInfo.InvariantCulture);
                    }
                    name = null;
                    part.Clear();
                }
                else
                {
                    part.Append(c);
                }
            }
            return dictionary;
        }

        private static void Escape(StringBuilder sb, string text)
        {
            foreach (var c in text ?? string.Empty)
            {
                if (c == '\\' || c == ';' || c == '=')
                    sb.Append('\\');
                sb.Append(c);
            }
        }
    }
}
