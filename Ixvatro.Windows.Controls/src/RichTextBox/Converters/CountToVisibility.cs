/*
 * Shows an element when a bound count is above zero and collapses it at zero or below. The value
 * must be a boxed int, or the cast throws. ConvertBack returns Binding.DoNothing, leaving the
 * source untouched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Ixvatro.Windows.Controls.RichTextBox.Converters
{
    public class CountToVisibility : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture){
      int count = (int)value;
      if(count > 0){
        return Visibility.Visible;
      }
      return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture){
      return Binding.DoNothing;
    }
  }
}
