/*
 * Hosts the dialog that asks for a number of periods and binds it to a LastPeriodsViewModel.
 * Closing is signalled through the CloseWindow attached property: when its value changes on a
 * LastPeriods control, the change callback raises Finished. That event is how the hosting window
 * learns the dialog is done.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixvatro.Vivid.Dialogs
{
    // Interaction logic for LastPeriods.xaml
    public partial class LastPeriods : UserControl, IFinishable
    {
        /// <summary>
        /// The default is false. WPF calls CloseWindowChanged only when the value actually changes,
        /// so each switch between false and true raises Finished once.
        /// </summary>
        public static readonly DependencyProperty CloseWindowProperty =
            DependencyProperty.RegisterAttached("CloseWindow", typeof (bool), typeof (LastPeriods),
                                                new UIPropertyMetadata(false, CloseWindowChanged));

        public LastPeriods(LastPeriodsViewModel viewModel)
        {
            ViewModel = viewModel;

            // DataContext is set before InitializeComponent, so bindings in the markup resolve
            // against the view model as soon as they are created.
            DataContext = ViewModel;

            InitializeComponent();
            
            // This must follow InitializeComponent, which assigns the named text box field.
            Keyboard.Focus(numberOfPeriodsTextBox);
        }

        public LastPeriodsViewModel ViewModel { get; set; }

#pragma warning disable 67
        //Required by IFinishable interface
        public event EventHandler Finished;
#pragma warning restore 67

        public static bool GetCloseWindow(DependencyObject obj)
        {
            try
            {
                return (bool)obj.GetValue(CloseWindowProperty);
            }
            catch (InvalidOperationException) //Throws when the current window isn't in the DependencyObject yet
            {
                return false;
            }
        }

        public static void SetCloseWindow(DependencyObject obj, bool value)
        {
            obj.SetValue(CloseWindowProperty, value);
        }

        private static void CloseWindowChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Set on any other element, the property does nothing.
            var window = obj as LastPeriods;
            if (window == null)
            {
                return;
            }

            window.OnFinished();
        }

        public void OnFinished()
        {
                var handler = Finished;
                if (handler != null) handler(this, new System.EventArgs());
        }
    }
}
