/*
 * Hosts the date-intelligence dialog's view and signals when it is done. The constructor attaches
 * the supplied view model as the data context. Setting the attached CloseWindow property on this
 * control raises Finished, so whoever shows the dialog can close it by listening to that one
 * event.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Interaction logic for DateIntelligence.xaml
    /// </summary>
    public partial class DateIntelligence : UserControl, IFinishable, INotifyPropertyChanged
    {
        DateIntelligenceViewModel _viewModel = null;
        /// <summary>
        /// The setter keeps DataContext and the stored view model in step, and raises a change only
        /// when a different instance is assigned.
        /// </summary>
        public DateIntelligenceViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }

            set
            {
                if (value != _viewModel)
                {
                    _viewModel = value;
                    DataContext = value;
                    OnPropertyChanged("ViewModel");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }      

        public DateIntelligence(DateIntelligenceViewModel viewModel)
        {
            // Assigned before InitializeComponent, so the XAML bindings find their data context as
            // soon as they are created.
            ViewModel = viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// The changed callback runs on any change of value, so true followed by false would raise
        /// Finished twice.
        /// </summary>
        public static readonly DependencyProperty CloseWindowProperty =
           DependencyProperty.RegisterAttached("CloseWindow", typeof(bool),
           typeof(DateIntelligence), new UIPropertyMetadata(false, CloseWindowChanged));

        public static bool GetCloseWindow(DependencyObject obj)
        {
            try
            {
                // A failing read gives false rather than an InvalidOperationException.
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

        static void CloseWindowChanged(DependencyObject obj,
        DependencyPropertyChangedEventArgs e)
        {
            // Objects other than this control are ignored, so the property has no effect
            // elsewhere.
            DateIntelligence window = obj as DateIntelligence;
            if (window == null)
                return;
            window.OnFinished();
        }

        public event EventHandler Finished;

        public void OnFinished()
        {
            if (Finished != null)
                Finished(this, new EventArgs());
        }
    }
}
