/*
 * Decides whether an overlay context-menu entry for a measure is shown. It is shown only when the
 * nearest enclosing menu item has a string header that equals the measure's pivot field
 * calculation, or that Helper.DoCalculationTypesMatch accepts. Any missing piece collapses the
 * entry.
 */
namespace Ixvatro.Vivid.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    using Ixvatro.ReportInterface;
    using Ixvatro.Vivid.Utility;
    using Ixvatro.Vivid.ViewModel;

    public class CubeItemCacheToOverlayContextMenuVisibilityConverter : IMultiValueConverter
    {
        #region Implementation of IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The first bound value must be a MeasureCacheViewModel. Anything else, including
            // null, hides the element.
            MeasureCacheViewModel model = values[0] as MeasureCacheViewModel;

            if (model == null)
            {
                return Visibility.Collapsed;
            }

            FrameworkElement element = values[1] as FrameworkElement;

            // The header compared is that of the closest MenuItem above the second bound value in
            // the visual tree, not the element's own header.
            MenuItem parent = element.FindVisualParent<MenuItem>();

            if (parent == null)
            {
                return Visibility.Collapsed;
            }

            string parentHeader = parent.Header as string;

            if (parentHeader == null)
            {
                return Visibility.Collapsed;
            }

            PivotField pivotField = model.MeasureCache.GetPivotField();

            if (pivotField == null)
            {
                return Visibility.Collapsed;
            }

            // The calculation is compared by its ToString text. An exact match shows the entry at
            // once, and otherwise the helper decides.
            string pivotFieldCalculation = pivotField.Calculation.ToString();

            if (pivotFieldCalculation == parentHeader)
            {
                return Visibility.Visible;
            }

            if (Ixvatro.Vivid.Utility.Helper.DoCalculationTypesMatch(pivotFieldCalculation, parentHeader))
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The binding is one-way only.
            throw new NotSupportedException();
        }

        #endregion
    }
}
