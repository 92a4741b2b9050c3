using System;
using System.Globalization;
using System.Windows.Data;

namespace OTLoV
{
    public class ConvertLevelToIndent : IValueConverter
    {
        /// <summary>
        /// Converts value to proper multiplied integer.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // 16 units per level, so Level 3 gives 48. value must be a boxed int or the cast
            // throws.
            return (int)value * 16;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Not supported - ConvertBack should never be called in a OneWay Binding.");
        }
    }
}
