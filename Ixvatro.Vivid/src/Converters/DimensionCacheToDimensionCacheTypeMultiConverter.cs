/*
 * Multi-value converter that turns the first bound value into a dimension-type label. It returns
 * "Unknown" when that value is not a DimensionCacheViewModel, and otherwise the custom type or the
 * built-in type as text. Any further bound values are ignored, and converting back throws
 * NotSupportedException.
 */
using System;
using System.Windows.Data;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.Converters
{
    public class DimensionCacheToDimensionCacheTypeMultiConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DimensionCacheViewModel cache = values[0] as DimensionCacheViewModel;
            if (cache == null) 
                return "Unknown";
            // Unassigned means no custom type was set, so DimensionType is shown instead. For any
            // other value, DimensionTypeCustom takes precedence.
            if (cache.DimensionTypeCustom == DimensionCacheType.Unassigned)
                return cache.DimensionType.ToString();
            return cache.DimensionTypeCustom.ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
