using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace DriveV4.Converters
{
    /// <summary>
    /// WinUI 用の IValueConverter。
    /// bool → Visibility 変換と Visibility → bool 逆変換をサポートします。
    /// XAML 側から ConverterParameter に "Inverted" を指定すると
    /// Visible/Collapsed の変換ロジックを反転させます。
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// bool → Visibility 変換。
        /// value が true の場合 Visibility.Visible、false の場合 Visibility.Collapsed を返却します。
        /// ConverterParameter に "Inverted" が指定された場合は反転した結果を返却します。
        /// </summary>
        /// <param name="value">変換元の値。bool 型であることを期待します。</param>
        /// <param name="targetType">変換先の型（通常は Visibility）。</param>
        /// <param name="parameter">変換パラメータ。"Inverted" を指定すると反転処理を行います。</param>
        /// <param name="language">カルチャ情報（未使用）。</param>
        /// <returns>Visibility の値、または非対応の入力の場合は Visibility.Collapsed。</returns>

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Anything that isn't a bool, null included, collapses the element.
            bool bo;
            if (value is bool boVal) {
                bo = boVal;
            }
            else {
                return Visibility.Collapsed; // 非対応の入力の場合は何も表示しない
            }

            // The parameter is compared by its ToString, so any object printing "Inverted" works.
            // The check is case-sensitive.
            if (parameter != null && parameter.ToString() == "Inverted") {
                return bo ? Visibility.Collapsed : Visibility.Visible;
            }
            return bo ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Visibility → bool 変換（ConvertBack）。
        /// Visibility を bool に逆変換します。targetType は bool を想定しています。
        /// </summary>
        /// <param name="value">変換元の値。Visibility 型であることを期待します。</param>
        /// <param name="targetType">変換先の型（通常は bool）。</param>
        /// <param name="parameter">変換パラメータ。"Inverted" を指定すると反転した bool を返却します。</param>
        /// <param name="language">カルチャ情報（未使用）。</param>
        /// <returns>Visibility が Visible の場合は true、Collapsed の場合は false。非対応の入力は false。</returns>
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            Visibility vis;
            if (value is Visibility visVal) {
                vis = visVal;
            }
            else {
                // Visibility.Visible maps back to true and anything else to false, so an
                // unsupported value reads as hidden.
                return false; // 非対応の入力の場合は false
            }

            if (parameter != null && parameter.ToString() == "Inverted") {
                return vis == Visibility.Collapsed;
            }
            return vis == Visibility.Visible;
        }
    }
}
