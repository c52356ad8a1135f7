/*
 * One-way converter that maps null to Collapsed and any other value, including
 * DependencyProperty.UnsetValue, to Visible. ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Ixvatro.Windows.Controls.Converters
{
  public class IsObjectNotNullToVisibilityConverter : System.Windows.Data.IValueConverter
  {
    #region Implementation of IValueConverter

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return value != null ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    #endregion
  }
}
