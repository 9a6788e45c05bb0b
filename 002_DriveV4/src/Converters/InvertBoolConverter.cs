/*
 * Negates a bound bool in both directions, so Convert and ConvertBack behave the same; any value
 * that is not a bool, including null, is passed back unchanged.
 */
using System;
using Microsoft.UI.Xaml.Data;

namespace DriveV4.Converters
{
    public class InvertBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is bool bo) {
                return !bo;
            }
            return value; // 非対応の入力
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            if (value is bool bo) {
                return !bo;
            }
            return value; // 非対応の入力
        }
    }
}
