/*
 * Multi-binding converter that names a framework item through a name provider. It needs at least
 * three values, with values[0] an IFrameworkItem and values[2] an INameProvider; values[1] is not
 * read, though a change in it still reruns the conversion. Anything else yields null.
 */
using System;
using System.Windows.Data;
using Ixvatro.Flow.FlowFramework.Model;
using Ixvatro.Flow.FlowFramework.Providers;

namespace Ixvatro.Windows.Controls.AstFramework.Converters
{
  public class FrameworkItemToNameConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (values.Length > 2)
      {
        IFrameworkItem item = values[0] as IFrameworkItem;
        INameProvider nameProvider = values[2] as INameProvider;

        if (item != null && nameProvider != null)
        {
          return nameProvider.GetName(item);
        }
      }
                
      return null;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
