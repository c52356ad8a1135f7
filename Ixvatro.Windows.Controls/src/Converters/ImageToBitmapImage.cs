/*
 * Converts a System.Drawing image into a WPF bitmap by writing it as PNG into memory and decoding
 * that. Anything that is not an image yields null.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Ixvatro.Windows.Controls.Converters
{
  public class ImageToBitmapImage : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var image = value as System.Drawing.Image;
      if (image == null)
        return null;

      using (var stream = new MemoryStream())
      {
        image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
        stream.Position = 0;
        var bitmap = new BitmapImage();
        bitmap.BeginInit();
        // OnLoad decodes now, so the stream can be closed on return.
        bitmap.CacheOption = BitmapCacheOption.OnLoad;
        bitmap.StreamSource = stream;
        bitmap.EndInit();
        bitmap.Freeze();
        return bitmap;
      }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
