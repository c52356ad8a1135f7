/*
 * Hosts a hierarchy-creation list whose bindings read from a view model, and reports completion
 * through a Finished event. Setting the CloseWindow attached property on this control, for example
 * from a binding, raises Finished.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.AnalysisServices;
using Ixvatro.Vivid.Model;
using Ixvatro.Vivid.ViewModel;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Interaction logic for CreateHierarchy.xaml
    /// </summary>
    public partial class CreateHierarchy : INotifyPropertyChanged, IFinishable
    {
        private CreateHierarchyViewModel _viewModel;

        public static readonly DependencyProperty CloseWindowProperty =
            DependencyProperty.RegisterAttached("CloseWindow", typeof(bool), typeof(CreateHierarchy), new UIPropertyMetadata(false, CloseWindowChanged));

        public CreateHierarchy(CreateHierarchyViewModel viewModel)
        {
            // Set before InitializeComponent so DataContext already holds the view model when the
            // XAML bindings are created.
            ViewModel = viewModel;
            InitializeComponent();
        }

        public CreateHierarchyViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                // Assigning the same instance again changes nothing and raises no notification.
                if (value != _viewModel)
                {
                    _viewModel = value;
                    DataContext = value;
                    OnPropertyChanged("ViewModel");
                }
            }
        }


        public static bool GetCloseWindow(DependencyObject obj)
        {
            try
            {
                // If reading the value throws InvalidOperationException, false is reported
                // instead.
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
        /// Any change of the value, including from true back to false, raises Finished, but only
        /// when the target is a CreateHierarchy; on other objects nothing happens.
        /// </summary>
        private static void CloseWindowChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            CreateHierarchy ctrl = obj as CreateHierarchy;

            if (ctrl == null)
                return;

            ctrl.OnFinished();
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public event EventHandler Finished;

        public void OnFinished()
        {
            // With no subscribers the event is null and nothing is raised.
            if (Finished != null)
            {
                Finished(this, new EventArgs());
            }
        }
    }
}
