/*
 * Returns true only when the first two bound values are both non-empty strings. Values that are
 * not strings count as empty. Converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Ixvatro.Vivid.Converters
{
    public class OrStringEmptyMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
        {
            string s0 = values[0] as string;
            string s1 = values[1] as string;
            
            return !string.IsNullOrEmpty(s0) && !string.IsNullOrEmpty(s1);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
