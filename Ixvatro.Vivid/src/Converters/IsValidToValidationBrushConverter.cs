/*
 * Maps a validity flag to a background brush. True gives a transparent brush, while false, null or
 * any non-bool value gives red.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Ixvatro.Vivid.Converters
{
    public class IsValidToValidationBrushConverter : IValueConverter
    {
        /// <summary>
        /// A new brush is built on every call.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                bool val = (bool)value;

                if (val)
                {
                    return new SolidColorBrush(Colors.Transparent);
                }
            }
            
            return new SolidColorBrush(Colors.Red);
        }

        /// <summary>
        /// One-way only: converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back.");
        }
    }
}
