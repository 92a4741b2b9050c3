/*
 * Converts a bool binding value to one of two configurable Visibility values and back; by default
 * true shows the element and false collapses it so it takes no layout space.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace OTLoV
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public sealed class BoolToVisibilityConverter : IValueConverter
    {
        public Visibility TrueValue { get; set; }
        public Visibility FalseValue { get; set; }

        public BoolToVisibilityConverter()
        {
            // set defaults
            TrueValue = Visibility.Visible;
            FalseValue = Visibility.Collapsed;
        }

        public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture)
        {
            // Any non-bool input, including null, yields null rather than a Visibility.
            if (value is bool)
                return ((bool)value) ? TrueValue : FalseValue;
            return null;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
        {
            // TrueValue is tested first, so if both properties hold the same Visibility,
            // converting back always gives true.
            if (object.Equals(value, TrueValue))
                return true;
            if (object.Equals(value, FalseValue))
                return false;
            return null;
        }
    }
}
