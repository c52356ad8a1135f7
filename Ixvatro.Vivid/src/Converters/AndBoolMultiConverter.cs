/*
 * Multi-binding converter that combines several boolean inputs with a logical AND into a single
 * value.
 */
namespace Ixvatro.Vivid.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class AndBoolMultiConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null)
            {
                return null;
            }

            bool outputValue = true;
            // An empty array yields true. Any non-boolean entry, including null, makes the whole
            // result null, even after a false: {true, false} gives false, {false, null} gives
            // null.
            foreach (var bt in values)
            {
                if (bt is bool)
                {
                    outputValue = outputValue && (bool)bt;
                }
                else
                {
                    return null;
                }
            }

            return outputValue;
        }

        /// <summary>
        /// Only one-way bindings are supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
