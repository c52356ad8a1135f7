/*
 * View model behind the add-folder dialog. The dialog fills in the parent item, its name, the
 * label and the folder type; the user types the folder's name. OK adds a display folder of that
 * name under the parent through the cube model's AddFolder command; OK and Cancel both end by
 * setting Close, which the dialog turns into its Finished event. Each setter notifies only on a
 * real change.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Ixvatro.Vivid.Model;

namespace Ixvatro.Vivid.Dialogs
{
    /// <summary>
    /// Collects the name of a new folder in the Pivot Table Editor.
    /// </summary>
    public class AddFolderViewModel : INotifyPropertyChanged
    {
        private string _folderName;
        private bool _close;

        public AddFolderViewModel()
        {
            OkCommand = new PermissionedCommand<object>(OkExecute, OkCanExecute);
            CancelCommand = new PermissionedCommand<object>(CancelExecute, CancelCanExecute);
        }

        /// <summary>
        /// Gets or sets the item the folder is added under.
        /// </summary>
        public CubeItemCache ParentItem { get; set; }

        /// <summary>
        /// Gets or sets the name of the parent item, as shown in the dialog.
        /// </summary>
        public string MyParent { get; set; }

        /// <summary>
        /// Gets or sets the label in front of the name box, e.g. "Display Folder Name:".
        /// </summary>
        public string LabelTitle { get; set; }

        public PteFolderType FolderType { get; set; }

        public string DocumentationPath
        {
            get { return "UsingVividsEnhancedPivotTableFeatures.html"; }
        }

        public string FolderName
        {
            get { return _folderName; }
            set
            {
                if (_folderName != value)
                {
                    _folderName = value;
                    OnPropertyChanged("FolderName");
                }
            }
        }

        /// <summary>
        /// Set to true when the dialog is done; bound to the dialog's CloseWindow property.
        /// </summary>
        public bool Close
        {
            get { return _close; }
            set
            {
                if (_close != value)
                {
                    _close = value;
                    OnPropertyChanged("Close");
                }
            }
        }

        #region Command Properties

        public PermissionedCommand<object> OkCommand { get; private set; }

        public PermissionedCommand<object> CancelCommand { get; private set; }

        #endregion

        private bool OkCanExecute(object notUsed)
        {
            return ParentItem != null && !string.IsNullOrEmpty(FolderName);
        }

        private void OkExecute(object notUsed)
        {
            CubeCache.AddFolderCommand.Execute(new KeyValuePair<string, CubeItemCache>(FolderName, ParentItem));
            Close = true;
        }

        private bool CancelCanExecute(object notUsed)
        {
            return true;
        }

        private void CancelExecute(object notUsed)
        {
            Close = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
