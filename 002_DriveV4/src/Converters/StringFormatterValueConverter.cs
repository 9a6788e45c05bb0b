using System;
using Microsoft.UI.Xaml.Data;

namespace DriveV4.Converters
{
    /// <summary>
    /// StringFormatterValueConverter provides convert for display text
    /// </summary>
    public class StringFormatterValueConverter : IValueConverter
    {
        /// <summary>
        /// formats value with the format string given as parameter
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType">dummy</param>
        /// <param name="parameter">value parameter(format)</param>
        /// <param name="language">dummy</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // The parameter is a composite format with value as {0}, for example "{0} items". A
            // malformed format makes string.Format throw a FormatException.
            if (parameter is string format && !string.IsNullOrEmpty(format))
                return string.Format(format, value);
            // With no format, null shows as an empty string.
            return value?.ToString() ?? "";
        }

        /// <summary>
        /// no ConvertBack is impremented.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
