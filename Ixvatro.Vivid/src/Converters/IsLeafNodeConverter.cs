/*
 * One-way converter that yields true when a cube item view model has no children. It yields false
 * for anything else, including null, so non-view-model items never display as leaves.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.Converters
{
    public class IsLeafNodeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var viewModel = value as CubeItemCacheViewModel;
            if (viewModel == null)
            {
                return false;
            }
            return viewModel.Children.Count == 0;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
