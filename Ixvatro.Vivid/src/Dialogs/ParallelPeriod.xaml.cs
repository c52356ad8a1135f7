/*
 * Hosts the parallel-period view, bound to the ParallelPeriodViewModel it is given. Through
 * IFinishable it raises Finished whenever the attached CloseWindow property changes on the
 * control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Interaction logic for ParallelPeriod.xaml
    /// </summary>
    public partial class ParallelPeriod : UserControl, IFinishable
    {

        /// <summary>
        /// DataContext is set before InitializeComponent so the Name and NumberOfPeriods bindings
        /// resolve against the view model from the start. Keyboard focus then goes to the name box.
        /// </summary>
        public ParallelPeriod(ParallelPeriodViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = ViewModel;
            InitializeComponent();
            Keyboard.Focus(nameTextBox);
        }

        public ParallelPeriodViewModel ViewModel { get; set; }

        #region CloseWindow
        public static readonly DependencyProperty CloseWindowProperty = DependencyProperty.RegisterAttached("CloseWindow", typeof(bool), typeof(ParallelPeriod), new UIPropertyMetadata(false, CloseWindowChanged));
        /// <summary>
        /// Returns false when GetValue throws InvalidOperationException, which WPF does when it is
        /// called from a thread that does not own the object.
        /// </summary>
        public static bool GetCloseWindow(DependencyObject obj)
        {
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
        /// Runs on any change of the value, whether to true or to false. Only ParallelPeriod
        /// targets raise Finished; other targets are ignored.
        /// </summary>
        private static void CloseWindowChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ParallelPeriod parallelPeriod = obj as ParallelPeriod;

            if (parallelPeriod == null)
            {
                return;
            }

            parallelPeriod.OnFinished();
        }
        #endregion

        #region Finished
        public event EventHandler Finished;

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
