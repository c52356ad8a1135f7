/*
 * Turns a ViewMembersButtons value into a Visibility, so elements bound to it are hidden when the
 * members dialog uses the Close button set.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Ixvatro.Vivid.Dialogs;
using Ixvatro.Vivid.Model;
using System.Windows.Controls;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.Converters
{
    public class ViewMembersButtonsToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Close collapses and every other value shows. A value of an unrelated type, such as a
        /// string, fails the unboxing cast and also collapses rather than throwing.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                ViewMembersButtons viewMembersButtons = (ViewMembersButtons)value;

                if (viewMembersButtons == ViewMembersButtons.Close)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
            catch (InvalidCastException)
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
