/*
 * Decides whether a "show value as" menu item should appear checked for a measure. The binding
 * supplies the measure view model first and an element inside the menu second. The converter
 * climbs to the enclosing MenuItem and compares its string header with the measure's
 * CalculationShowAs text, first exactly and then through Helper.DoCalculationTypesMatch. Any
 * missing piece yields false.
 */
using System;
using System.Windows.Data;
using Ixvatro.Vivid.ViewModel;
using Ixvatro.Vivid.Utility;

namespace Ixvatro.Vivid.Converters
{
    public class CubeItemCacheToShowAsContextMenuBoolConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            MeasureCacheViewModel measureViewModel = values[0] as MeasureCacheViewModel;
            if (measureViewModel == null)
                return false;

            // values[1] is indexed without a length check, so the binding must supply at least two
            // values.
            System.Windows.FrameworkElement sender = values[1] as System.Windows.FrameworkElement;
            System.Windows.Controls.MenuItem menuitem = Helper.FindVisualParent<System.Windows.Controls.MenuItem>(sender);
            if (menuitem == null)
                return false;

            string header = menuitem.Header as string;
            if (header == null)
                return false;

            // An exact match between this text and the header returns true before the looser
            // Helper.DoCalculationTypesMatch test runs.
            string calculationShowAs = measureViewModel.MeasureCache.CalculationShowAs.ToString();

            if (calculationShowAs == header)
                return true;

            if (Helper.DoCalculationTypesMatch(calculationShowAs, header))
                return true;

            return false;
        }

        /// <summary>
        /// One-way only: writing the check state back throws NotSupportedException.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
