/*
 * Maps the MdxQueryCommaBeforeNewLine setting to the comma-style text offered in the settings
 * dialog and back: true gives "Before New Line" and false gives "After New Line"; converting back,
 * only "Before New Line" gives true.
 */
namespace Ixvatro.Vivid.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class BoolToMdxQueryCommaStyleConverter : IValueConverter
    {
        private const string BeforeNewLine = "Before New Line";
        private const string AfterNewLine = "After New Line";

        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-boolean value makes the unboxing cast throw, as the callers expect.
            return (bool)value ? BeforeNewLine : AfterNewLine;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return BeforeNewLine.Equals(value as string, StringComparison.Ordinal);
        }

        #endregion
    }
}
