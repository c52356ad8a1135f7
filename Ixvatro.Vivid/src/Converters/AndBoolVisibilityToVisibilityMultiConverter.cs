/*
 * Combines booleans and Visibility values into a single Visibility. The target is visible only
 * when none of the inputs hides it.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Ixvatro.Vivid.Converters
{
    public class AndBoolVisibilityToVisibilityMultiConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Inputs are checked in order, and the first one that hides wins: false gives
            // Collapsed, while Collapsed or Hidden is returned as is. For example, [true, Hidden,
            // false] gives Hidden. Values of other types are skipped, and an empty array gives
            // Visible.
            foreach (Object val in values)
            {
                if (val is bool)
                {
                    bool boolVal = (bool) val;

                    if (boolVal == false)
                    {
                        return Visibility.Collapsed;
                    }
                }
                else if (val is Visibility)
                {
                    Visibility visibilityVal = (Visibility) val;

                    if (visibilityVal == Visibility.Collapsed || visibilityVal == Visibility.Hidden)
                    {
                        return visibilityVal;
                    }
                    
                }
            }

            return Visibility.Visible;
        }

        /// <summary>
        /// One-way only: converting back always throws.
        /// </summary>
        public object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
