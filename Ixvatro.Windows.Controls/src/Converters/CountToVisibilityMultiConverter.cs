/*
 * Hides the target when any of several bound counts is positive and shows it otherwise: counts 0
 * and 3 give Collapsed, while 0 and 0, or no values at all, give Visible.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Linq;

namespace Ixvatro.Windows.Controls.Converters
{
    public class CountToVisibilityMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Any stops at the first positive count, so later values are never cast. A non-int
                // value reached before that throws, and the catch turns this into Visible.
                if (values.Cast<int>().Any(count => count > 0))
                {
                    return Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
            }
            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
