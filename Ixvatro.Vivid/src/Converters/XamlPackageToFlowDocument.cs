/*
 * Converts a MemoryStream holding a WPF XamlPackage into a FlowDocument by loading it into a
 * TextRange that spans a new empty document. Conversion back throws NotSupportedException, so the
 * converter only works one way.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;

namespace Ixvatro.Vivid.Converters
{
    public class XamlPackageToFlowDocument : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            MemoryStream stream = value as MemoryStream;
            FlowDocument doc = new FlowDocument();
            TextRange range = new TextRange(doc.ContentStart, doc.ContentEnd);
            if (stream != null)
                range.Load(stream, DataFormats.XamlPackage);

            return doc;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
