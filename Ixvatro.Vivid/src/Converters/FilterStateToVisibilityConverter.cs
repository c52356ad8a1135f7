/*
 * WPF binding converter between a tree node's FilterState and Visibility, so that nodes kept by
 * filtering are shown and all others collapse.
 */
using System;
using System.Windows.Data;
using Ixvatro.Vivid.Comments;
using System.Windows;

namespace Ixvatro.Vivid.Converters
{
    /// <summary>
    /// Converts each FilterState node to a visibility enumeration.
    /// </summary>
    public class FilterStateToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var filterState = (FilterState)value;

            // Only Highlighted and Viewable are shown; every other state, Collapsed included,
            // becomes Visibility.Collapsed.
            if (filterState == FilterState.Highlighted || filterState == FilterState.Viewable)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            var visibility = (Visibility)value;

            // The round trip loses detail: Hidden and Collapsed both map to FilterState.Collapsed,
            // and Visible always comes back as Viewable, never Highlighted.
            if (visibility == Visibility.Collapsed || visibility == Visibility.Hidden)
            {
                return FilterState.Collapsed;
            }

            return FilterState.Viewable;
        }
    }
}
