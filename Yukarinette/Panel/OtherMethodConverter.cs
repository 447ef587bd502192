/*
 * Binding converters that map booleans and enum values onto font weight, font style, visibility,
 * negation, radio-button checks and a list index. Each Convert casts its input directly, so the
 * bound value must already be of the expected type. The enum converters take a member name as the
 * ConverterParameter string and compare it with the bound value.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Yukarinette.Panel
{
    public class BooleanToBold : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? FontWeights.Bold : FontWeights.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

    }

    public class BooleanToItalic : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? FontStyles.Italic : FontStyles.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

    }


    public class InvertBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Reverse of the usual mapping: true collapses the element and false shows it.
            return (bool)value ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

    }

    public class InvertBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Negation is its own inverse, so both directions apply the same operation.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }

    }

    public class EnumToRadioButton : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The parameter is parsed as a member of the bound value's own enum type; for a value
            // Mode.B, parameter "B" gives true and "A" gives false.
            object paramValue = Enum.Parse(value.GetType(), (string)parameter);
            return value.Equals(paramValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a checked button writes back; an unchecked one returns Binding.DoNothing so the
            // source keeps the value set by the button that was checked.
            return (bool)value ? Enum.Parse(targetType, (string)parameter) : Binding.DoNothing;
        }

    }

    public class EnumToVisibility : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Same parse and compare as the radio-button converter, but a match shows the element
            // and a mismatch collapses it.
            object paramValue = Enum.Parse(value.GetType(), (string)parameter);
            return value.Equals(paramValue) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return parameter;
        }

    }

    public class BooleanToIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // true maps to 1 and false to 0.
            return (bool)value ? 1 : 0; ;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any nonzero index counts as true, so index 2 also gives true.
            return (int)value != 0;
        }

    }
}
