/*
 * Binding converter that shows a long byte count as text, using the same 1024-based thresholds and
 * format as ToHumanReadableBytes; it converts in one direction only.
 */
using System;
using Microsoft.UI.Xaml.Data;

namespace DriveV4.Converters
{
    public class SizeToReadableStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            long bytes;
            // Only a boxed long matches here; an int or a null value falls through to "0 bytes".
            if (value is long val) {
                bytes = val;
            }
            else {
                return "0 bytes"; // 非対応の入力（ファイル未選択など）
            }

            // Each branch divides by the unit it names. For example 1048576 fails the KB test and
            // prints as "1 MB", because 0.## drops trailing zeros.
            if (bytes < 1024)
                return $"{bytes} bytes";
            if (bytes < 1024 * 1024)
                return $"{bytes / 1024d:0.##} KB";
            if (bytes < 1024L * 1024 * 1024)
                return $"{bytes / (1024d * 1024):0.##} MB";

            return $"{bytes / (1024d * 1024 * 1024):0.##} GB";
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException(); // 逆変換は実装しない
        }
    }
}
