/*
 * Hosts a view for editing a dimension type. The view model passed in becomes the DataContext, and
 * replacing it raises PropertyChanged. A CloseWindow attached property lets the bound view signal
 * completion: any change of its value on this control raises Finished for whoever hosts it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Interaction logic for EditDimensionType.xaml
    /// </summary>
    public partial class EditDimensionType : UserControl, INotifyPropertyChanged, IFinishable
    {
        private EditDimensionTypeViewModel _viewModel;

        /// <summary>
        /// The view model is set before InitializeComponent, so DataContext is already in place
        /// when the XAML loads.
        /// </summary>
        public EditDimensionType(EditDimensionTypeViewModel viewModel)
        {
            this.ViewModel = viewModel;
            InitializeComponent();
        }

        public EditDimensionTypeViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                // Assigning the same instance does nothing, avoiding a redundant DataContext reset
                // and notification.
                if (value != _viewModel)
                {
                    _viewModel = value;
                    this.DataContext = value;
                    OnPropertyChanged("ViewModel");
                }
            }
        }

        #region CloseWindow

        /// <summary>
        /// Identifies the CloseWindow attached property.
        /// </summary>
        public static readonly DependencyProperty CloseWindowProperty = DependencyProperty.RegisterAttached("CloseWindow", typeof(bool), typeof(EditDimensionType), new UIPropertyMetadata(false, new PropertyChangedCallback(CloseWindowChanged)));

        /// <summary>
        /// Gets the attached CloseWindow value.
        /// </summary>
        /// <param name="obj">
        /// The dependency object.
        /// </param>
        /// <returns>
        /// The CloseWindow value, or false if it cannot be read.
        /// </returns>
        public static bool GetCloseWindow(DependencyObject obj)
        {
            // GetValue throws InvalidOperationException when called off the object's thread; that
            // case reads as false.
            try
            {
                return (bool)obj.GetValue(CloseWindowProperty);
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        public static void SetCloseWindow(DependencyObject obj, bool value)
        {
            obj.SetValue(CloseWindowProperty, value);
        }

        /// <summary>
        /// Fires on every change of value, true to false as well as false to true, and only for an
        /// EditDimensionType; other objects carrying the property are ignored.
        /// </summary>
        private static void CloseWindowChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var window = obj as EditDimensionType;

            if (window == null)
            {
                return;
            }

            window.OnFinished();
        }
        #endregion

        #region MemberImplementations

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        #region IFinishable Members

        public event EventHandler Finished;

        /// <summary>
        /// Raises Finished with empty arguments; with no subscriber nothing happens.
        /// </summary>
        public void OnFinished()
        {
            if (this.Finished != null)
            {
                this.Finished(this, new EventArgs());
            }
        }
        #endregion

        #endregion
    }
}
