/*
 * Hosts the rolling-result view, bound to the RollingResultViewModel it is given. Through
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
    /// Interaction logic for RollingResult.xaml
    /// </summary>
    public partial class RollingResult : UserControl, IFinishable
    {
        /// <summary>
        /// DataContext is set before InitializeComponent so the bindings resolve against the view
        /// model from the start. Keyboard focus then goes to the name box.
        /// </summary>
        public RollingResult(RollingResultViewModel viewModel)
        {
            ViewModel = viewModel;
            DataContext = ViewModel;
            InitializeComponent();
            Keyboard.Focus(nameTextBox);
        }

        public RollingResultViewModel ViewModel { get; set; }

        #region CloseWindow
        public static readonly DependencyProperty CloseWindowProperty = DependencyProperty.RegisterAttached("CloseWindow", typeof(bool), typeof(RollingResult), new UIPropertyMetadata(false, CloseWindowChanged));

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
        /// Runs on any change of the value; only RollingResult targets raise Finished.
        /// </summary>
        private static void CloseWindowChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            RollingResult rollingResult = obj as RollingResult;

            if (rollingResult == null)
            {
                return;
            }

            rollingResult.OnFinished();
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
