/*
 * Shows an element only when the bound value's text equals the converter parameter, and collapses
 * it otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace Yukarinette.Panel
{
    // 表示コンバーター
    public class EnumToVisibilityConverter : IValueConverter
    {
        // ソース -> XAML
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, value CUT with parameter "CUT" gives Visible. A null value or parameter
            // throws.
            return value.ToString() == parameter.ToString() ? Visibility.Visible : Visibility.Collapsed;
        }

        // XAML -> ソース
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
