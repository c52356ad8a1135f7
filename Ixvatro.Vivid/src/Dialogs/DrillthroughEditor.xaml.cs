/*
 * A WPF user control for the drillthrough editor, bound to a view model that becomes its
 * DataContext. Any change of the attached CloseWindow value on the editor raises Finished for the
 * host. Checkbox clicks and unloading are passed on to the view model.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Vivid.Dialogs
{
	/// <summary>
	/// Interaction logic for DrillthroughEditor.xaml
	/// </summary>
	public partial class DrillthroughEditor : UserControl, IFinishable
	{
		private DrillthroughEditorViewModel _viewModel;

		public DrillthroughEditor() : this(null)
		{ }

		public DrillthroughEditor(DrillthroughEditorViewModel viewModel)
		{
			// Set before InitializeComponent so the DataContext is in place when the XAML bindings
			// load; the next lines read DocumentationPath from it when a view model is given.
			ViewModel = viewModel;

            InitializeComponent();
            
            if (ViewModel != null)
                F1KeyBinding.CommandParameter = ViewModel.DocumentationPath;
		}

		public DrillthroughEditorViewModel ViewModel
		{
			get { return _viewModel; }
			set
			{
				// DataContext is reassigned only when a different view model is set.
				if (_viewModel != value)
				{
					_viewModel = value;
					DataContext = _viewModel;
				}
			}
		}

        public static bool GetCloseWindow(DependencyObject obj)
        {
            try
            {
                // Returns false instead of throwing when GetValue raises
                // InvalidOperationException, as it does when called from a thread other than the
                // object's own.
                return (bool)obj.GetValue(CloseWindowProperty);
            }
            catch (System.InvalidOperationException)
            {
                return false;
            }
        }

		public static void SetCloseWindow(DependencyObject obj, bool value)
		{
			obj.SetValue(CloseWindowProperty, value);
		}


        // Using a DependencyProperty as the backing store for CloseWindow.
        //This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CloseWindowProperty =
		   DependencyProperty.RegisterAttached("CloseWindow", typeof(bool), typeof(DrillthroughEditor), new UIPropertyMetadata(false, CloseWindowChanged));

		/// <summary>
		/// Runs on any actual change, false to true or back; objects other than a
		/// DrillthroughEditor are ignored.
		/// </summary>
		private static void CloseWindowChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			var window = obj as DrillthroughEditor;

			if (window == null) return;

			window.OnFinished();
		}

		/// <summary>
		/// Preview runs before the click toggles the box, so this records the state prior to the
		/// change; an indeterminate box or a non-checkbox sender records true.
		/// </summary>
		private void SelectedCheckBox_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			CheckBox checkBox = sender as CheckBox;
			if (checkBox != null)
			{
				if (checkBox.IsChecked != null)
				{
					ViewModel.PreviousIsChecked = checkBox.IsChecked.Value;
					return;
				}
			}

			ViewModel.PreviousIsChecked = true;
		}

        private void DrillthroughEditorControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.UnloadDrillthroughEditor();
        }

        //This is the event that you can handle
        public event System.EventHandler Finished;
        //You raise the event like this:
        public void OnFinished()
        {
            // Nothing happens without subscribers; the event carries empty arguments.
            if (Finished != null) Finished(this, new System.EventArgs());
        }
    }
}
