/*
 * Multi-binding converter that combines the boolean inputs with a logical AND and skips every
 * other value.
 */
namespace Ixvatro.Vivid.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class AndBoolIgnoreNullMultiConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
            {
                return null;
            }

            bool outputValue = true;
            // Non-boolean entries such as null are ignored, so {true, null, false} gives false,
            // and an array with no booleans at all gives true; only a null array yields null.
            foreach (var bt in values)
            {
                if (bt is bool)
                {
                    outputValue = outputValue && (bool)bt;
                }
            }

            return outputValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
