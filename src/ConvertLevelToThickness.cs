/*
 * Turns a tree row's integer nesting level into a WPF margin for a one-way binding; converting
 * back is refused.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace OTLoV
{
    public class ConvertLevelToThickness : IValueConverter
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
            // Left margin grows linearly with depth, so level 3 gives three times
            // MainWindow.TreeIndentationWidth; top and bottom are -1, pushing each row one unit
            // past its slot vertically.
            return new Thickness((int)value * MainWindow.TreeIndentationWidth, -1, 0, -1);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Not supported - ConvertBack should never be called in a OneWay Binding.");
        }
    }
}
