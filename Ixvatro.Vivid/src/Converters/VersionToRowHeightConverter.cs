/*
 * One-way converter that maps a version string to a row height. Null, empty or exactly "12.0"
 * gives "Auto", and any other string gives "*", so "12" or "14.0" yield "*".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Ixvatro.Vivid.Converters
{
    public class VersionToRowHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var version = value as string;
            if (string.IsNullOrEmpty(version) || version == "12.0")
            {
                return "Auto";
            }
            return "*";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Cannot convert back.");
        }
    }
}
