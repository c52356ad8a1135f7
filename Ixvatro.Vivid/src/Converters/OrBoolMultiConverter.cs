/*
 * Multi-binding converter that combines boolean inputs with a logical OR.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Ixvatro.Vivid.Converters
{
    public class OrBoolMultiConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// Scans left to right: the first true returns true, any non-bool value returns null, and
        /// all-false or an empty array returns false. For example, {false, true, "x"} gives true
        /// because the scan stops before "x", while {false, "x", true} gives null.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null)
            {
                return null;
            }

            foreach (object obj in values)
            {
                if (obj is bool)
                {
                    if ((bool) obj == true)
                    {
                        return true;
                    }
                }
                else
                {
                    return null;
                }
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
