/*
 * Formats the bound values, using the converter parameter as the composite format string and
 * always invariant culture. For example, parameter "{0} of {1}" with values 3 and 10 gives "3 of
 * 10". A null parameter throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Ixvatro.Windows.Controls.Converters
{
  public class StringFormatConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      return string.Format(CultureInfo.InvariantCulture, parameter.ToString(), values);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
