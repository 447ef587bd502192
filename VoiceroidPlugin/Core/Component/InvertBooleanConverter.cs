/*
 * Flips a bool for WPF bindings: Convert casts the incoming value to bool and returns its
 * negation, so a null or non-bool value throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace VoiceroidPlugin.Core.Component
{
    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
