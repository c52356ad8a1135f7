/*
 * Turns a bound integer count into a boolean that is true only when the count is above zero.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ixvatro.Windows.Controls.Converters
{
    public class IsGreaterThanZeroConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast requires a boxed int.
            return (int)value > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

    }
}
