/*
 * Binding converter that yields true only for a single Comment, and false for a Comments
 * collection or any other value; converting back is not supported.
 */
using System;
using System.Windows.Data;
using Ixvatro.Vivid.Comments;

namespace Ixvatro.Vivid.Converters
{
    public class IsCommentToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Comment))
            {
                return false;
            }

            // Values of Comments.Comments are rejected even when they also pass the Comment test
            // above.
            if (value is Comments.Comments)
            {
                return false;
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
