/*
 * Shows an element only when a name string is present and the flag in the second value is false.
 * Any other input, including a failed cast, collapses it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ixvatro.Vivid.Converters
{
    public class OriginalNamePteRestoreToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                var primaryName = values[0] as string;
                if (primaryName == null)
                {
                    return Visibility.Collapsed;
                }

                // A second value that is not a bool throws here and is caught below, so the
                // element stays collapsed.
                var isCorrectName = (bool)values[1];
               
                if (isCorrectName)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible; 
            }
            catch (Exception)
            {

                return Visibility.Collapsed;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
