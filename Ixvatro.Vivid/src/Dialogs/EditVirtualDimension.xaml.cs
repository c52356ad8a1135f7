/*
 * Hosts the virtual dimension editor, binds its XAML to a view model and signals when it is
 * complete. The view model becomes the DataContext. A host ends the dialog by setting the attached
 * CloseWindow property, whose change callback raises Finished for whoever shows the control.
 */
namespace Ixvatro.Vivid.Dialogs
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel;

    using Ixvatro.Vivid;

    /// <summary>
    /// Interaction logic for EditVirtualDimension.xaml
    /// </summary>
    public partial class EditVirtualDimension : UserControl, INotifyPropertyChanged, IFinishable
    {

        public EditVirtualDimension(EditVirtualDimensionViewModel viewModel)
        {
            // Set before InitializeComponent so that bindings created while the XAML loads already
            // resolve against the view model.
            this.ViewModel = viewModel;

            InitializeComponent();
        }

        private EditVirtualDimensionViewModel _viewModel;
        public EditVirtualDimensionViewModel ViewModel { 
            get { 
                return _viewModel; 
            } 
            set { 
                // The reference comparison skips assigning the same instance again, so DataContext
                // and PropertyChanged are touched only on a real change.
                if (value != _viewModel) {

                    _viewModel = value;
                    DataContext = value;

                    // Raised after DataContext is updated, so listeners already see the new view
                    // model in place.
                    OnPropertyChanged("ViewModel");
                }
            }
        }
#region IFinishable implementation
        /// <summary>
        /// Indicates when the object will finish (typically setting DialogResult to true).
        /// </summary>
        public static readonly DependencyProperty CloseWindowProperty =
            DependencyProperty.RegisterAttached("CloseWindow", typeof(bool), typeof(EditVirtualDimension), new UIPropertyMetadata(false, CloseWindowChanged));

        /// <summary>
        /// Helper for getting CloseWindow property from <see cref="DependencyObject"/>.
        /// </summary>
        /// <param name="obj">DependencyObject to get the realized value from.</param>
        /// <returns>The CloseWindow property value.</returns>
        public static bool GetCloseWindow(DependencyObject obj)
        {
            // GetValue throws InvalidOperationException when it is called from a thread that does
            // not own the object; in that case the property reads as false instead of failing.
            try {
                return (bool)obj.GetValue(EditVirtualDimension.CloseWindowProperty);
            } catch (InvalidOperationException) {
                return false;
            }
        }

        /// <summary>
        /// Helper for setting CloseWindow property on <see cref="DependencyObject"/>.
        /// </summary>
        /// <param name="obj">DependencyObject to set the CloseWindow on.</param>
        /// <param name="value">CloseWindow property value.</param>
        public static void SetCloseWindow(DependencyObject obj, bool value)
        {
            obj.SetValue(EditVirtualDimension.CloseWindowProperty, value);
        }

        /// <summary>
        /// Raises the Finished event of the <see cref="EditVirtualDimension"/> whose CloseWindow property changed.
        /// </summary>
        /// <param name="obj">The EditVirtualDimension.</param>
        /// <param name="e">Not used.</param>
        private static void CloseWindowChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // WPF calls this only when the value actually changes, so both false to true and true
            // back to false raise Finished. On any other element type the attached value is stored
            // but has no effect.
            EditVirtualDimension element = obj as EditVirtualDimension;
            if (element == null)
            {
                return;
            }

            element.OnFinished();
        }

        /// <summary>
        /// Implements the INotify.PropertyChanged interface (<see cref="INotifyPropertyChanged"/>)
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Occurs when the EditVirtualDimension is complete.
        /// </summary>
        public event EventHandler Finished;

        /// <summary>
        /// Called when the EditVirtualDimension is complete.
        /// </summary>
        public void OnFinished()
        {
            // Finished is raised synchronously on the caller's thread; with no subscribers the
            // call does nothing.
            if (this.Finished != null) {
                this.Finished(this, new EventArgs());
            }
        }
#endregion


    }


}
