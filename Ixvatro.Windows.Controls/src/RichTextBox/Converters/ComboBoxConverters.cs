/*
 * Turns formatting values read from the selection into booleans for toolbar toggle bindings. Only
 * the alignment converter also converts back. The other two return Binding.DoNothing, so their
 * bindings work one way only.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Documents;

namespace Ixvatro.Windows.Controls.RichTextBox.Converters
{
    public class TextAlignmentToIsAlignedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;

            // The converter parameter must be a boxed TextAlignment, because it is unboxed
            // directly and then compared.
            TextAlignment alignment = (TextAlignment)value;
            if (alignment == (TextAlignment)parameter)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return Binding.DoNothing;

            bool isAligned = (bool)value;
            if (isAligned)
            {
                return (TextAlignment)parameter;
            }
            else
            {
                // Unchecking any alignment toggle resets the alignment to Left. For example,
                // clearing the Center toggle yields Left rather than leaving the alignment as it
                // was.
                return TextAlignment.Left;
            }
        }
    }

    public class TextMarkerToIsBulletedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;

            TextMarkerStyle marker = (TextMarkerStyle)value;
            // Only these four marker styles count as bullets. Numbering styles such as Decimal
            // give false, which lets the bullet and numbering toggles share one marker value.
            if (marker == TextMarkerStyle.Disc ||
                marker == TextMarkerStyle.Circle ||
                marker == TextMarkerStyle.Square ||
                marker == TextMarkerStyle.Box)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    public class FontStyleToIsItalicConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is FontStyle)
            {
                // Compares the style's text with "Italic", so Oblique and Normal both give false.
                return value.ToString().Equals("Italic");
            }

            return false;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

}
