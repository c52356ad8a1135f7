/*
 * Code-behind for a WPF user control that hands its view model to data binding and forwards combo
 * box and list view selection changes to it. Each selection handler calls the view model's execute
 * method only when its can-execute check passes for the same event arguments.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Interaction logic for Administration.xaml
    /// </summary>
    public partial class Administration : System.Windows.Controls.UserControl
    {
        public AdministrationViewModel ViewModel
        {
            get;
            set;
        }

        public Administration(AdministrationViewModel viewModel)
        {
            this.DataContext = viewModel;

            ViewModel = viewModel;
            InitializeComponent();
            // F1KeyBinding is only assigned once InitializeComponent has connected the named XAML
            // elements, so this line must stay after that call.
            F1KeyBinding.CommandParameter = ViewModel.DocumentationPath;
        }

        private void entityTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel.EntityTypeChangeCanExecute(e))
            {
                ViewModel.EntityTypeChangeExecute(e);
            }
        }

        private void entityListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ViewModel.ChangeSelectionCanExecute(e))
            {
                ViewModel.ChangeSelectionExecute(e);
            }
        }

    }
}
