/*
 * Colours the marker on a measure's calculation menu item. It gives black when the item's header
 * names the calculation currently applied to the measure's pivot field, and transparent otherwise.
 * Any missing piece also gives transparent: no measure, no enclosing menu item, a header that is
 * not text, or no pivot field.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Ixvatro.Vivid.Utility;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.Converters
{
    public class CubeItemCacheToOverlayContextMenuBrushColorConverter : IMultiValueConverter
    {
        /// <summary>
        /// values[0] is expected to be the measure view model and values[1] an element inside the
        /// menu item being drawn.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            var measureViewModel = values[0] as MeasureCacheViewModel;
            if (measureViewModel == null)
            {
                return Brushes.Transparent;
            }

            var sourceElement = values[1] as FrameworkElement;
            var menuItem = sourceElement.FindVisualParent<MenuItem>();
            if (menuItem == null)
            {
                return Brushes.Transparent;
            }

            var headerString = menuItem.Header as string;
            if (headerString == null)
            {
                return Brushes.Transparent;
            }

            var pivotField = measureViewModel.MeasureCache.GetPivotField();
            if (pivotField == null)
            {
                return Brushes.Transparent;
            }

            // The calculation's enum text is tried first as an exact match with the header;
            // DoCalculationTypesMatch then covers headers worded differently from that text.
            var currentCalculation = pivotField.Calculation.ToString();

            if (currentCalculation == headerString)
            {
                return Brushes.Black;
            }

            if (currentCalculation.DoCalculationTypesMatch(headerString))
            {
                return Brushes.Black;
            }

            return Brushes.Transparent;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The binding is one-way only.
            throw new NotSupportedException();
        }
    }
}
