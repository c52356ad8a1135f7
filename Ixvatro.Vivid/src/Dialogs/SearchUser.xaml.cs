/*
 * A WPF user control that binds to a search-user view model and reports completion through its
 * Finished event. Setting ViewModel also replaces DataContext, but only when a different instance
 * is assigned. An attached CloseWindow property lets bound data request completion: any change of
 * its value on a SearchUser raises Finished.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Interaction logic for SearchUser.xaml
    /// </summary>
    public partial class SearchUser : System.Windows.Controls.UserControl, IFinishable
    {
        public SearchUser(SearchUserViewModel viewModel)
        {
            this.ViewModel = viewModel;
            InitializeComponent();
        }

        private SearchUserViewModel _viewModel;
        public SearchUserViewModel ViewModel
        {
            get
            {
                return this._viewModel;
            }
            set
            {
                if (this._viewModel != value)
                {
                    this._viewModel = value;
                    this.DataContext = this._viewModel;
                }
            }
        }


        /// <summary>
        /// Default is false; the callback runs on every value change, so setting it to true and
        /// then back to false raises Finished twice.
        /// </summary>
        public static readonly DependencyProperty CloseWindowProperty =
           DependencyProperty.RegisterAttached("CloseWindow", typeof(bool),
                typeof(SearchUser), new UIPropertyMetadata(false, CloseWindowChanged));
        public static bool GetCloseWindow(DependencyObject obj)
        {
            try
            {
                // WPF's GetValue throws InvalidOperationException when called from a thread other
                // than the object's dispatcher thread; such reads report false.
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

        private static void CloseWindowChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs e)
        {
            // When the property is attached to any other element type, the change is ignored.
            SearchUser window = obj as SearchUser;
            if (window == null)
            {
                return;
            }

            window.OnFinished();
        }

        #region IFinishable Members

        public event EventHandler Finished;

        public void OnFinished() 
        { 
            if (this.Finished != null) 
            { 
                this.Finished(this, new EventArgs()); 
            } 
        } 
        #endregion

    }
}
