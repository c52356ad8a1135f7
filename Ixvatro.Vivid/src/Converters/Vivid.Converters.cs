/*
 * Supplies one-way WPF converters: a measure group's drillthrough membership becomes a check
 * state, a measure view model becomes a visibility that depends on whether the measure is
 * implicit, and a filter state becomes a highlight brush. Every ConvertBack throws
 * NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Ixvatro.Vivid.Comments;
using Ixvatro.Vivid.Dialogs;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.ViewModel;
using FilterState = Ixvatro.Vivid.Comments.FilterState;

namespace Ixvatro.Vivid.Converters
{
    /// <summary>
    /// Converts a <see cref="MeasureGroupCache" /> and a <see cref="CubeItemCache" /> into a checked state
    /// indicating whether the measure group is listed for drillthrough.
    /// </summary>
    public class IsMeasureGroupListedForDrillthroughToCheckedConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects the measure group at index 0 and the cube item at index 1; fewer than two values
        /// throws, and a missing or wrongly typed value gives false, shown as unchecked.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            MeasureGroupCache measureGroupCache = values[0] as MeasureGroupCache;
            CubeItemCache cubeItemCache = values[1] as CubeItemCache;

            if (measureGroupCache == null || cubeItemCache == null)
                return false;

            if (cubeItemCache != null)
            {
                // The membership state is computed by DrillthroughEditorViewModel, so this
                // converter only maps its result.
                ChildState state = DrillthroughEditorViewModel.GetMyState(cubeItemCache, measureGroupCache);

                switch (state)
                {
                    case ChildState.AllInList:
                        return true;

                    case ChildState.NoneInList:
                        return false;

                    // A partial or unknown state returns null, the indeterminate value of a
                    // nullable check state.
                    case ChildState.SomeInList:
                        return null;

                    case ChildState.Unknown:
                        return null;
                }
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Provides a <see cref="MeasureCacheViewModel" />, where <see cref="IsImplicitToVisibilityConverter" /> 
    /// converts a value into a visibility that is visible if the Measure is implicit.
    /// </summary>
    public class IsImplicitToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            MeasureCacheViewModel measure = value as MeasureCacheViewModel;

            // A null or non-measure value is treated the same as an explicit measure and hidden.
            if (measure == null)
                return Visibility.Collapsed;

            if (measure.IsImplicit)
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Provides a <see cref="FilterState" />, where <see cref="FilterStateToBackgroundConverter" /> 
    /// converts a filterstate into a background highlight.
    /// </summary>
    public class FilterStateToBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws if the value is null or not a FilterState.
            FilterState state = (FilterState)value;

            // Only Highlighted gets yellow; every other state is transparent.
            if (state == FilterState.Highlighted)
                return Brushes.Yellow;

            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
