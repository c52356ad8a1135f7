/*
 * Maps a boolean binding value to an opacity: true gives a fully opaque 1.0 and false gives 0.0.
 */
namespace Ixvatro.Vivid.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class BoolToOpacityConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-boolean value makes the unboxing cast throw, and the catch turns that
            // into 0.0. Such values hide the element instead of breaking the binding.
            try
            {
                bool currentValue = (bool) value;

                if (currentValue)
                {
                    return 1.0;
                }
                return 0.0;
            }
            catch(Exception)
            {
                return 0.0;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
