/*
 * A WPF user control that collects a new folder's details through an AddFolderViewModel and tells
 * its host when it is done. Before the XAML loads, the constructor fills the view model with the
 * parent item, the parent's name, the label and the folder type, and makes it the DataContext.
 * Setting the CloseWindow attached property on the control raises Finished, so a binding to that
 * property can end the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ixvatro.Vivid.Model;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Interaction logic for AddFolder.xaml
    /// </summary>
    public partial class AddFolder : UserControl, IFinishable
    {
        public AddFolder() : this(null, null, PteFolderType.DisplayFolder, null)
        {
        }

        public AddFolder(string labelTitle, CubeItemCache parent, PteFolderType folderType, AddFolderViewModel viewModel)
        {
            ViewModel = viewModel;
            if (ViewModel != null)
            {
                ViewModel.ParentItem = parent;
                ViewModel.MyParent = parent.NonUniqueName;
                ViewModel.LabelTitle = labelTitle;
                ViewModel.FolderType = folderType;
            }
            DataContext = ViewModel;

            InitializeComponent();

            // Set after InitializeComponent, which creates F1KeyBinding; pressing F1 then passes
            // the view model's documentation path as the command parameter.
            if (ViewModel != null)
                F1KeyBinding.CommandParameter = ViewModel.DocumentationPath;
        }

        public static readonly DependencyProperty CloseWindowProperty =
            DependencyProperty.RegisterAttached("CloseWindow", typeof(bool),
                                                typeof(AddFolder), new UIPropertyMetadata(false, CloseWindowChanged));

        /// <summary>
        /// Returns false when GetValue throws InvalidOperationException, as WPF does when obj is
        /// accessed from a thread other than the one that owns it.
        /// </summary>
        public static bool GetCloseWindow(DependencyObject obj)
        {
            try
            {return (bool)obj.GetValue(CloseWindowProperty);}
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
        /// Every change of the value raises Finished, including true to false. On objects other
        /// than AddFolder it does nothing.
        /// </summary>
        private static void CloseWindowChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs e)
        {

            var sender = obj as AddFolder;
            if (sender == null) return;
            sender.OnFinished();
        }

        public event EventHandler Finished;
        public void OnFinished()
        {
            if (Finished != null)
                Finished(this, new System.EventArgs());
        }
        
        public AddFolderViewModel ViewModel {get;set;}
    }
}
