/*
 * Stand-in for the commercial Actipro shared library: a toggle button that shows its PopupContent
 * in a popup below it while it is checked. Closing the popup (a click outside) unchecks it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace ActiproSoftware.Windows.Controls
{
    /// <summary>
    /// A button that opens a popup.
    /// </summary>
    public class PopupButton : ToggleButton
    {
        /// <summary>
        /// Identifies the PopupContent dependency property.
        /// </summary>
        public static readonly DependencyProperty PopupContentProperty =
            DependencyProperty.Register("PopupContent", typeof(object), typeof(PopupButton), new PropertyMetadata(null, OnPopupContentChanged));

        private readonly ContentPresenter _presenter = new ContentPresenter();

        /// <summary>
        /// Initializes a new instance of the PopupButton class.
        /// </summary>
        public PopupButton()
        {
            var popup = new Popup { PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false, Child = new Border { Background = SystemColors.ControlBrush, BorderBrush = SystemColors.ControlDarkBrush, BorderThickness = new Thickness(1), Child = _presenter } };
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsChecked") { Source = this, Mode = BindingMode.TwoWay });
            AddLogicalChild(popup);
        }

        /// <summary>
        /// Gets or sets the content shown in the popup.
        /// </summary>
        public object PopupContent
        {
            get { return GetValue(PopupContentProperty); }
            set { SetValue(PopupContentProperty, value); }
        }

        private static void OnPopupContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PopupButton)d)._presenter.Content = e.NewValue;
        }
    }
}
