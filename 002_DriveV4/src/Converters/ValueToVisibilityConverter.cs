using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace DriveV4.Converters
{
    /// <summary>
    /// compares value and parameter as strings and converts the result to Visibility
    /// </summary>
    public class ValueToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Visible when value and parameter have the same string
        /// </summary>
        /// <param name="value">value to compare</param>
        /// <param name="targetType">dummy parameter</param>
        /// <param name="parameter">value to compare with</param>
        /// <param name="language">dummy parameter</param>
        /// <returns>visibility</returns>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Compares by ToString, so enum values match their names, for example "Dashboard". A
            // null value or parameter throws a NullReferenceException.
            return (value.ToString() == parameter.ToString()) ? Visibility.Visible : Visibility.Collapsed;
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
