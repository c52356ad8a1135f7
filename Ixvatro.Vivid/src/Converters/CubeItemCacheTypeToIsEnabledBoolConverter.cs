/*
 * Binding converter that disables dimension and measure group nodes and enables every other value.
 */
using System;
using System.Windows.Data;
using Ixvatro.Vivid.Model;

namespace Ixvatro.Vivid.Converters
{
    public class CubeItemCacheTypeToIsEnabledBoolConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Tests only the object's type, so null and any value that is not a cache object also give
        /// true, meaning enabled.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is DimensionCache || value is MeasureGroupCache)
            {
                return false;
            }
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
