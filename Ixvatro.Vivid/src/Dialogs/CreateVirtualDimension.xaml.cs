/*
 * Supplies the code-behind for a dialog control whose view model serves both as its bound data and
 * as a property that raises change notifications, and which ends through an attached CloseWindow
 * flag. Setting ViewModel assigns DataContext and raises PropertyChanged. Any change of
 * CloseWindow on the control itself runs OnFinished, which raises Finished for whatever hosts the
 * control.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Interaction logic for CreateVirtualDimension.xaml
    /// </summary>
    public partial class CreateVirtualDimension : UserControl, INotifyPropertyChanged, IFinishable
    {
        private CreateVirtualDimensionViewModel _viewModel;
        public CreateVirtualDimension(CreateVirtualDimensionViewModel viewModel)
        {
            // Assigned before InitializeComponent so DataContext already holds the view model when
            // the markup's bindings are created.
            this.ViewModel = viewModel;
            InitializeComponent();
        }

        public CreateVirtualDimensionViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                // Reference comparison: reassigning the same instance neither resets DataContext
                // nor raises a notification.
                if (value != _viewModel)
                {
                    _viewModel = value;
                    this.DataContext = value;
                    OnPropertyChanged("ViewModel");
                }
            }
        }

        public static bool GetCloseWindow(DependencyObject obj)
        {
            try
            {
                // GetValue throws InvalidOperationException when called from a thread other than
                // the object's dispatcher thread, and that case reads as false.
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

        public static readonly DependencyProperty CloseWindowProperty =
            DependencyProperty.RegisterAttached("CloseWindow", typeof(bool), typeof(CreateVirtualDimension),
            new UIPropertyMetadata(false, CloseWindowChanged));

        /// <summary>
        /// Fires on every value change, from false to true or back again, so clearing the flag also
        /// raises Finished. Elements other than this control are ignored.
        /// </summary>
        private static void CloseWindowChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            CreateVirtualDimension window = obj as CreateVirtualDimension;

            if (window == null)
            {
                return;
            }

            window.OnFinished();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region IFinishable Members

        public event EventHandler Finished;

        /// <summary>
        /// Raised with this control as sender and empty event args; with no subscribers the call
        /// does nothing.
        /// </summary>
        public void OnFinished()
        {
            if (Finished != null)
            {
                Finished(this, new EventArgs());
            }
        }

        #endregion
    }
}
