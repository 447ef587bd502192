/*
 * Pass-through converter: Convert and ConvertBack both return the incoming value unchanged, doing
 * no numeric conversion or rounding of their own.
 */
using System;
using System.Windows.Data;

namespace Yukarinette.Panel
{
    public class DoubleToInt : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

    }
}
